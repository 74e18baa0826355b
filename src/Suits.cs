/*
 * Adds a custom suit to the game's unlockables by cloning the first unlocked suit that has a
 * material, then paints players, dead bodies, rack suits and masked enemies wearing it with a
 * material built from a design. Harmony patches drive it: the Start prefix registers the suit, the
 * Start postfix starts networking and repaints the rack, and suit switches, rack positioning, body
 * spawns and masked suit setting each trigger a repaint. Painter.Request hands the material to a
 * callback that may run later, so callbacks recheck state before painting.
 */
using System;
using System.Linq;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace SuitTailor
{
    /// <summary>
    /// Registers the Tailored Suit as an unlockable and paints whichever material a design asks for.
    /// </summary>
    internal static class Suits
    {
        public const string SuitName = "Tailored Suit";

        /// <summary>
        /// Stays -1 until registration; Apply and RefreshRack return early while it is negative.
        /// </summary>
        public static int SuitIndex = -1;

        /// <summary>
        /// Kept so PaintBody can recognise renderers still using the clone's own material.
        /// </summary>
        private static UnlockableItem item;

        public static void Register(StartOfRound sor)
        {
            var list = sor.unlockablesList.unlockables;
            // If no entry qualifies, registration stops and SuitIndex keeps its previous value.
            var def = list.FirstOrDefault(u => u.suitMaterial != null && u.alreadyUnlocked);
            if (def == null)
            {
                Plugin.Log.LogError("[ST] no default suit found; the Tailored Suit can't be added");
                return;
            }

            // Runs before the duplicate check, so the template is refreshed on every Start, even
            // when the suit already exists.
            Painter.SetTemplate(def.suitMaterial, true);

            // Prevents a second copy when Start runs again on the same list: with SuitIndex 5 and
            // list[5] named Tailored Suit, nothing is added.
            if (SuitIndex >= 0 && SuitIndex < list.Count && list[SuitIndex].unlockableName == SuitName)
                return;   // already registered

            // copy the default suit's fields
            item = JsonUtility.FromJson<UnlockableItem>(JsonUtility.ToJson(def));
            // The JSON round trip copies the default suit's serialized fields into a new object;
            // the lines below then override identity, unlock and placement fields.
            item.unlockableName = SuitName;
            // A separate material instance, so the clone doesn't share the default suit's material
            // object.
            item.suitMaterial = UnityEngine.Object.Instantiate(def.suitMaterial);
            item.alreadyUnlocked = true;
            item.hasBeenMoved = false;
            item.placedPosition = Vector3.zero;
            item.placedRotation = Vector3.zero;

            // Read before Add, so it equals the new entry's position: a list of 4 yields index 4.
            SuitIndex = list.Count;
            list.Add(item);

            Plugin.Log.LogInfo($"[ST] Tailored Suit registered as unlockable #{SuitIndex}");
        }

        /// <summary>The design a player wears: the local player's own, others' as received, else the default.</summary>
        public static Design DesignFor(PlayerControllerB p)
        {
            if (p == null) return null;
            // Remote players with no received design fall back to the default.
            if (p == GameNetworkManager.Instance?.localPlayerController) return Library.Worn;
            return Net.DesignOf(p.actualClientId) ?? Design.Default();
        }

        public static void Apply(PlayerControllerB p)
        {
            if (p == null || SuitIndex < 0 || p.currentSuitID != SuitIndex) return;
            // The look key is captured so that a material arriving for an outdated design is
            // discarded.
            var look = DesignFor(p).LookKey();
            Painter.Request(DesignFor(p), m =>
            {
                // the material may arrive after the suit or the design changed again
                if (p == null || p.currentSuitID != SuitIndex || DesignFor(p).LookKey() != look) return;
                foreach (var r in new[] { p.thisPlayerModel, p.thisPlayerModelLOD1, p.thisPlayerModelLOD2, p.thisPlayerModelArms })
                    if (r != null) r.sharedMaterial = m;
                if (p.deadBody != null) PaintBody(p.deadBody, m);
            });
        }

        public static void ApplyAll()
        {
            var sor = StartOfRound.Instance;
            if (sor == null) return;
            foreach (var p in sor.allPlayerScripts)
                if (p != null && (p.isPlayerControlled || p.isPlayerDead)) Apply(p);
            RefreshRack();
        }

        /// <summary>Suits on the rack show the viewer's own design.</summary>
        public static void RefreshRack()
        {
            if (SuitIndex < 0) return;
            var look = Library.Worn.LookKey();
            Painter.Request(Library.Worn, m =>
            {
                // the material may arrive after another design was worn
                if (Library.Worn.LookKey() != look) return;
                foreach (var s in UnityEngine.Object.FindObjectsOfType<UnlockableSuit>())
                    if (s.syncedSuitID.Value == SuitIndex && s.suitRenderer != null)
                        s.suitRenderer.sharedMaterial = m;
            });
        }

        /// <summary>
        /// Only repaint renderers that were running <see cref="item"/>'s material or an earlier painted one;
        /// anything else is left alone.
        /// </summary>
        private static void PaintBody(DeadBodyInfo body, Material m)
        {
            // Passing true includes inactive children.
            foreach (var r in body.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                if (r.sharedMaterial != null &&
                    (r.sharedMaterial == item?.suitMaterial || r.sharedMaterial.name.StartsWith("SuitTailor")))
                    r.sharedMaterial = m;
        }

        /// <summary>
        /// Paints a masked enemy's LODs with the design of the player it mimics.
        /// </summary>
        public static void PaintMasked(MaskedPlayerEnemy masked)
        {
            if (masked == null) return;
            // A null mimickingPlayer makes DesignFor return null, so the default design is used.
            Painter.Request(DesignFor(masked.mimickingPlayer) ?? Design.Default(), m =>
            {
                if (masked == null) return;
                foreach (var r in new[] { masked.rendererLOD0, masked.rendererLOD1, masked.rendererLOD2 })
                    if (r != null) r.sharedMaterial = m;
            });
        }
    }

    [HarmonyPatch(typeof(StartOfRound), "Start")]
    internal static class RegisterSuitPatch
    {
        /// <summary>
        /// Low priority makes this prefix run after prefixes of higher priority.
        /// </summary>
        [HarmonyPriority(Priority.Low)]
        private static void Prefix(StartOfRound __instance)
        {
            // A failure is caught and logged so it doesn't escape the prefix.
            try { Suits.Register(__instance); }
            catch (Exception e) { Plugin.Log.LogError($"[ST] {e}"); }
        }

        private static void Postfix()
        {
            // Runs after Start has finished, once the suit is in the list.
            Net.Init();
            Suits.RefreshRack();
        }
    }

    [HarmonyPatch(typeof(UnlockableSuit), nameof(UnlockableSuit.SwitchSuitForPlayer))]
    internal static class SwitchSuitPatch
    {
        private static void Postfix(PlayerControllerB player, int suitID)
        {
            // Only a switch to the tailored suit triggers a repaint.
            if (suitID == Suits.SuitIndex) Suits.Apply(player);
        }
    }

    [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.PositionSuitsOnRack))]
    internal static class RackSuitPatch
    {
        private static void Postfix() => Suits.RefreshRack();
    }

    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.SpawnDeadBody))]
    internal static class DeadBodyPatch
    {
        private static void Postfix(PlayerControllerB __instance)
        {
            // The body exists by now, so Apply's callback can paint it too.
            if (__instance.currentSuitID == Suits.SuitIndex) Suits.Apply(__instance);
        }
    }

    [HarmonyPatch(typeof(MaskedPlayerEnemy), nameof(MaskedPlayerEnemy.SetSuit))]
    internal static class MaskedSuitPatch
    {
        private static void Postfix(MaskedPlayerEnemy __instance, int suitId)
        {
            // Masked enemies given any other suit are left alone.
            if (suitId == Suits.SuitIndex) Suits.PaintMasked(__instance);
        }
    }
}
