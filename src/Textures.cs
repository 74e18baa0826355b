using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace SuitTailor
{
    /// <summary>
    /// The black-and-white PNGs in the textures folder, offered as patterns. Each is kept as plain
    /// brightness data, because Painter samples it on a pool thread.
    /// </summary>
    internal static class Textures
    {
        /// <summary>One image's brightness, 0 to 1, rows bottom-first as Unity reads them.</summary>
        internal class Tex { public int W, H; public float[] L; }

        static Dictionary<string, Tex> byName = new Dictionary<string, Tex>(StringComparer.OrdinalIgnoreCase);

        /// <summary>File names as Design.ClipTex keeps them, in file order.</summary>
        public static IReadOnlyList<string> Names { get; private set; } = new string[0];

        /// <summary>SuitTailor/textures, beside designs.json.</summary>
        static string Folder => Path.Combine(Library.Dir, "textures");

        public static void Refresh()
        {
            // Filled aside and swapped in whole, so a paint job never sees a half-filled map.
            var found = new Dictionary<string, Tex>(StringComparer.OrdinalIgnoreCase);
            var names = new List<string>();
            if (Directory.Exists(Folder))
                foreach (var f in Directory.GetFiles(Folder).Where(f => f.EndsWith(".png", StringComparison.OrdinalIgnoreCase)).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    // One unreadable file is skipped and logged; the others still load.
                    var t = new Texture2D(2, 2);
                    try
                    {
                        if (!t.LoadImage(File.ReadAllBytes(f))) throw new InvalidDataException("not a PNG");
                        var px = t.GetPixels32();
                        var l = new float[px.Length];
                        for (int i = 0; i < px.Length; i++) l[i] = Painter.Lum(px[i]);
                        string n = Design.ClipTex(f);
                        if (!found.ContainsKey(n)) names.Add(n);
                        found[n] = new Tex { W = t.width, H = t.height, L = l };
                    }
                    catch (Exception e) { Plugin.Log.LogWarning($"[ST] couldn't read the texture {Path.GetFileName(f)}: {e.Message}"); }
                    UnityEngine.Object.Destroy(t);
                }
            byName = found;
            Names = names;
        }

        /// <summary>The texture of that name, ignoring case; null when there is none.</summary>
        public static Tex Get(string name) => name != null && byName.TryGetValue(name, out var t) ? t : null;

        /// <summary>
        /// Brightness at x, y in image units: the image repeats every whole unit. For example,
        /// 1.25 and -0.75 both read a quarter of the way across.
        /// </summary>
        public static float Sample(Tex t, float x, float y)
        {
            x -= (float)Math.Floor(x);
            y -= (float)Math.Floor(y);
            return t.L[Math.Min((int)(y * t.H), t.H - 1) * t.W + Math.Min((int)(x * t.W), t.W - 1)];
        }

        public static void OpenFolder()
        {
            Directory.CreateDirectory(Folder);
            Application.OpenURL("file://" + Folder);
        }
    }
}
