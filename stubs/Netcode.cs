// Stand-in for Unity Netcode for GameObjects (Unity.Netcode) and Unity.Collections, in one
// process with no sockets: this process is the host or a client. A named message sent to a
// client waits in CustomMessagingManager.Outbox; Receive hands one from a client to its handler;
// Connect and Disconnect stand for a client joining and leaving.
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Collections;
using UnityEngine;

namespace Unity.Collections
{
    public enum Allocator { Temp = 2 }
}

namespace Unity.Netcode
{
    public enum NetworkDelivery { ReliableSequenced = 3, ReliableFragmentedSequenced = 4 }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton;
        public bool IsServer, IsListening;
        public ulong LocalClientId;
        public readonly List<ulong> ConnectedClientsIds = new List<ulong>();
        public CustomMessagingManager CustomMessagingManager;
        public event Action<ulong> OnClientConnectedCallback, OnClientDisconnectCallback;

        void Awake() => Singleton = this;

        public bool StartHost()
        {
            Listen(true, ServerClientId);
            Connect(ServerClientId);
            return true;
        }

        /// <summary>The server hands a client its id; here the caller names it.</summary>
        public bool StartClient(ulong clientId)
        {
            Listen(false, clientId);
            return true;
        }

        void Listen(bool server, ulong id)
        {
            IsServer = server; IsListening = true; LocalClientId = id;
            CustomMessagingManager = new CustomMessagingManager();
        }

        public void Connect(ulong clientId)
        {
            ConnectedClientsIds.Add(clientId);
            OnClientConnectedCallback?.Invoke(clientId);
        }

        public void Disconnect(ulong clientId)
        {
            ConnectedClientsIds.Remove(clientId);
            OnClientDisconnectCallback?.Invoke(clientId);
        }
    }

    public class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);
        readonly Dictionary<string, HandleNamedMessageDelegate> handlers = new Dictionary<string, HandleNamedMessageDelegate>();
        public readonly List<(string Name, ulong ClientId, byte[] Payload)> Outbox = new List<(string, ulong, byte[])>();

        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) => handlers[name] = callback;
        public void UnregisterNamedMessageHandler(string name) => handlers.Remove(name);

        public void SendNamedMessage(string messageName, ulong clientId, FastBufferWriter messageStream, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced) =>
            Outbox.Add((messageName, clientId, messageStream.ToArray()));

        /// <summary>A message from a client arrives; one with no handler is dropped, as in Netcode.</summary>
        public void Receive(string messageName, ulong senderClientId, byte[] payload)
        {
            if (handlers.TryGetValue(messageName, out var h)) h(senderClientId, new FastBufferReader(payload, Allocator.Temp));
        }
    }

    /// <summary>Strings go as a uint length and UTF-16 code units, as Netcode writes them.</summary>
    public struct FastBufferWriter : IDisposable
    {
        readonly MemoryStream stream;
        readonly int maxSize;

        public FastBufferWriter(int size, Allocator allocator, int maxSize = -1)
        {
            stream = new MemoryStream(size);
            this.maxSize = maxSize < size ? size : maxSize;
        }

        public static int GetWriteSize(string s, bool oneByteChars = false) => sizeof(uint) + s.Length * sizeof(char);

        public void WriteValueSafe(string s, bool oneByteChars = false)
        {
            if (stream.Length + GetWriteSize(s) > maxSize) throw new OverflowException("Writing past the end of the buffer");
            var w = new BinaryWriter(stream);
            w.Write((uint)s.Length);
            foreach (char c in s) w.Write((ushort)c);
        }

        public byte[] ToArray() => stream.ToArray();
        public void Dispose() { }
    }

    public struct FastBufferReader : IDisposable
    {
        readonly BinaryReader reader;
        public FastBufferReader(byte[] buffer, Allocator allocator) { reader = new BinaryReader(new MemoryStream(buffer)); }

        public void ReadValueSafe(out string s, bool oneByteChars = false)
        {
            var chars = new char[reader.ReadUInt32()];
            for (int i = 0; i < chars.Length; i++) chars[i] = (char)reader.ReadUInt16();
            s = new string(chars);
        }

        public void Dispose() { }
    }

    public class NetworkVariable<T>
    {
        public T Value;
        public NetworkVariable(T value = default) { Value = value; }
    }
}
