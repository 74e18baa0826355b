/*
 * Defines a suit as six parts plus visor settings and a name, and turns it to and from a short
 * text code. ToBytes packs everything into a version-3 byte layout; B64 makes it URL-safe base64,
 * and ToCode adds the prefix and name while LookKey leaves both out. TryParse reverses this for
 * versions 1 to 3, filling fields later versions added with defaults. Default, Clone and
 * FromPreset are the other ways to get a Design whose six part slots are filled.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SuitTailor
{
    /// <summary>
    /// A part's pattern, in the order of TailorTab.PatternLabels. Codes store the byte, so the
    /// order is fixed.
    /// </summary>
    internal enum Pattern : byte { Solid, Vertical, Horizontal, DiagonalL, DiagonalR, Checker, TwoTone, Rainbow, Texture }

    /// <summary>
    /// Colours A and B, glow in 0..1, a count stored as one byte and raised to at least 2 when
    /// parsed, and a texture name used only with Pattern.Texture.
    /// </summary>
    internal class Part
    {
        public Pattern Pattern;
        public Color32 A, B;
        public float Glow;
        public byte Count = 28;
        /// <summary>For Pattern.Texture — the texture's file name, without path or extension.</summary>
        public string Tex = "";
        /// <summary>
        /// Color32 is a struct and strings are immutable, so a field copy is a full independent
        /// copy.
        /// </summary>
        public Part Clone() => new Part { Pattern = Pattern, A = A, B = B, Glow = Glow, Count = Count, Tex = Tex };
    }

    /// <summary>
    /// One suit, all of it: shirt, pants, straps, helmet, backpack, gear, visor. Travels to
    /// the others as a short text code.
    /// </summary>
    internal class Design
    {
        /// <summary>
        /// TryParse accepts codes with or without it, in any letter case.
        /// </summary>
        public const string Prefix = "ST1-";
        public const int MaxName = 24;
        /// <summary>
        /// Indices into Parts, in the order the code's bytes store them.
        /// </summary>
        public const int PartCount = 6, Shirt = 0, Pants = 1, Straps = 2, Helmet = 3, Backpack = 4, Gear = 5;

        public string Name = "New suit";
        /// <summary>
        /// Slots start null; AnyGlow, Clone and ToBytes need all six filled, as Default, Clone,
        /// TryParse and FromPreset do.
        /// </summary>
        public Part[] Parts = new Part[PartCount];
        public bool PantsMatch = true;
        public Color32 Visor = new Color32(130, 150, 190, 255);
        public float VisorAlpha, VisorGlow;
        /// <summary>The pants part in use — the shirt's while they match.</summary>
        public Part PantsEffective => PantsMatch ? Parts[Shirt] : Parts[Pants];

        public bool AnyGlow
        {
            get
            {
                if (VisorGlow > 0 && VisorAlpha > 0) return true;
                for (int i = 0; i < PartCount; i++)
                    if ((i != Pants || !PantsMatch) && Parts[i].Glow > 0) return true;
                return false;
            }
        }

        public static Design Default()
        {
            var d = new Design { Name = "New suit" };
            d.Parts[Shirt]    = new Part { A = Hex("#e8661c"), B = Hex("#f2f2f2") };
            d.Parts[Pants]    = new Part { A = Hex("#e8661c"), B = Hex("#f2f2f2") };
            d.Parts[Straps]   = new Part { A = Hex("#3a1010"), B = Hex("#d8d8d8") };
            d.Parts[Helmet]   = new Part { A = Hex("#5a5148"), B = Hex("#d8d8d8") };
            d.Parts[Backpack] = new Part { Pattern = Pattern.TwoTone, A = Hex("#e8e27a"), B = Hex("#9a9ca0") };
            d.Parts[Gear]     = new Part { A = Hex("#3a1010"), B = Hex("#d8d8d8") };
            return d;
        }

        public Design Clone()
        {
            // Each part is cloned, so editing the copy never changes the original's parts.
            var d = new Design { Name = Name, PantsMatch = PantsMatch, Visor = Visor, VisorAlpha = VisorAlpha, VisorGlow = VisorGlow };
            for (int i = 0; i < PartCount; i++) d.Parts[i] = Parts[i].Clone();
            return d;
        }

        // --- code ----------------------------------------------------------------------
        // v3: each part carries its own count and texture.  v2: six parts with glow, one
        // count for all.  v1: five parts, no glow — the gear reuses the straps.  Older
        // codes still open.

        public string ToCode() => Prefix + B64(ToBytes(true));

        /// <summary>The look itself, name left out.</summary>
        public string LookKey() => B64(ToBytes(false));

        /// <summary>
        /// Clamps, then scales to a byte: 1.2 becomes 255; decoding divides by 255, so 0.5 is
        /// stored as 128 and comes back as about 0.502.
        /// </summary>
        static byte Byte01(float x) => (byte)Mathf.RoundToInt(Mathf.Clamp01(x) * 255);

        /// <summary>
        /// Layout: version 3, pants flag, then for each part pattern, A rgb, B rgb, glow, count,
        /// texture length and texture bytes; then visor rgb, alpha and glow; then an optional name
        /// length and bytes. Alpha of A and B isn't stored. With no texture and no name it is 2 +
        /// 6×10 + 5 = 67 bytes.
        /// </summary>
        byte[] ToBytes(bool withName)
        {
            var m = new MemoryStream();
            m.WriteByte(3);
            m.WriteByte((byte)(PantsMatch ? 1 : 0));
            foreach (var p in Parts)
            {
                m.WriteByte((byte)p.Pattern);
                m.WriteByte(p.A.r); m.WriteByte(p.A.g); m.WriteByte(p.A.b);
                m.WriteByte(p.B.r); m.WriteByte(p.B.g); m.WriteByte(p.B.b);
                m.WriteByte(Byte01(p.Glow));
                m.WriteByte(p.Count);
                // Only Texture parts write their name; other patterns write length 0 even if Tex
                // is set. ClipTex limits the name to 32 characters, so its length can go in one
                // byte.
                byte[] tx = p.Pattern == Pattern.Texture ? Encoding.UTF8.GetBytes(ClipTex(p.Tex)) : new byte[0];
                m.WriteByte((byte)tx.Length);
                m.Write(tx, 0, tx.Length);
            }
            m.WriteByte(Visor.r); m.WriteByte(Visor.g); m.WriteByte(Visor.b);
            m.WriteByte(Byte01(VisorAlpha));
            m.WriteByte(Byte01(VisorGlow));
            if (withName)
            {
                // Clip keeps the name to 48 UTF-8 bytes, which fits the one-byte length.
                byte[] n = Encoding.UTF8.GetBytes(Clip(Name ?? ""));
                m.WriteByte((byte)n.Length);
                m.Write(n, 0, n.Length);
            }
            return m.ToArray();
        }

        public static bool TryParse(string code, out Design d)
        {
            d = null;
            if (string.IsNullOrWhiteSpace(code)) return false;
            code = code.Trim();
            if (code.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase)) code = code.Substring(Prefix.Length);
            // Bad base64 throws FormatException and reading past a short buffer throws
            // IndexOutOfRangeException; both are caught below, so truncated codes simply fail.
            try
            {
                byte[] b = UnB64(code);
                int i = 0;
                int ver = b[i++];
                if (ver < 1 || ver > 3) return false;
                // Version 1 codes hold five parts.
                int want = ver == 1 ? 5 : PartCount;
                bool glow = ver >= 2;
                var r = new Design { PantsMatch = (b[i++] & 1) != 0 };
                // v1/v2 codes carry one count for every part
                byte v2Count = ver < 3 ? b[i++] : (byte)28;
                for (int k = 0; k < want; k++)
                {
                    byte pat = b[i++];
                    var p = new Part
                    {
                        Pattern = (Pattern)(pat > 8 ? 0 : pat),
                        A = new Color32(b[i++], b[i++], b[i++], 255),
                        B = new Color32(b[i++], b[i++], b[i++], 255),
                        Count = v2Count
                    };
                    if (glow) p.Glow = b[i++] / 255f;
                    if (ver >= 3)
                    {
                        p.Count = b[i++];
                        int ln = b[i++];
                        // A length past the end of the buffer makes GetString throw, which fails
                        // the parse.
                        p.Tex = ln > 0 ? ClipTex(Encoding.UTF8.GetString(b, i, ln)) : "";
                        i += ln;
                    }
                    // Example: a stored count of 0 or 1 becomes 2.
                    if (p.Count < 2) p.Count = 2;
                    r.Parts[k] = p;
                }
                if (want < PartCount) r.Parts[Gear] = r.Parts[Straps].Clone();  // v1: the gear reuses the straps
                r.Visor = new Color32(b[i++], b[i++], b[i++], 255);
                r.VisorAlpha = b[i++] / 255f;
                if (glow) r.VisorGlow = b[i++] / 255f;
                // The default name stays when there is no name byte, as in LookKey output, or when
                // the name is empty or cut short.
                r.Name = "Shared suit";
                if (i < b.Length)
                {
                    int n = b[i++];
                    // A name whose bytes don't all fit in the buffer is dropped, and the design
                    // still loads.
                    if (n > 0 && i + n <= b.Length) r.Name = Clip(Encoding.UTF8.GetString(b, i, n));
                }
                d = r;
                return true;
            }
            catch { return false; }
        }

        /// <summary>Keeps the file name, never the path or the .png.</summary>
        public static string ClipTex(string s)
        {
            // Example: "C:\mods\Blue.PNG" becomes "Blue"; backslashes are treated as path
            // separators too.
            s = (s ?? "").Replace('\\', '/');
            s = s.Substring(s.LastIndexOf('/') + 1);
            if (s.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) s = s.Substring(0, s.Length - 4);
            return s.Length > 32 ? s.Substring(0, 32) : s;
        }

        static string Clip(string s)
        {
            // Newlines become spaces, then characters are removed from the end until the text is
            // at most 24 characters and 48 UTF-8 bytes; a 30-letter ASCII name keeps its first 24.
            s = s.Replace("\n", " ").Replace("\r", " ").Trim();
            while (Encoding.UTF8.GetByteCount(s) > 48 || s.Length > MaxName) s = s.Substring(0, s.Length - 1);
            return s;
        }

        /// <summary>
        /// URL-safe base64: '+' becomes '-', '/' becomes '_', padding removed, so a code never
        /// holds '=' or ';'.
        /// </summary>
        static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        static byte[] UnB64(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/').Replace(" ", "");
            // Restores padding: a length of 2 mod 4 needs "==", 3 needs "="; a length of 1 mod 4
            // can't be valid and FromBase64String throws.
            switch (s.Length % 4) { case 2: s += "=="; break; case 3: s += "="; break; }
            return Convert.FromBase64String(s);
        }

        /// <summary>
        /// Unparsable input gives a fixed fallback colour instead of an exception.
        /// </summary>
        public static Color32 Hex(string hx) =>
            ColorUtility.TryParseHtmlString(hx.StartsWith("#") ? hx : "#" + hx, out Color c) ? (Color32)c : new Color32(255, 0, 255, 255);

        /// <summary>
        /// Uppercase and without alpha: (255, 136, 0) becomes "#FF8800".
        /// </summary>
        public static string ToHex(Color32 c) => $"#{c.r:X2}{c.g:X2}{c.b:X2}";

        /// <summary>A design from an embedded preset entry.</summary>
        public static Design FromPreset(PresetJson p)
        {
            // Presets carry no glow, count or texture, so those keep the Part defaults and
            // VisorGlow stays 0; a preset without gear reuses its straps.
            var d = new Design { Name = p.name, PantsMatch = p.pantsMatch, Visor = Hex(p.visor), VisorAlpha = p.visorAlpha };
            var src = new[] { p.shirt, p.pants, p.straps, p.helmet, p.backpack, p.gear ?? p.straps };
            for (int i = 0; i < PartCount; i++)
                d.Parts[i] = new Part { Pattern = (Pattern)src[i].pattern, A = Hex(src[i].a), B = Hex(src[i].b) };
            return d;
        }
    }

    /// <summary>
    /// Newtonsoft fills these public fields by name, so they must match the keys in the presets
    /// JSON.
    /// </summary>
    internal class PresetPartJson { public int pattern; public string a; public string b; }
    internal class PresetJson
    {
        public string name, visor; public float visorAlpha; public bool pantsMatch;
        public PresetPartJson shirt, pants, straps, helmet, backpack, gear;
    }
}
