/*
 * Starts the mod: loads the body chart, the saved designs and the pattern textures, reapplies
 * suits whenever the worn design changes, applies every Harmony patch class, then leaves a hidden
 * persistent object whose Update drives Painter.Pump once a frame. If any earlier step throws,
 * such as a bad body chart, the outer catch logs it and nothing is patched or pumped.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace SuitTailor
{
    /// <summary>
    /// Suit Tailor: paint suits with per-part colours and patterns. Loads the body chart and
    /// the saved designs, applies the Harmony patches and drives the painter every frame.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency("me.swipez.melonloader.morecompany")]
    [BepInDependency("x753.More_Suits", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "solnebex.suittailor", Name = "Suit Tailor", Version = "0.2.1";
        internal static ManualLogSource Log;

        void Awake()
        {
            Log = Logger;
            try
            {
                Painter.LoadRegions();
                Library.Load();
                Textures.Refresh();
                Library.WornChanged += Suits.ApplyAll;
                var harmony = new Harmony(Guid);
                foreach (var t in typeof(Plugin).Assembly.GetTypes())
                    if (t.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0)
                    {
                        // Each class is patched on its own, so one failing patch is logged while
                        // the rest still apply.
                        try { harmony.CreateClassProcessor(t).Patch(); }
                        catch (Exception e) { Log.LogError($"[ST] patch {t.Name} failed: {e.GetBaseException().Message}"); }
                    }
                var pump = new GameObject("SuitTailor");
                // Surviving scene loads keeps Painter.Pump running, so finished paint jobs keep
                // reaching their waiting callers.
                DontDestroyOnLoad(pump);
                pump.hideFlags = HideFlags.HideAndDontSave;
                pump.AddComponent<Pump>();
                Log.LogInfo($"{Name} {Version} loaded");
            }
            catch (Exception e) { Log.LogError($"[ST] failed to start: {e}"); }
        }
    }

    internal class Pump : MonoBehaviour { void Update() => Painter.Pump(); }
}
