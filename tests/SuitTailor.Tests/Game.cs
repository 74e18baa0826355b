// The host's part for the tests: a new game start (fresh statics, no patches, an empty world),
// BepInEx creating the plug-in, frames, clicks on the Suits tab and painted texels.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using HarmonyLib;
using MoreCompany.Cosmetics;
using Newtonsoft.Json;
using StandIns;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SuitTailor.Tests
{
    public abstract class Game : IDisposable
    {
        protected readonly StringWriter Log = new StringWriter();
        protected readonly string Data = Path.Combine(Path.GetTempPath(), "suittailor-" + Guid.NewGuid().ToString("N"));
        readonly TextWriter console = Console.Out;

        protected Game() => Console.SetOut(Log);

        public void Dispose()
        {
            Console.SetOut(console);
            if (Directory.Exists(Data)) Directory.Delete(Data, true);
        }

        /// <summary>As at a new game start: the plug-in's statics as new, then BepInEx creates it.</summary>
        protected void Start()
        {
            new Harmony(Plugin.Guid).UnpatchAll(Plugin.Guid);
            foreach (var t in typeof(Plugin).Assembly.GetTypes().Where(t => !t.IsDefined(typeof(CompilerGeneratedAttribute))))
                foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral))
                {
                    if (!f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                    else if (f.GetValue(null) is IDictionary d) d.Clear();
                    else if (f.GetValue(null) is IList l && !l.IsFixedSize) l.Clear();
                }
            Suits.SuitIndex = -1;
            StandInScene.Reset(Data);
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }

        protected string SuitDir => Path.Combine(Data, "SuitTailor");

        private protected void WriteSaved(Design worn, params Design[] mine)
        {
            Directory.CreateDirectory(SuitDir);
            File.WriteAllText(Path.Combine(SuitDir, "designs.json"), JsonConvert.SerializeObject(new { worn = worn?.ToCode(), designs = mine.Select(d => d.ToCode()) }));
        }

        protected static void Frames(int n) { for (int i = 0; i < n; i++) Time.RunFrame(); }

        /// <summary>Frames until the paint jobs land, twenty seconds at most.</summary>
        protected static void Until(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < 20) { Time.RunFrame(); Thread.Sleep(1); }
            Assert.True(done(), "the paint jobs never landed");
        }

        /// <summary>A round with Netcode as host and two players; its Start has run.</summary>
        protected static StartOfRound Round()
        {
            var sor = StandInScene.Round();
            Time.RunFrame();
            return sor;
        }

        /// <summary>MoreCompany's cosmetics screen, with the Suits tab on it.</summary>
        protected static Transform Screen()
        {
            CosmeticRegistry.SpawnCosmeticGUI();
            return CosmeticRegistry.cosmeticGUIGlobalScale.Find("CosmeticsScreen");
        }

        /// <summary>MoreCompany's display model, which previews the Suits tab's design.</summary>
        protected static SkinnedMeshRenderer Display => CosmeticRegistry.displayGuy.transform.GetComponentInChildren<SkinnedMeshRenderer>();

        protected static void Click(Transform root, string path) => Click(root.Find(path));
        protected static void Click(Transform button) => button.GetComponent<Button>().onClick.Invoke();

        protected static string Label(Transform root, string path) => root.Find(path).GetComponentInChildren<TextMeshProUGUI>().text;

        /// <summary>A press at a fraction of a rect, from its bottom-left.</summary>
        protected static void Press(Transform rect, float fx, float fy)
        {
            var rt = (RectTransform)rect;
            var r = rt.rect;
            var at = new Vector2(rt.position.x + r.x + fx * r.width, rt.position.y + r.y + fy * r.height);
            rect.GetComponent<IPointerDownHandler>().OnPointerDown(new PointerEventData { position = at });
        }

        protected static void Key(bool down)
        {
            var k = down ? UnityEngine.InputSystem.Keyboard.current.downArrowKey : UnityEngine.InputSystem.Keyboard.current.upArrowKey;
            k.wasPressedThisFrame = true;
            Time.RunFrame();
            k.wasPressedThisFrame = false;
        }

        protected static bool Painted(Renderer r) => r.sharedMaterial != null && r.sharedMaterial.name.StartsWith("SuitTailor");

        /// <summary>A texel of the painted texture, at x, y of the body chart (y counting down).</summary>
        protected static Color32 Texel(Material m, int x, int y) => Texel((Texture2D)m.GetTexture("_BaseColorMap"), x, y);
        protected static Color32 Texel(Texture2D t, int x, int y) => t.GetPixels32()[(t.height - 1 - y) * t.width + x];

        /// <summary>The texels of chart row y from x0 up to x1.</summary>
        protected static Color32[] Row(Material m, int y, int x0 = 0, int x1 = 512)
        {
            var t = (Texture2D)m.GetTexture("_BaseColorMap");
            var px = t.GetPixels32();
            return Enumerable.Range(x0, x1 - x0).Select(x => px[(t.height - 1 - y) * t.width + x]).ToArray();
        }

        // Chart texels, one in each region of regions.bin.
        protected const int ShirtX = 100, ShirtY = 100, PantsX = 100, PantsY = 500, StrapsX = 600, StrapsY = 60, HelmetX = 600, HelmetY = 200,
            TanksX = 600, TanksY = 500, BandsX = 900, BandsY = 500, VisorX = 900, VisorY = 200, GearX = 100, GearY = 800;

        protected static Color32 Rgb(string hex) => Design.Hex(hex);

        /// <summary>A grey PNG, y = 0 the bottom row.</summary>
        protected static byte[] Png(int w, int h, Func<int, int, byte> grey)
        {
            var t = new Texture2D(w, h);
            var px = new Color32[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++) { byte g = grey(x, y); px[y * w + x] = new Color32(g, g, g, 255); }
            t.SetPixels32(px);
            return t.EncodeToPNG();
        }

        protected static void Receive(string message, ulong from, string payload)
        {
            using var w = new FastBufferWriter(1024, Allocator.Temp, 65536);
            w.WriteValueSafe(payload);
            NetworkManager.Singleton.CustomMessagingManager.Receive(message, from, w.ToArray());
        }

        /// <summary>The string payloads sent to a client under a message name.</summary>
        protected static string[] Sent(string message, ulong to) =>
            NetworkManager.Singleton.CustomMessagingManager.Outbox.Where(o => o.Name == message && o.ClientId == to)
                .Select(o => { new FastBufferReader(o.Payload, Allocator.Temp).ReadValueSafe(out string s); return s; }).ToArray();
    }
}
