using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace SuitTailor
{
    /// <summary>
    /// Repaints the game's suit texture: each painted texel keeps the art's own shading
    /// and takes its colour from the pattern chosen for its body part.
    /// </summary>
    internal static class Painter
    {
        /// <summary>
        /// Shrink needs Size to be a whole multiple of EmisSize (here 1024 / 512 = 2). Region codes
        /// run 1..9, so every array indexed by region has 10 slots and slot 0 stands for outside
        /// the chart.
        /// </summary>
        const int Size = 1024, MaxCached = 16, EmisSize = 512, Regions = 10;
        const float GlowStrength = 1f;

        // Body chart, loaded from the embedded regions.bin
        static byte[] region;                   // texel -> region 1..9 (0 outside the chart)
        static ushort[] qUp, qSide;             // position within the chart, quantised over the
                                                //  bounds carried in the data file (65535 = that side's far end)
        static int[] coordIndex;                // texel -> index into qUp/qSide (-1 outside the chart)

        // Body chart extents: up = along the body's height, side = across it
        static readonly float[] refL = new float[Regions]; // per-region reference brightness (median)
        static float upMin, upMax, sideMin, sideMax;

        // The suit's own texture + shading, read once from the template material
        static Color32[] basePx;
        static float[] baseL;
        static Material template;               // material the suits are painted from
        static bool templateIsGame;             // true only if that is the game's own suit
                                                // material rather than an add-on's copy

        // one cache for suits, a second slot for the previewed (unsaved) design,
        // which is repainted continuously while the tailor's sliders move
        static readonly Dictionary<string, Entry> cache = new Dictionary<string, Entry>();
        /// <summary>
        /// Mat stays null while Work runs. Pump sets it on the main thread, then calls every
        /// Waiting callback once. Used holds realtimeSinceStartup and is what Trim orders by.
        /// </summary>
        class Entry { public Material Mat; public Task<Painted> Work; public List<Action<Material>> Waiting = new List<Action<Material>>(); public float Used; }
        /// <summary>
        /// Albedo is Size*Size texels. Emis is EmisSize*EmisSize, or null when the design has no
        /// glow.
        /// </summary>
        class Painted { public Color32[] Albedo, Emis; }
        static Texture2D previewTex, previewEmis;   // reused across repaints, no texture is created per drag frame
        static Material previewMat;
        static Task<Painted> previewJob;
        static Design previewNext;
        static Action<Material> previewDone;

        // Shader keyword sets, built once from the template: plain, and with the emission map on
        static string[] plainKeywords, glowKeywords;
        /// <summary>
        /// Makes the glow-on-menu notice log only once per session.
        /// </summary>
        static bool glowMenuNoted;

        /// <summary>True once the base texture and the template material are known.</summary>
        public static bool Ready => basePx != null && template != null;

        /// <summary>Load the body chart - the data file embedded in the DLL.</summary>
        public static void LoadRegions()
        {
            // If the resource is not found this stream is null and GZipStream throws; Plugin.Awake
            // catches and logs that.
            using (var s = typeof(Painter).Assembly.GetManifestResourceStream("SuitTailor.regions.bin"))
            using (var z = new GZipStream(s, CompressionMode.Decompress))
            using (var ms = new MemoryStream())
            {
                z.CopyTo(ms);
                byte[] b = ms.ToArray();
                // Layout: "STR1", a ushort resolution at byte 4, four floats at 6..21, Size*Size
                // region bytes from 22, then one (up, side) ushort pair per charted texel, in
                // texel order.
                if (b[0] != 'S' || b[1] != 'T' || b[2] != 'R' || b[3] != '1') throw new Exception("regions.bin: bad header");
                int res = BitConverter.ToUInt16(b, 4);
                if (res != Size) throw new Exception($"regions.bin is {res}, expected {Size}");
                upMin = BitConverter.ToSingle(b, 6); upMax = BitConverter.ToSingle(b, 10);
                sideMin = BitConverter.ToSingle(b, 14); sideMax = BitConverter.ToSingle(b, 18);
                region = new byte[Size * Size];
                Buffer.BlockCopy(b, 22, region, 0, region.Length);
                // The pair table holds exactly n entries, read in the same texel order the loop
                // below walks.
                int n = region.Count(r => r != 0);
                int off = 22 + region.Length;
                qUp = new ushort[n]; qSide = new ushort[n]; coordIndex = new int[region.Length];
                int c = 0;
                for (int i = 0; i < region.Length; i++)
                {
                    if (region[i] == 0) { coordIndex[i] = -1; continue; }
                    coordIndex[i] = c;
                    qUp[c] = BitConverter.ToUInt16(b, off + c * 4);
                    qSide[c] = BitConverter.ToUInt16(b, off + c * 4 + 2);
                    c++;
                }
                Plugin.Log.LogInfo($"[ST] regions loaded: {n} painted texels, body height {upMax - upMin:0.00}");
            }
        }

        /// <summary>
        /// The first suit material handed over becomes the base to repaint. Once ready, only the
        /// game's own suit material may still replace an add-on's copy.
        /// </summary>
        public static void SetTemplate(Material m, bool gameSuit = false)
        {
            if (m == null) return;
            // Once ready, a later call only counts when it brings the game's own material to
            // replace an add-on's copy. Anything else is ignored.
            if (Ready) { if (gameSuit && !templateIsGame) UseGameTemplate(m); return; }
            // The HDRP base colour map is tried first, then mainTexture.
            Texture t = m.HasProperty("_BaseColorMap") ? m.GetTexture("_BaseColorMap") : null;
            if (t == null) t = m.mainTexture;
            if (t == null) return;

            // blit the GPU copy down to a CPU-readable 1024, then flip from texture coords
            var rt = RenderTexture.GetTemporary(Size, Size, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            var prev = RenderTexture.active;
            Graphics.Blit(t, rt);
            RenderTexture.active = rt;
            var small = new Texture2D(Size, Size, TextureFormat.RGBA32, false, false);
            small.ReadPixels(new Rect(0, 0, Size, Size), 0, 0);
            small.Apply();
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);
            var raw = small.GetPixels32();
            UnityEngine.Object.Destroy(small);

            basePx = new Color32[raw.Length];
            // ReadPixels rows come bottom-first. Reversing them puts row 0 at the top, matching
            // the chart; Upload reverses them back.
            for (int y = 0; y < Size; y++) Array.Copy(raw, (Size - 1 - y) * Size, basePx, y * Size, Size);
            baseL = new float[basePx.Length];
            for (int i = 0; i < basePx.Length; i++) baseL[i] = Lum(basePx[i]);

            // Each region's MEDIAN brightness becomes its reference, so the art's own
            // variation is kept relative to it. The median (not the mean) keeps a few
            // bright stripes or dark buttons from skewing it.
            var byRegion = new List<float>[Regions];
            for (int r = 0; r < Regions; r++) byRegion[r] = new List<float>();
            // Codes 10 and above are skipped here and in Paint alike.
            for (int i = 0; i < region.Length; i++) if (region[i] != 0 && region[i] < Regions) byRegion[region[i]].Add(baseL[i]);
            for (int r = 1; r < Regions; r++)
            {
                byRegion[r].Sort();
                // Count/2 is the upper median for even counts. The 0.02 floor keeps Paint's L /
                // refL from dividing by zero on a black region. An empty region falls back to 0.5.
                refL[r] = byRegion[r].Count > 0 ? Math.Max(byRegion[r][byRegion[r].Count / 2], 0.02f) : 0.5f;
            }

            template = m;
            templateIsGame = gameSuit;
            Plugin.Log.LogInfo($"[ST] template '{m.name}' texture '{t.name}' {t.width}x{t.height}; " +
                $"reference brightness {string.Join(" ", refL.Skip(1).Select(x => x.ToString("0.00")))}");
        }

        /// <summary>
        /// Luma weights applied to the stored sRGB bytes. For example, white gives 1.0 and pure
        /// green (0,255,0) gives 0.7152.
        /// </summary>
        internal static float Lum(Color32 c) => (0.2126f * c.r + 0.7152f * c.g + 0.0722f * c.b) / 255f;
        #region Requests

        /// <summary>
        /// Ask for the material of a design, cached by its look key so designs that look the
        /// same share one texture. Queues at most one paint job per look; the caller gets the
        /// material right away if it's ready, otherwise once the job lands.
        /// </summary>
        public static void Request(Design d, Action<Material> done)
        {
            // Before Ready the callback is never called.
            if (!Ready || d == null) return;
            string key = d.LookKey();
            if (cache.TryGetValue(key, out var e))
            {
                e.Used = Time.realtimeSinceStartup;
                // The callback runs right here when the material exists, otherwise later from
                // Pump.
                if (e.Mat != null) done(e.Mat);
                else e.Waiting.Add(done);
                return;
            }
            var copy = d.Clone();                 // snapshot: the UI keeps editing the draft
            e = new Entry { Used = Time.realtimeSinceStartup };
            e.Waiting.Add(done);
            // Paint runs on a pool thread. Unity objects are only made from its result, in Pump,
            // on the main thread.
            e.Work = Task.Run(() => Paint(copy));
            // The entry is stored before the job finishes, so repeat requests for this look join
            // Waiting instead of painting again.
            cache[key] = e;
        }

        /// <summary>
        /// The unsaved design, repainted into ONE reused material/texture pair as the tailor's
        /// sliders move. Only the newest design is remembered, so nothing piles up while a
        /// fresh job is still running - it's picked up the moment that one lands.
        /// </summary>
        public static void Preview(Design d, Action<Material> done)
        {
            if (!Ready || d == null) return;
            // This replaces any design still waiting, and the callback too. The newest callback
            // receives whichever job lands next.
            previewNext = d.Clone();
            previewDone = done;
        }

        static void PumpPreview()
        {
            // At most one preview job runs at a time.
            if (previewJob == null && previewNext != null)
            {
                var d = previewNext; previewNext = null;
                previewJob = Task.Run(() => Paint(d));
            }
            if (previewJob == null || !previewJob.IsCompleted) return;

            var e = previewJob; previewJob = null;
            // A failed job is dropped; a design that is still waiting starts on the next frame.
            if (e.IsFaulted) { Plugin.Log.LogError($"[ST] preview failed: {e.Exception?.GetBaseException()}"); return; }

            // Created lazily, and again after UseGameTemplate has destroyed them.
            if (previewTex == null)
            {
                previewTex = NewTex(Size, "SuitTailor_preview");
                previewEmis = NewTex(EmisSize, "SuitTailor_preview_glow");
                previewMat = new Material(template) { name = "SuitTailor preview" };
                SetAlbedo(previewMat, previewTex);
            }
            var painted = e.Result;
            // final: false keeps the texture readable so it can be written again on the next
            // repaint.
            Upload(previewTex, painted.Albedo, Size, final: false);
            // The material is reused, so glow has to be switched off explicitly when this design
            // has none.
            if (painted.Emis != null) { Upload(previewEmis, painted.Emis, EmisSize, final: false); SetGlow(previewMat, previewEmis); }
            else SetGlow(previewMat, null);
            try { previewDone?.Invoke(previewMat); }
            catch (Exception ex) { Plugin.Log.LogError($"[ST] {ex}"); }
        }

        /// <summary>Call once a frame - moves finished paint jobs onto the main thread.</summary>
        public static void Pump()
        {
            PumpPreview();
            if (cache.Count == 0) return;
            // Iterates a snapshot because entries are removed inside the loop.
            foreach (var kv in cache.ToList())
            {
                var e = kv.Value;
                if (e.Mat != null || e.Work == null || !e.Work.IsCompleted) continue;
                if (e.Work.IsFaulted)
                {
                    Plugin.Log.LogError($"[ST] painting failed: {e.Work.Exception?.GetBaseException()}");
                    cache.Remove(kv.Key);                   // nobody waits on a Mat that will never arrive
                    continue;
                }
                var p = e.Work.Result;
                // Math.Min covers keys shorter than 8 characters.
                var tex = NewTex(Size, "SuitTailor_" + kv.Key.Substring(0, Math.Min(8, kv.Key.Length)));
                // final: true frees the CPU copy; these textures are never written again.
                Upload(tex, p.Albedo, Size, true);
                var mat = new Material(template) { name = "SuitTailor suit" };
                SetAlbedo(mat, tex);
                if (p.Emis != null)
                {
                    var glow = NewTex(EmisSize, tex.name + "_glow");
                    Upload(glow, p.Emis, EmisSize, true);
                    SetGlow(mat, glow);
                    // SetGlow attaches the map only on the game's material; elsewhere DestroyMat and Trim can't find it.
                    if (!templateIsGame) UnityEngine.Object.Destroy(glow);
                }
                else SetGlow(mat, null);
                e.Mat = mat;
                e.Work = null;
                foreach (var w in e.Waiting)
                {
                    try { w(mat); }
                    catch (Exception ex) { Plugin.Log.LogError($"[ST] {ex}"); }
                }
                e.Waiting.Clear();
            }
            // Runs after this frame's new materials have been added.
            Trim();
        }

        /// <summary>
        /// The game's own suit material turned up after an add-on's copy: drop everything painted
        /// on the old template and paint onto the game's from now on.
        /// </summary>
        static void UseGameTemplate(Material m)
        {
            // Entries still painting are dropped along with their waiting callbacks. A preview job
            // in flight rebuilds its material from the new template.
            foreach (var e in cache.Values)
                if (e.Mat != null) DestroyMat(e.Mat);
            cache.Clear();
            if (previewMat != null) { UnityEngine.Object.Destroy(previewMat); previewMat = null; }
            if (previewTex != null) { UnityEngine.Object.Destroy(previewTex); previewTex = null; }
            if (previewEmis != null) { UnityEngine.Object.Destroy(previewEmis); previewEmis = null; }
            template = m;
            templateIsGame = true;
            // Both keyword sets are rebuilt from the new template on the next SetGlow.
            glowKeywords = null;
            plainKeywords = null;
            Plugin.Log.LogInfo($"[ST] now painting onto the game's own suit material '{m.name}' ({string.Join(" ", m.shaderKeywords)})");
        }

        static void DestroyMat(Material m)
        {
            var a = m.HasProperty("_BaseColorMap") ? m.GetTexture("_BaseColorMap") : null;
            var g = m.HasProperty("_EmissiveColorMap") ? m.GetTexture("_EmissiveColorMap") : null;
            UnityEngine.Object.Destroy(m);
            if (a != null) UnityEngine.Object.Destroy(a);
            if (g != null) UnityEngine.Object.Destroy(g);
        }

        /// <summary>Keep the cache within a VRAM budget: browsing many colours/patterns would otherwise accumulate a texture + material per look.</summary>
        static void Trim()
        {
            if (cache.Count <= MaxCached) return;
            // never unload a material a renderer is still using
            var inUse = new HashSet<Material>();
            // Includes inactive renderers. In-use materials and entries still painting are never
            // removed, so the cache can stay above MaxCached.
            foreach (var sm in UnityEngine.Object.FindObjectsOfType<SkinnedMeshRenderer>(true))
                foreach (var m in sm.sharedMaterials) if (m != null) inUse.Add(m);
            // Least recently used first. Take just returns fewer when there are fewer candidates.
            foreach (var old in cache.Where(k => k.Value.Mat != null && !inUse.Contains(k.Value.Mat))
                                     .OrderBy(k => k.Value.Used).Take(cache.Count - MaxCached).ToList())
            {
                var m = old.Value.Mat;
                var a = m.HasProperty("_BaseColorMap") ? m.GetTexture("_BaseColorMap") : null;
                var g = m.HasProperty("_EmissiveColorMap") ? m.GetTexture("_EmissiveColorMap") : null;
                UnityEngine.Object.Destroy(m);
                if (a != null) UnityEngine.Object.Destroy(a);
                if (g != null) UnityEngine.Object.Destroy(g);
                cache.Remove(old.Key);
            }
        }

        static Texture2D NewTex(int size, string name)
        {
            // Mipmapped and sRGB (linear false), to match the sRGB readback in SetTemplate.
            return new Texture2D(size, size, TextureFormat.RGBA32, true, false) { name = name, wrapMode = TextureWrapMode.Clamp, anisoLevel = 4 };
        }

        /// <summary>Texture rows are bottom-first in the material; we paint in the atlas's own orientation.</summary>
        static void Upload(Texture2D tex, Color32[] px, int size, bool final)
        {
            var flipped = new Color32[px.Length];
            // Inverse of the row flip in SetTemplate.
            for (int y = 0; y < size; y++) Array.Copy(px, y * size, flipped, (size - 1 - y) * size, size);
            tex.SetPixels32(flipped);
            tex.Apply(updateMipmaps: true, makeNoLongerReadable: final);
        }

        static void SetAlbedo(Material m, Texture tex)
        {
            // Sets both HDRP and built-in names, whichever the shader has.
            if (m.HasProperty("_BaseColorMap")) m.SetTexture("_BaseColorMap", tex);
            if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
        }

        /// <summary>
        /// Switch the glow map on a material. No map (null) = switch it off again, since the
        /// preview material is repainted in place. Glow only shows on the game's own suit material.
        /// </summary>
        static void SetGlow(Material m, Texture emis)
        {
            // Materials without an emissive colour are left unchanged.
            if (!m.HasProperty("_EmissiveColor")) return;
            if (plainKeywords == null)
            {
                // the template's own keyword list; glowing suits drop _DOUBLESIDED_ON and
                // add the emission map
                plainKeywords = template.shaderKeywords;
                glowKeywords = plainKeywords
                    .Where(k => k != "_DOUBLESIDED_ON")
                    .Concat(new[] { "_EMISSIVE_COLOR_MAP" })
                    .Distinct().OrderBy(k => k).ToArray();
                Plugin.Log.LogInfo($"[ST] suit keywords: {string.Join(" ", plainKeywords)}; glowing suits use: {string.Join(" ", glowKeywords)}");
            }
            // Glow keywords only on the GAME's suit material, never on an add-on's copy
            bool emissive = emis != null && templateIsGame;
            if (emis != null && !templateIsGame && !glowMenuNoted)
            {
                glowMenuNoted = true;
                Plugin.Log.LogInfo("[ST] glow can't show on MoreCompany's menu model until the game's suit material has been loaded (it shows in a lobby)");
            }
            // A null map also restores the plain keywords on the reused preview material.
            m.shaderKeywords = emissive ? glowKeywords : plainKeywords;
            m.SetTexture("_EmissiveColorMap", emissive ? emis : null);
            m.SetColor("_EmissiveColor", emissive ? Color.white * GlowStrength : Color.black);
            if (m.HasProperty("_EmissiveColorLDR")) m.SetColor("_EmissiveColorLDR", emissive ? Color.white : Color.black);
            // glowing suits render single-sided; otherwise the template's own values are restored
            foreach (var (n, off) in new[] { ("_DoubleSidedEnable", 0f), ("_CullMode", 2f), ("_CullModeForward", 2f) })
                if (m.HasProperty(n)) m.SetFloat(n, emissive ? off : template.GetFloat(n));
        }

        #endregion

        #region Painting

        /// <summary>One pass over the charted texels; everything outside the chart stays as it is.</summary>
        static Painted Paint(Design d)
        {
            // A copy of the base, so texels outside the chart keep the original art.
            var px = (Color32[])basePx.Clone();
            bool glow = d.AnyGlow;
            // Texels with no glow stay zero, and Shrink averages them in as black.
            var emis = glow ? new Color32[basePx.Length] : null;
            float up = upMax - upMin;                        // full body height (u/v)

            // region -> part; region 0 (outside) and 6 (the visor) have none
            var shared = d.Parts[Design.Backpack];
            // Indexed by region code. Regions 3 and 8 share the straps, and 5 and 7 share the
            // backpack; TwoTone tells 7 apart from 5.
            var parts = new[] { null, d.Parts[Design.Shirt], d.PantsEffective, d.Parts[Design.Straps], d.Parts[Design.Helmet], shared, null, shared, d.Parts[Design.Straps], d.Parts[Design.Gear] };

            // Pattern cells are sized on the WHOLE body's height - not each region's own -
            // so every part lands on the same grid.
            var cell = new float[Regions];
            var texFor = new Textures.Tex[Regions];
            for (int r = 1; r < Regions; r++)
            {
                if (parts[r] == null) continue;
                // Count is at least 2. For example, a body height of 0.8 with Count 4 gives cells
                // of 0.2.
                cell[r] = up / Math.Max(2, (int)parts[r].Count);
                // Looked up once per region, not once per texel.
                if (parts[r].Pattern == Pattern.Texture) texFor[r] = Textures.Get(parts[r].Tex);
            }

            for (int i = 0; i < region.Length; i++)
            {
                int r = region[i];
                if (r == 0 || r >= Regions) continue;
                int ci = coordIndex[i];

                // shading: how bright this texel is vs. its region's reference (median),
                // so the picked colour keeps the art's highlights and creases; sqrt tapers the swing
                float L = baseL[i];
                // For example, L 0.25 against a reference of 0.5 gives k = 0.71. At twice the
                // reference k is 1.41, which the clamp below caps at 1.35.
                float k = (float)Math.Sqrt(L / refL[r]);

                if (r == 6)                              // visor: blended over the art by its own opacity
                {
                    float a = d.VisorAlpha;
                    // With no opacity the texel keeps the base art.
                    if (a <= 0f) continue;
                    k = Clamp(k, 0.5f, 1.6f);
                    var c = basePx[i];
                    // For example, with a = 0.5, an original of 200 and a tinted 100 give 150.
                    px[i] = new Color32(Mix(c.r, d.Visor.r * k, a), Mix(c.g, d.Visor.g * k, a), Mix(c.b, d.Visor.b * k, a), 255);
                    if (glow && d.VisorGlow > 0) emis[i] = Scale(d.Visor, d.VisorGlow * a);
                    continue;
                }

                k = Clamp(k, 0.6f, 1.35f);
                var p = parts[r];
                // For example, q 0 maps to upMin, 65535 to upMax, and 32768 to about halfway.
                float us = upMin + qUp[ci] / 65535f * up;          // height along the body
                float vs = sideMin + qSide[ci] / 65535f * (sideMax - sideMin); // across the body
                float cz = cell[r];
                Color32 acc;
                switch (p.Pattern)
                {
                    case Pattern.Vertical: acc = Odd(vs / cz) ? p.B : p.A; break;
                    case Pattern.Horizontal: acc = Odd(us / cz) ? p.B : p.A; break;
                    // 0.7071 is about 1/sqrt 2, so diagonal bands keep width cz measured across
                    // them.
                    case Pattern.DiagonalL: acc = Odd((us + vs) * 0.7071f / cz) ? p.B : p.A; break;
                    case Pattern.DiagonalR: acc = Odd((us - vs) * 0.7071f / cz) ? p.B : p.A; break;
                    // Floor is never negative, so % 2 gives only 0 or 1.
                    case Pattern.Checker: acc = ((Floor(us / cz) + Floor(vs / cz)) % 2 != 0) ? p.B : p.A; break;
                    case Pattern.TwoTone: acc = r == 7 ? p.B : p.A; break;
                    case Pattern.Rainbow:
                        // Offsets from the chart's corner over the body height, times 2: the hue
                        // wraps twice along the body's height.
                        acc = Rainbow((us - upMin + vs - sideMin) / up * 2f);
                        break;
                    case Pattern.Texture:
                    {
                        var tx = texFor[r];
                        // A missing texture falls back to colour A.
                        if (tx == null) { acc = p.A; break; }
                        // A sample of 0 gives B and 1 gives A; coordinates are in cell units.
                        acc = Lerp(p.B, p.A, Textures.Sample(tx, vs / cz, us / cz));
                        break;
                    }
                    default: acc = p.A; break;
                }

                px[i] = new Color32(B(acc.r * k), B(acc.g * k), B(acc.b * k), 255);
                // Glow uses the pattern colour without shading, scaled by the part's Glow.
                if (glow && p.Glow > 0) emis[i] = Scale(acc, p.Glow);   // stripe art keeps its contrast in the glow too
            }
            return new Painted { Albedo = px, Emis = glow ? Shrink(emis) : null };
        }

        static Color32 Lerp(Color32 a, Color32 b, float t) => new Color32(
            B(a.r + (b.r - a.r) * t), B(a.g + (b.g - a.g) * t), B(a.b + (b.b - a.b) * t), 255);

        static Color32 Scale(Color32 c, float k) => new Color32(B(c.r * k), B(c.g * k), B(c.b * k), 255);

        /// <summary>2x2 mean blend for the emission map (soft glow, no shimmer).</summary>
        static Color32[] Shrink(Color32[] px)
        {
            const int f = Size / EmisSize;               // 2
            var small = new Color32[EmisSize * EmisSize];
            for (int y = 0; y < EmisSize; y++)
                for (int x = 0; x < EmisSize; x++)
                {
                    int r = 0, g = 0, b = 0;
                    for (int dy = 0; dy < f; dy++)
                        for (int dx = 0; dx < f; dx++)
                        {
                            var c = px[(y * f + dy) * Size + x * f + dx];
                            r += c.r; g += c.g; b += c.b;
                        }
                    // Integer mean, truncated. For example, 255, 255, 0, 0 gives 127.
                    small[y * EmisSize + x] = new Color32((byte)(r / (f * f)), (byte)(g / (f * f)), (byte)(b / (f * f)), 255);
                }
            return small;
        }

        /// <summary>
        /// Clearing the sign bit keeps parity and makes the result non-negative. For example, -1
        /// becomes int.MaxValue (odd) and -2 becomes 2147483646 (even).
        /// </summary>
        static int Floor(float x) => (int)Math.Floor(x) & int.MaxValue;     // stripe index
        static bool Odd(float x) => (Floor(x) & 1) == 1;
        static float Clamp(float x, float lo, float hi) => x < lo ? lo : x > hi ? hi : x;
        /// <summary>
        /// Rounds and clamps. For example, 127.5 gives 128, and 300 gives 255.
        /// </summary>
        static byte B(float x) => (byte)(x < 0 ? 0 : x > 255 ? 255 : x + 0.5f);
        static byte Mix(byte o, float t, float a) => B(o * (1 - a) + t * a);

        /// <summary>Hue wheel at fixed saturation; the hue wraps around every whole unit.</summary>
        static Color32 Rainbow(float h)
        {
            // Keeps the fraction. For example, 1.25 gives 0.25, and -0.25 gives 0.75.
            h -= (float)Math.Floor(h);
            return Color.HSVToRGB(h, 0.85f, 1f);
        }

        #endregion
    }
}
