/*
 * Holds the embedded presets, the player's saved designs and the worn design, and persists the
 * saved ones to designs.json in the game's data folder. Load fills Presets from the assembly's
 * JSON resource, then Mine and Worn from the save file, where each design is stored as its ToCode
 * text. Save writes the lists back, Wear replaces the worn design, saves and raises WornChanged,
 * and FreeName picks an unused name for a new saved design.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

namespace SuitTailor
{
    /// <summary>Saved designs (in the game's data folder) + presets (embedded).</summary>
    internal static class Library
    {
        public static readonly List<Design> Mine = new List<Design>();
        public static readonly List<Design> Presets = new List<Design>();
        /// <summary>
        /// Set only by Load and Wear; once Load has run it is never null.
        /// </summary>
        public static Design Worn { get; private set; }
        /// <summary>
        /// LastPresets and LastName are only read from and written back to the save file here.
        /// </summary>
        public static bool LastPresets;
        public static string LastName;

        internal static string Dir => Path.Combine(Application.persistentDataPath, "SuitTailor");
        static string FilePath => Path.Combine(Dir, "designs.json");

        public static void Load()
        {
            Presets.Clear();
            try
            {
                // A missing resource gives a null stream, and the StreamReader then throws; the
                // error is logged and Presets stays empty.
                using (var s = typeof(Library).Assembly.GetManifestResourceStream("SuitTailor.presets.json"))
                using (var r = new StreamReader(s))
                    foreach (var p in JsonConvert.DeserializeObject<List<PresetJson>>(r.ReadToEnd()))
                        Presets.Add(Design.FromPreset(p));
            }
            catch (Exception e) { Plugin.Log.LogError($"Couldn't read the presets: {e}"); }

            Mine.Clear();
            Worn = null;
            try
            {
                if (File.Exists(FilePath))
                {
                    // A file containing only "null" deserialises to null, so an empty SaveFile is
                    // used instead.
                    var f = JsonConvert.DeserializeObject<SaveFile>(File.ReadAllText(FilePath)) ?? new SaveFile();
                    foreach (var c in f.designs)
                        if (Design.TryParse(c, out var d)) Mine.Add(d);
                    if (Design.TryParse(f.worn, out var w)) Worn = w;
                    LastPresets = f.lastPresets;
                    LastName = f.lastName;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Couldn't read {FilePath}: {e.Message}");
                // Kept as designs.json.bad, so the next Save doesn't erase the designs it holds.
                try { File.Copy(FilePath, FilePath + ".bad", true); } catch (Exception) { }
            }

            // Falls back from the saved worn suit, to a copy of the first saved design, to the
            // default design.
            if (Worn == null) Worn = Mine.Count > 0 ? Mine[0].Clone() : Design.Default();
            Plugin.Log.LogInfo($"[ST] loaded {Mine.Count} saved designs, {Presets.Count} presets; wearing '{Worn.Name}'");
        }

        public static void Save()
        {
            try
            {
                Directory.CreateDirectory(Dir);
                var f = new SaveFile { worn = Worn?.ToCode(), lastPresets = LastPresets, lastName = LastName };
                foreach (var d in Mine) f.designs.Add(d.ToCode());
                // Writing to a temporary file first means a failed write leaves the existing
                // designs.json untouched.
                var tmp = FilePath + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(f, Formatting.Indented));
                if (File.Exists(FilePath)) File.Delete(FilePath);
                File.Move(tmp, FilePath);
            }
            catch (Exception e) { Plugin.Log.LogError($"Couldn't save designs: {e.Message}"); }
        }

        /// <summary>Raised when the worn design changes.</summary>
        public static event Action WornChanged;

        public static void Wear(Design d)
        {
            // Cloned so later edits to d don't change the worn suit.
            Worn = d.Clone();
            Save();
            Plugin.Log.LogInfo($"[ST] wearing '{Worn.Name}' {Worn.ToCode()}");
            // Raised after saving; Net subscribes SendMine here so the new suit reaches the other
            // players.
            WornChanged?.Invoke();
        }

        /// <summary>A name no saved design has yet.</summary>
        public static string FreeName(string want)
        {
            // Example: if "Blue" exists, the result is "Blue 2", then "Blue 3"; names are compared
            // exactly, case included.
            want = string.IsNullOrWhiteSpace(want) ? "New suit" : want.Trim();
            if (want.Length > Design.MaxName) want = want.Substring(0, Design.MaxName);
            if (!Mine.Exists(d => d.Name == want)) return want;
            for (int i = 2; ; i++)
            {
                string n = $"{want} {i}";
                // A 24-character name plus " 2" would be 26 characters, so it is cut to 21
                // characters before the suffix, giving 23.
                if (n.Length > Design.MaxName) n = want.Substring(0, 21) + $" {i}";
                if (!Mine.Exists(d => d.Name == n)) return n;
            }
        }

        class SaveFile
        {
            public string worn;
            public bool lastPresets;
            public string lastName;
            /// <summary>
            /// Initialised so a file without a designs key still gives an empty list.
            /// </summary>
            public List<string> designs = new List<string>();
        }
    }
}
