/*
 * Keeps every player's suit in step through two Netcode named messages. A client sends its own
 * code to the host; the host stores it, applies it and re-broadcasts "id=code" to the other
 * clients, and a newly connected client gets the whole table as entries joined by ';'. Init
 * registers the handlers and callbacks and must run once the NetworkManager exists; Set is where
 * every received code is checked, stored and applied.
 */
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace SuitTailor
{
    /// <summary>
    /// Everyone's current suit. The host keeps the table and re-broadcasts each change;
    /// joiners are sent the whole table.
    /// </summary>
    internal static class Net
    {
        const string MMine = "SuitTailor.Mine", MTable = "SuitTailor.Table";
        /// <summary>
        /// Codes as received, kept so the host can resend them to joiners; parsed holds the same
        /// entries as Designs for DesignOf. Set updates both together.
        /// </summary>
        static readonly Dictionary<ulong, string> table = new Dictionary<ulong, string>();
        static readonly Dictionary<ulong, Design> parsed = new Dictionary<ulong, Design>();
        /// <summary>
        /// Guards the WornChanged subscription, which outlives sessions, so repeated Init calls add
        /// it only once.
        /// </summary>
        static bool hooked;

        static NetworkManager NM => NetworkManager.Singleton;
        static bool IsHost => NM != null && NM.IsServer;

        public static void Init()
        {
            var m = NM?.CustomMessagingManager;
            if (m == null) return;
            table.Clear();
            parsed.Clear();
            // Unregistering first makes repeated Init calls leave one handler per name.
            m.UnregisterNamedMessageHandler(MMine);
            m.UnregisterNamedMessageHandler(MTable);
            m.RegisterNamedMessageHandler(MMine, (sender, r) =>
            {
                // The id comes from the transport, not the payload, so a client can only set its
                // own entry.
                if (!IsHost) return;
                r.ReadValueSafe(out string s);
                Set(sender, s);
                Broadcast($"{sender}={s}");
            });
            m.RegisterNamedMessageHandler(MTable, (_, r) =>
            {
                if (IsHost) return;
                r.ReadValueSafe(out string s);
                // Entries look like "5=ST1-…;7=ST1-…"; codes are base64url without padding, so
                // they never contain ';' or '=' and the splits are unambiguous.
                foreach (var kv in s.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    var p = kv.Split('=');
                    if (p.Length == 2 && ulong.TryParse(p[0], out ulong id)) Set(id, p[1]);
                }
            });
            // Removing before adding keeps a single subscription when Init runs again.
            NM.OnClientConnectedCallback -= OnConnected;
            NM.OnClientConnectedCallback += OnConnected;
            NM.OnClientDisconnectCallback -= OnDisconnected;
            NM.OnClientDisconnectCallback += OnDisconnected;
            if (!hooked) { Library.WornChanged += SendMine; hooked = true; }
            SendMine();
        }

        static void OnConnected(ulong client)
        {
            // The table includes the host's own entry, so a joiner also gets the host's suit.
            if (!IsHost || client == NM.LocalClientId) return;
            string all = string.Join(";", table.Select(kv => $"{kv.Key}={kv.Value}"));
            if (all.Length > 0) Write(MTable, all, w => NM.CustomMessagingManager.SendNamedMessage(MTable, client, w, NetworkDelivery.ReliableFragmentedSequenced));
        }

        static void OnDisconnected(ulong client)
        {
            // Only the host prunes; clients keep entries for departed players.
            if (IsHost) { table.Remove(client); parsed.Remove(client); }
        }

        public static void SendMine()
        {
            // Skipped until the network is listening; Init calls it again right after registering.
            if (NM == null || !NM.IsListening || Library.Worn == null) return;
            string s = Library.Worn.ToCode();
            if (IsHost)
            {
                // The host records its own entry directly instead of messaging itself.
                Set(NM.LocalClientId, s);
                Broadcast($"{NM.LocalClientId}={s}");
            }
            else Write(MMine, s, w => NM.CustomMessagingManager.SendNamedMessage(MMine, NetworkManager.ServerClientId, w, NetworkDelivery.ReliableFragmentedSequenced));
        }

        static void Broadcast(string entries)
        {
            foreach (ulong c in NM.ConnectedClientsIds)
                if (c != NM.LocalClientId)
                    Write(MTable, entries, w => NM.CustomMessagingManager.SendNamedMessage(MTable, c, w, NetworkDelivery.ReliableFragmentedSequenced));
        }

        static void Set(ulong client, string code)
        {
            // Codes over 200 characters are ignored; a code without texture names named "New suit"
            // is 76 bytes, 102 base64 characters plus the 4-character prefix.
            if (code == null || code.Length > 200) return;
            if (!Design.TryParse(code, out var d)) return;
            table[client] = code;
            parsed[client] = d;
            var sor = StartOfRound.Instance;
            if (sor == null) return;
            foreach (var p in sor.allPlayerScripts)
                if (p != null && p.actualClientId == client && (p.isPlayerControlled || p.isPlayerDead) && p != GameNetworkManager.Instance?.localPlayerController)
                    Suits.Apply(p);
        }

        /// <summary>The suit a player is in.</summary>
        public static Design DesignOf(ulong client) => parsed.TryGetValue(client, out var d) ? d : null;

        static void Write(string name, string payload, System.Action<FastBufferWriter> send)
        {
            // Starts at the payload size plus 16 bytes and may grow to 65536; the Temp buffer is
            // released when the method returns, after send has run.
            using var w = new FastBufferWriter(FastBufferWriter.GetWriteSize(payload) + 16, Allocator.Temp, 65536);
            w.WriteValueSafe(payload);
            send(w);
        }
    }
}
