// The rules the jobs rest on, where a real fault would hide.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using StandIns;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SuitTailor.Tests
{
    /// <summary>
    /// Each test pins one rule in isolation: the code format, names, loading, painting, the cache,
    /// sharing, textures and tab details, using the Game helpers.
    /// </summary>
    public class RuleTests : Game
    {
        /// <summary>
        /// A code is "ST1-" plus URL-safe base64 with the padding dropped: + becomes -, / becomes
        /// _, and trailing '=' are removed.
        /// </summary>
        static string Code(byte[] b) => "ST1-" + Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>
        /// Bytes undoes Code: it strips the four-character prefix, swaps the characters back and
        /// pads to a multiple of four. For example, 10 characters get (4 − 2) % 4 = 2 '=' and 8
        /// characters get none.
        /// </summary>
        static byte[] Bytes(string code)
        {
            var s = code.Substring(4).Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }

        /// <summary>
        /// A v1 or v2 code: count 7 for all parts; the shirt solid, the others (v1: five parts, v2:
        /// six) checkered, with glow 255 in v2; visor #708090 at alpha 128 (and glow 64); the name.
        /// </summary>
        internal static string OldCode(int version, string name)
        {
            // The first byte is the version, and 7 is the count that every part reads back.
            var b = new List<byte> { (byte)version, 1, 7 };
            for (int k = 0; k < (version == 1 ? 5 : 6); k++)
            {
                // Each part is a pattern byte (0 for the shirt, 5 for the rest, which read back as
                // checkered) followed by six colour bytes.
                b.AddRange(new byte[] { (byte)(k == 0 ? 0 : 5), 0x10, 0x20, 0x30, 0x40, 0x50, 0x60 });
                if (version == 2) b.Add(255);
            }
            // The visor's three colour bytes, 0x70 0x80 0x90, come before its alpha.
            b.AddRange(new byte[] { 0x70, 0x80, 0x90, 128 });
            if (version == 2) b.Add(64);
            var n = Encoding.UTF8.GetBytes(name);
            // The name is written as one length byte followed by its UTF-8 bytes.
            b.Add((byte)n.Length);
            b.AddRange(n);
            return Code(b.ToArray());
        }

        [Fact]
        public void A_code_round_trips_every_field_and_the_look_key_leaves_the_name_out()
        {
            var d = Design.Default();
            d.Name = "Ünïcode suit";
            d.PantsMatch = false;
            d.Visor = new Color32(1, 2, 3, 255);
            d.VisorAlpha = 0.4f;
            d.VisorGlow = 0.6f;
            // Each part gets a different pattern and values, with Count 5 + k, so Gear's read-back
            // count of 10 puts it at index 5. The "stale" Tex on parts that are not textures is
            // dropped by the round trip, leaving "".
            for (int k = 0; k < Design.PartCount; k++)
                d.Parts[k] = new Part { Pattern = (Pattern)(k + 1), A = new Color32((byte)k, 10, 20, 255), B = new Color32(30, (byte)k, 40, 255), Glow = k / 10f, Count = (byte)(5 + k), Tex = "stale" };
            d.Parts[Design.Gear].Pattern = Pattern.Texture;
            d.Parts[Design.Gear].Tex = "Stripes";
            Assert.True(Design.TryParse(d.ToCode(), out var back));
            Assert.Equal(d.ToCode(), back.ToCode());
            Assert.Equal(("Ünïcode suit", false, 10, "Stripes", ""), (back.Name, back.PantsMatch, (int)back.Parts[Design.Gear].Count, back.Parts[Design.Gear].Tex, back.Parts[0].Tex));
            // VisorGlow is compared to two decimal places, since it comes back close to, not
            // exactly, 0.6.
            Assert.Equal(0.6f, back.VisorGlow, 2);

            var renamed = d.Clone();
            renamed.Name = "Other";
            // LookKey leaves the name out, so a renamed clone has the same key.
            Assert.Equal(d.LookKey(), renamed.LookKey());
            // A look key parses as a code, with the name "Shared suit".
            Assert.True(Design.TryParse(d.LookKey(), out var bare));
            Assert.Equal("Shared suit", bare.Name);
            // Parsing trims spaces around the code and accepts the prefix in any case.
            Assert.True(Design.TryParse("  st1-" + d.ToCode().Substring(4) + " ", out _));
        }

        [Fact]
        public void Older_codes_still_open()
        {
            Assert.True(Design.TryParse(OldCode(1, "One"), out var v1));
            Assert.Equal("One", v1.Name);
            // v1 codes have five parts, yet the sixth part, Gear, still reads as checkered and is
            // a separate Part object from Straps, so editing one leaves the other alone.
            Assert.Equal(Pattern.Checker, v1.Parts[Design.Gear].Pattern);
            Assert.NotSame(v1.Parts[Design.Straps], v1.Parts[Design.Gear]);
            // v1 has no glow bytes, so every glow reads 0.
            Assert.All(v1.Parts, p => Assert.Equal((0f, 7), (p.Glow, (int)p.Count)));
            Assert.Equal(0f, v1.VisorGlow);

            Assert.True(Design.TryParse(OldCode(2, "Two"), out var v2));
            // A v2 glow byte of 255 reads as 1f, and the visor alpha and glow bytes read as byte /
            // 255.
            Assert.All(v2.Parts, p => Assert.Equal((1f, 7), (p.Glow, (int)p.Count)));
            Assert.Equal(new Color32(0x70, 0x80, 0x90, 255), v2.Visor);
            Assert.Equal((128 / 255f, 64 / 255f), (v2.VisorAlpha, v2.VisorGlow));
            Assert.Equal(Pattern.Checker, v2.Parts[Design.Gear].Pattern);
        }

        [Fact]
        public void Bad_and_cut_off_codes_are_refused_and_odd_values_read_safely()
        {
            // Null, blank, prefix-only, too-short, non-base64 and cut-off codes are all refused.
            foreach (var bad in new[] { null, "  ", "ST1-", "ST1-A", "ST1-@@@@", Design.Default().ToCode().Substring(0, 60) })
                Assert.False(Design.TryParse(bad, out _));
            var b = Bytes(Design.Default().ToCode());
            b[2] = 9;       // the shirt's pattern, past the list
            b[10] = 1;      // the shirt's count
            b[67] = 200;    // the name's length, past the end
            // Odd values still parse: a pattern past the list reads as Solid, a count of 1 reads
            // as 2, and a name length past the end gives the name "Shared suit".
            Assert.True(Design.TryParse(Code(b), out var odd));
            Assert.Equal((Pattern.Solid, 2, "Shared suit"), (odd.Parts[0].Pattern, (int)odd.Parts[0].Count, odd.Name));
            // An unknown version byte makes the whole code fail.
            b[0] = 4;
            Assert.False(Design.TryParse(Code(b), out _));
        }

        [Fact]
        public void Names_are_clipped_to_one_line_of_24_characters_and_48_bytes()
        {
            // Through sends a name through a code and back, so these asserts check the clipping
            // the code applies.
            string Through(string name) { var d = Design.Default(); d.Name = name; Design.TryParse(d.ToCode(), out var r); return r.Name; }
            // Thirty characters are clipped to 24.
            Assert.Equal(new string('x', 24), Through(new string('x', 30)));
            // '二' takes three UTF-8 bytes, so the 48-byte limit stops at 16 of them, before the
            // 24-character limit is reached.
            Assert.Equal(new string('二', 16), Through(new string('二', 20)));
            // The ends are trimmed, and \r and \n each become a space.
            Assert.Equal("two  lines", Through(" two\r\nlines "));
            // ClipTex drops the folder and the extension, whatever its case.
            Assert.Equal("Stripes", Design.ClipTex(@"C:\skins\Stripes.PNG"));
            // Texture names are cut to 32 characters.
            Assert.Equal(32, Design.ClipTex(new string('t', 40) + ".png").Length);
        }

        [Fact]
        public void Free_names_count_up_and_make_room_for_the_number()
        {
            Start();
            Design Named(string n) { var d = Design.Default(); d.Name = n; return d; }
            // A blank name falls back to "New suit".
            Assert.Equal("New suit", Library.FreeName("  "));
            Library.Mine.AddRange(new[] { Named("Suit"), Named("Suit 2"), Named(new string('L', 24)) });
            // The name is trimmed; "Suit" and "Suit 2" are taken, so counting goes on to "Suit 3".
            Assert.Equal("Suit 3", Library.FreeName(" Suit "));
            // Names are compared case-sensitively, so "suit" is free while "Suit" is taken.
            Assert.Equal("suit", Library.FreeName("suit"));
            // A 30-letter name is first clipped to 24, which is taken, so the base is cut to 21
            // letters to make room for " 2".
            Assert.Equal(new string('L', 21) + " 2", Library.FreeName(new string('L', 30)));
        }

        [Fact]
        public void Loading_falls_back_on_an_empty_a_wornless_or_an_unreadable_file()
        {
            var file = Path.Combine(SuitDir, "designs.json");
            Directory.CreateDirectory(SuitDir);
            // An empty file gives no saved designs and the default worn design.
            File.WriteAllText(file, "");
            Start();
            Assert.Empty(Library.Mine);
            Assert.Equal(Design.Default().ToCode(), Library.Worn.ToCode());

            var first = Design.Default();
            first.Name = "First";
            // The unreadable entry is skipped. With no worn design in the file, the first saved
            // one is worn as a separate copy, not the list's object.
            File.WriteAllText(file, JsonConvert.SerializeObject(new { designs = new[] { "junk", first.ToCode() } }));
            Library.Load();
            Assert.Equal("First", Library.Mine.Single().Name);
            Assert.Equal("First", Library.Worn.Name);
            Assert.NotSame(Library.Mine[0], Library.Worn);

            // A file that won't parse is logged and leaves an empty list, with the "New suit"
            // default and the four presets.
            File.WriteAllText(file, "{ not json");
            Library.Load();
            Assert.Contains("Couldn't read " + file, Log.ToString());
            Assert.Empty(Library.Mine);
            Assert.Equal(("New suit", 4), (Library.Worn.Name, Library.Presets.Count));
            // Before writing, Save moves the unreadable file aside to ".bad" so its text is kept.
            Library.Save();
            Assert.Equal("{ not json", File.ReadAllText(file + ".bad"));
        }

        // --- painting ------------------------------------------------------------------

        void Template()
        {
            Start();
            Painter.SetTemplate(StandInScene.SuitMaterial("DefaultPlayerSuit"), true);
        }

        /// <summary>
        /// Paint waits frame by frame for the callback and returns the finished material.
        /// </summary>
        static Material Paint(Design d)
        {
            Material got = null;
            Painter.Request(d, m => got = m);
            Until(() => got != null);
            return got;
        }

        /// <summary>Shirt texels every 8 chart pixels: [row, column].</summary>
        static Color32[][] Shirt(Material m) => Enumerable.Range(0, 48).Select(r => Row(m, r * 8).Where((_, x) => x % 8 == 0).ToArray()).ToArray();

        /// <summary>How often a texel matches the one dx columns and dy rows of the grid away.</summary>
        static double Along(Color32[][] g, int dx, int dy)
        {
            // The row range keeps r + dy inside 0 to 47 for negative or positive dy, and the
            // column loop keeps c + dx under 64.
            int same = 0, all = 0;
            for (int r = Math.Max(0, -dy); r < 48 && r + dy < 48 && r + dy >= 0; r++)
                for (int c = 0; c + dx < 64; c++) { all++; if (g[r][c].Equals(g[r + dy][c + dx])) same++; }
            return same / (double)all;
        }

        [Fact]
        public void Each_pattern_paints_its_own_figure()
        {
            // Each figure is painted with red as A and blue as B, so a texel shows which colour a
            // pattern chose there.
            Template();
            Color32 a = Rgb("#ff0000"), b = Rgb("#0000ff");
            Color32[][] With(Pattern p) { var d = Design.Default(); d.Parts[0] = new Part { Pattern = p, A = a, B = b }; return Shirt(Paint(d)); }
            // Solid paints every sampled shirt texel with A.
            Assert.All(With(Pattern.Solid).SelectMany(r => r), c => Assert.Equal(a, c));
            var vertical = With(Pattern.Vertical);
            var horizontal = With(Pattern.Horizontal);
            // Vertical stripes repeat down every column and horizontal stripes along every row;
            // neither is constant the other way.
            Assert.Equal((1.0, 1.0), (Along(vertical, 0, 1), Along(horizontal, 1, 0)));
            Assert.True(Along(vertical, 1, 0) < 1 && Along(horizontal, 0, 1) < 1);
            var checker = With(Pattern.Checker);
            // The checker shows B exactly where one of the vertical and horizontal stripes is B
            // and the other is not (their XOR).
            for (int r = 0; r < 48; r++)
                for (int c = 0; c < 64; c++)
                    Assert.Equal(vertical[r][c].Equals(b) ^ horizontal[r][c].Equals(b) ? b : a, checker[r][c]);
            // Across the shirt, up falls 0.0013 a row and side grows 0.0012 a column: 5 grid
            // steps right against 4 down keep up + side nearly even (left), 4 up keep up - side (right).
            var left = With(Pattern.DiagonalL);
            var right = With(Pattern.DiagonalR);
            Assert.True(Along(left, 1, 0) < 1 && Along(left, 0, 1) < 1);
            // Grid steps of (5, 4) for the left diagonal and (5, −4) for the right match over 90%
            // of the time; steps along the other diagonal match under 70%.
            Assert.True(Along(left, 5, 4) > 0.9 && Along(right, 5, -4) > 0.9);
            Assert.True(Along(left, 5, -4) < 0.7 && Along(right, 5, 4) < 0.7);
            // The rainbow gives more than 30 distinct colours on the shirt.
            Assert.True(With(Pattern.Rainbow).SelectMany(r => r).Distinct().Count() > 30);

            var d = Design.Default();
            var m = Paint(d);
            // In the default design, part 4 paints the tanks in its A colour and the bands in its
            // B.
            Assert.Equal((d.Parts[4].A, d.Parts[4].B), (Texel(m, TanksX, TanksY), Texel(m, BandsX, BandsY)));
        }

        [Fact]
        public void Each_region_takes_its_part_and_the_pants_follow_the_shirt_while_they_match()
        {
            Template();
            var d = Design.Default();
            // Part k gets red 40k + 10: 10, 50, 90, 130, 170, 210, 250.
            for (int k = 0; k < Design.PartCount; k++) d.Parts[k] = new Part { A = new Color32((byte)(40 * k + 10), 0, 0, 255) };
            var m = Paint(d);
            byte At(int x, int y) => Texel(m, x, y).r;
            // The pants follow the shirt (10, not 50). Both straps points read 90, the helmet 130,
            // tanks and bands both 170 from part 4's A, and gear 210. The last point reads 255,
            // which no part's red gives.
            Assert.Equal(new byte[] { 10, 10, 90, 90, 130, 170, 170, 210, 255 },
                new[] { At(ShirtX, ShirtY), At(PantsX, PantsY), At(StrapsX, StrapsY), At(900, 60), At(HelmetX, HelmetY), At(TanksX, TanksY), At(BandsX, BandsY), At(GearX, GearY), At(900, 1000) });
            d.PantsMatch = false;
            // Once the pants no longer match, they take their own part's red of 50.
            Assert.Equal(50, Texel(Paint(d), PantsX, PantsY).r);
        }

        [Fact]
        public void The_arts_shading_is_kept_against_each_regions_median_within_bounds()
        {
            Start();
            var tpl = StandInScene.SuitMaterial("DefaultPlayerSuit");
            var tex = (Texture2D)tpl.GetTexture("_BaseColorMap");
            var px = tex.GetPixels32();
            // The shirt: a dark quarter (64), a white quarter and a mid-grey half (128, the median).
            for (int y = 0; y < 384; y++)
                for (int x = 0; x < 512; x++) { byte g = (byte)(x < 128 ? 64 : x < 256 ? 255 : 128); px[(1023 - y) * 1024 + x] = new Color32(g, g, g, 255); }
            tex.SetPixels32(px);
            Painter.SetTemplate(tpl, true);
            var d = Design.Default();
            d.Parts[0].A = new Color32(100, 100, 100, 255);
            var m = Paint(d);
            // The median grey, 128, maps exactly to A's 100. The dark and white quarters shade to
            // 71 and 135, not the 50 and about 199 that scaling by 64/128 and 255/128 would give.
            Assert.Equal(new byte[] { 71, 135, 100 }, new[] { Texel(m, 50, ShirtY).r, Texel(m, 200, ShirtY).r, Texel(m, 400, ShirtY).r });
            // Painting leaves the template's own texture unchanged.
            Assert.Equal(new Color32(64, 64, 64, 255), Texel((Texture2D)tpl.GetTexture("_BaseColorMap"), 50, ShirtY));
        }

        [Fact]
        public void The_visor_is_tinted_by_its_opacity_and_glow_lights_only_the_glowing_parts()
        {
            Template();
            var d = Design.Default();
            d.Visor = Rgb("#0000ff");
            // With the default visor opacity the blue tint does not show, and the visor stays
            // white.
            Assert.Equal(new Color32(255, 255, 255, 255), Texel(Paint(d), VisorX, VisorY));
            d.VisorAlpha = 1f;
            d.VisorGlow = 0.5f;
            d.Parts[Design.Pants].Glow = 1f;    // ignored while the pants follow the shirt
            var m = Paint(d);
            // At full opacity the visor shows its own colour, and glow 0.5 puts blue 128 on the
            // glow map.
            Assert.Equal(d.Visor, Texel(m, VisorX, VisorY));
            var glow = (Texture2D)m.GetTexture("_EmissiveColorMap");
            // The pants glow is not used while the pants follow the shirt, so the glow map stays
            // black there.
            Assert.Equal((new Color32(0, 0, 128, 255), new Color32(0, 0, 0, 255)), (Texel(glow, VisorX / 2, VisorY / 2), Texel(glow, PantsX / 2, PantsY / 2)));
            d.VisorGlow = 0f;
            var plain = Paint(d);
            // Without any glow no emissive map is set, and the material is double-sided.
            Assert.Null(plain.GetTexture("_EmissiveColorMap"));
            Assert.True(plain.IsKeywordEnabled("_DOUBLESIDED_ON") && !plain.IsKeywordEnabled("_EMISSIVE_COLOR_MAP"));
        }

        [Fact]
        public void The_cache_keeps_one_material_a_look_and_drops_the_least_recently_used_not_worn()
        {
            Template();
            // Eighteen looks that differ only in the shirt's red; the first sixteen are painted.
            var looks = Enumerable.Range(0, 18).Select(i => { var d = Design.Default(); d.Parts[0].A = new Color32((byte)i, 0, 0, 255); return d; }).ToArray();
            var mats = new Material[18];
            for (int i = 0; i < 16; i++) mats[i] = Paint(looks[i]);
            // A renderer wearing look 0 keeps its material from being dropped.
            new GameObject("Wearer").AddComponent<SkinnedMeshRenderer>().sharedMaterial = mats[0];
            // Asking for look 1 again returns the cached material and makes it the most recently
            // used.
            Assert.Same(mats[1], Paint(looks[1]));
            mats[16] = Paint(looks[16]);
            mats[17] = Paint(looks[17]);
            // Painting two more looks drops two materials: looks 2 and 3, the least recently used
            // ones not worn. Looks 0, 1, 4 and 17 stay; Unity's == reports the dropped ones as
            // null.
            Assert.Equal(new[] { true, true, false, false, true, true }, new[] { 0, 1, 2, 3, 4, 17 }.Select(i => mats[i] != null));
        }

        // --- sharing -------------------------------------------------------------------

        [Fact]
        public void The_host_ignores_over_long_and_unparsable_codes_and_keeps_the_last_good_one()
        {
            Start();
            Round();
            NetworkManager.Singleton.Connect(1);
            var big = Design.Default();
            // Thirty-two-character texture names on every part make a code that parses but is
            // longer than 200 characters, which the host ignores.
            foreach (var p in big.Parts) { p.Pattern = Pattern.Texture; p.Tex = new string('t', 32); }
            Assert.True(big.ToCode().Length > 200 && Design.TryParse(big.ToCode(), out _));
            var good = Library.Presets[1].ToCode();
            Receive("SuitTailor.Mine", 1, good);
            Receive("SuitTailor.Mine", 1, big.ToCode());
            Receive("SuitTailor.Mine", 1, "ST1-garbage");
            // Neither the over-long nor the unparsable code replaces client 1's last good entry.
            Assert.Equal(good, Net.DesignOf(1).ToCode());
        }

        [Fact]
        public void A_paint_that_lands_after_a_newer_design_is_dropped()
        {
            var worn = Design.Default();
            worn.Parts[0].A = Rgb("#2040c0");
            WriteSaved(worn);
            Start();
            var other = Round().allPlayerScripts[1];
            Material referee = null, late = null;
            // Painting the referee look first leaves it in the cache, so it can go on at once
            // below.
            Painter.Request(Library.Presets[1], m => referee = m);
            Until(() => referee != null);
            UnlockableSuit.SwitchSuitForPlayer(other, Suits.SuitIndex);    // the default, still painting
            Receive("SuitTailor.Mine", 1, Library.Presets[1].ToCode());     // painted already: put on at once
            Assert.Same(referee, other.thisPlayerModel.sharedMaterial);
            // The default's paint, requested when the suit was switched, lands late and must not
            // replace the referee material.
            Painter.Request(Design.Default(), m => late = m);
            Until(() => late != null);
            Assert.Same(referee, other.thisPlayerModel.sharedMaterial);
        }

        [Fact]
        public void A_client_sends_its_suit_to_the_host_and_reads_the_table_it_is_sent()
        {
            Start();
            var sor = StandInScene.Round();
            var nm = NetworkManager.Singleton;
            // Running as client 1 with player 1 as the local player, one frame sends the default
            // design to the server.
            nm.StartClient(1);
            GameNetworkManager.Instance.localPlayerController = sor.allPlayerScripts[1];
            Time.RunFrame();
            Library.Wear(Library.Presets[2]);
            // Wearing a preset sends its code to the server too, after the first code.
            Assert.Equal(new[] { Design.Default().ToCode(), Library.Presets[2].ToCode() }, Sent("SuitTailor.Mine", NetworkManager.ServerClientId));

            var host = sor.allPlayerScripts[0];
            UnlockableSuit.SwitchSuitForPlayer(host, Suits.SuitIndex);
            string referee = Library.Presets[1].ToCode();
            // Table entries without '=', with an ID that is not a number, or with an empty code
            // are skipped; entries 0 and 1 are kept.
            Receive("SuitTailor.Table", 0, $"0={referee};junk;x={referee};5=;1={referee}");
            // A client does not store codes that arrive on the "Mine" channel.
            Receive("SuitTailor.Mine", 3, referee);
            nm.Disconnect(0);
            // On the client, entry 0 stays after Disconnect(0), and the host's model is painted
            // with it.
            Assert.Equal(referee, Net.DesignOf(0).ToCode());
            Assert.Null(Net.DesignOf(5));
            Assert.Null(Net.DesignOf(3));
            Until(() => Texel(host.thisPlayerModel.sharedMaterial, PantsX, PantsY).Equals(Rgb("#151515")));
        }

        // --- textures and the tab ------------------------------------------------------

        [Fact]
        public void Textures_repeat_every_unit_match_names_ignoring_case_and_skip_unreadable_files()
        {
            var folder = Path.Combine(SuitDir, "textures");
            Directory.CreateDirectory(folder);
            // Four one-row texels read 0, 85, 170 and 255, and Broken.png is logged and skipped.
            File.WriteAllBytes(Path.Combine(folder, "Ramp.png"), Png(4, 1, (x, y) => (byte)(x * 85)));
            File.WriteAllText(Path.Combine(folder, "Broken.png"), "not a picture");
            Start();
            Assert.Equal(new[] { "Ramp" }, Textures.Names);
            Assert.Contains("couldn't read the texture Broken.png", Log.ToString());
            Assert.Null(Textures.Get("Other"));
            // Names are matched ignoring case.
            var t = Textures.Get("rAMP");
            // Sampling wraps every unit: 0.3, 2.3 and −0.7 all fall 0.3 of the way across, into
            // texel 1 (85/255); 0.99 lands in texel 3, which is 1f.
            Assert.Equal(new[] { 85 / 255f, 85 / 255f, 85 / 255f, 1f }, new[] { Textures.Sample(t, 0.3f, 0f), Textures.Sample(t, 2.3f, 5f), Textures.Sample(t, -0.7f, -0.5f), Textures.Sample(t, 0.99f, 0f) });
        }

        [Fact]
        public void The_tab_offers_tanks_on_the_backpack_rainbow_where_set_and_hex_from_six_digits()
        {
            Start();
            var screen = Screen();
            Click(screen, "SuitTailorTabSuits");
            var panel = screen.Find("SuitTailorPanel");
            string[] Options()
            {
                Click(panel, "Patterns/Pattern");
                var list = panel.Find("PatternList/Content");
                var labels = Enumerable.Range(0, list.childCount).Select(i => Label(list.GetChild(i), "Label")).ToArray();
                Click(panel, "Patterns/Pattern");
                return labels;
            }
            // Row2 holds a design that uses the rainbow pattern, so the status warns and the
            // pattern list adds Rainbow after the six usual options.
            Click(panel.Find("List/Content"), "Row2");
            Assert.Contains("rainbow pattern (presets only)", Label(panel, "Status"));
            Assert.Equal("Rainbow", Options().Last());
            Assert.Equal(6, Options().Length - 1);
            // For part 4 the last option is "Tanks + bands".
            Click(panel, "Part4");
            Assert.Equal("Tanks + bands", Options().Last());
            // For Part1 here the pattern and colour-slot controls are hidden and a note is shown
            // instead.
            Click(panel, "Part1");
            Assert.False(panel.Find("Patterns").gameObject.activeSelf || panel.Find("Slots").gameObject.activeSelf);
            Assert.True(panel.Find("Note").gameObject.activeSelf);

            Click(panel, "Part3");
            var hex = panel.Find("Hex").GetComponent<TMP_InputField>();
            var swatch = panel.Find("Slots/A/SwA").GetComponent<Image>();
            // A three-digit hex is not applied, so the swatch keeps its colour; six digits are
            // applied.
            hex.text = "#0f0";
            Assert.Equal(Rgb("#f2f2f2"), (Color32)swatch.color);
            hex.text = "#00ff00";
            Assert.Equal(Rgb("#00ff00"), (Color32)swatch.color);
            // Leaving the tab in the menu, where nothing is worn, still remembers the selection.
            Click(screen, "SuitTailorTabCosmetics");
            Assert.Contains("\"lastName\": \"Rainbow\"", File.ReadAllText(Path.Combine(SuitDir, "designs.json")));
        }
    }
}
