// One test a job of ../shared/JOBS.md, each from the plug-in as BepInEx creates it.
using System.IO;
using System.Linq;
using System.Reflection;
using GameNetcodeStuff;
using HarmonyLib;
using MoreCompany.Cosmetics;
using StandIns;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace SuitTailor.Tests
{
    public class JobTests : Game
    {
        /// <summary>
        /// Start is called only after the saved file and a texture are on disk, so the log lines
        /// and Textures.Names show what the plug-in found while loading.
        /// </summary>
        [Fact]
        public void Start_loads_the_chart_presets_designs_and_textures_and_applies_every_patch()
        {
            // The first argument is the worn design and the rest are the saved list, so null plus
            // one design gives the "1 saved designs" line below.
            WriteSaved(null, Design.Default());
            Directory.CreateDirectory(Path.Combine(SuitDir, "textures"));
            // Any readable PNG in the textures folder becomes a texture named by its file stem, so
            // this two-by-two file shows up as "Dots".
            File.WriteAllBytes(Path.Combine(SuitDir, "textures", "Dots.png"), Png(2, 2, (x, y) => 255));
            Start();
            var log = Log.ToString();
            Assert.Contains("regions loaded: 753664 painted texels", log);
            Assert.Contains("loaded 1 saved designs, 4 presets", log);
            Assert.Contains("Suit Tailor 0.2.1 loaded", log);
            Assert.Equal(new[] { "Dots" }, Textures.Names);
            Assert.Equal(6, Harmony.GetAllPatchedMethods().Count());
            // The pump lands paint jobs frame by frame.
            Painter.SetTemplate(StandInScene.SuitMaterial("Suit"));
            // Request hands the finished material to a callback instead of returning it, so got
            // stays null until a later frame delivers the paint.
            Material got = null;
            Painter.Request(Library.Worn, m => got = m);
            Until(() => got != null);
        }

        [Fact]
        public void A_round_adds_the_tailored_suit_once_and_the_rack_shows_the_worn_design()
        {
            Start();
            // The round starts with three unlockables, and the plug-in appends the tailored suit
            // as the fourth, at index 3, on the next frame.
            var sor = StandInScene.Round();
            var list = sor.unlockablesList.unlockables;
            // Entry 1 is marked moved and placed away from the origin, so any moved state copied
            // from it would show up in the asserts on the new suit below.
            list[1].hasBeenMoved = true;
            list[1].placedPosition = new Vector3(1, 2, 3);
            // One frame lets the plug-in see the round and add its suit.
            Time.RunFrame();
            var suit = list[3];
            Assert.Equal(4, list.Count);
            Assert.Equal("Tailored Suit", suit.unlockableName);
            Assert.True(suit.alreadyUnlocked);
            Assert.False(suit.hasBeenMoved);
            Assert.Equal(0f, suit.placedPosition.x);
            // The tailored suit gets a material of its own, so repainting it never changes entry
            // 1's suit.
            Assert.NotSame(list[1].suitMaterial, suit.suitMaterial);
            Assert.Contains("template 'DefaultPlayerSuit'", Log.ToString());
            // The host's own design is already registered under client ID 0 once the round has
            // started.
            Assert.NotNull(Net.DesignOf(0));
            // The rack copy is found by its synced ID, which equals the list index 3 the suit was
            // added at.
            var rack = Object.FindObjectsOfType<UnlockableSuit>().Single(s => s.syncedSuitID.Value == 3).suitRenderer;
            Until(() => Painted(rack));
            // The default design paints the shirt #e8661c.
            Assert.Equal(Rgb("#e8661c"), Texel(rack.sharedMaterial, ShirtX, ShirtY));
            // Positioning the suits on the rack again has to keep the painted material in place.
            sor.PositionSuitsOnRack();
            Assert.True(Painted(rack));
            var green = Design.Default();
            green.Parts[0].A = Rgb("#30a040");
            // Green is still painting when the default is worn again; the default is already
            // cached, so it goes on at once.
            Library.Wear(green);                // still painting when the next, cached look is worn
            Library.Wear(Design.Default());
            Material late = null;
            // Requesting green too and waiting for it makes sure green's paint has landed before
            // the rack is checked again.
            Painter.Request(green, m => late = m);
            Until(() => late != null);
            // The rack still shows orange, so a paint that finishes after a newer wear is not put
            // on.
            Assert.Equal(Rgb("#e8661c"), Texel(rack.sharedMaterial, ShirtX, ShirtY));
            // StartOfRound.Start is non-public, so reflection calls it a second time; the suit
            // must not be added again, and the list stays at four.
            typeof(StartOfRound).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(sor, null);
            Assert.Equal(4, list.Count);
        }

        [Fact]
        public void Players_corpses_and_masked_enemies_in_the_suit_are_painted()
        {
            var worn = Design.Default();
            worn.Parts[0].A = Rgb("#2040c0");
            // With one argument the blue-shirted design is the worn one and there is no saved
            // list.
            WriteSaved(worn);
            Start();
            var sor = Round();
            var (me, other) = (sor.allPlayerScripts[0], sor.allPlayerScripts[1]);
            // Both players switch to the tailored suit. The local player shows the worn design,
            // while the other player has sent nothing and falls back to the default design.
            UnlockableSuit.SwitchSuitForPlayer(me, Suits.SuitIndex);
            UnlockableSuit.SwitchSuitForPlayer(other, Suits.SuitIndex);
            // The corpse's renderer must take the dead player's design.
            me.SpawnDeadBody();
            var body = me.deadBody.GetComponentInChildren<SkinnedMeshRenderer>();
            // The masked enemy gets all three LOD renderers and mimics the other player, so
            // SetSuit paints it with that player's design, the default.
            var masked = new GameObject("Masked").AddComponent<MaskedPlayerEnemy>();
            masked.rendererLOD0 = new GameObject("LOD0").AddComponent<SkinnedMeshRenderer>();
            masked.rendererLOD1 = new GameObject("LOD1").AddComponent<SkinnedMeshRenderer>();
            masked.rendererLOD2 = new GameObject("LOD2").AddComponent<SkinnedMeshRenderer>();
            masked.mimickingPlayer = other;
            masked.SetSuit(Suits.SuitIndex);
            // Until waits for the paint jobs of all four renderers, since each lands on a later
            // frame.
            Until(() => Painted(me.thisPlayerModelArms) && Painted(other.thisPlayerModel) && Painted(body) && Painted(masked.rendererLOD2));
            Assert.Equal(Rgb("#2040c0"), Texel(me.thisPlayerModel.sharedMaterial, ShirtX, ShirtY));
            Assert.Equal(Rgb("#2040c0"), Texel(body.sharedMaterial, ShirtX, ShirtY));
            Assert.Equal(Rgb("#e8661c"), Texel(other.thisPlayerModel.sharedMaterial, ShirtX, ShirtY));
            Assert.Equal(Rgb("#e8661c"), Texel(masked.rendererLOD0.sharedMaterial, ShirtX, ShirtY));

            // Wearing a changed design repaints every renderer that shows the local player.
            worn.Parts[0].A = Rgb("#30a040");
            Library.Wear(worn);
            Until(() => Texel(me.thisPlayerModel.sharedMaterial, ShirtX, ShirtY).Equals(Rgb("#30a040")));
            // The corpse and the player model share one material, so the corpse follows the new
            // colour without a paint of its own.
            Assert.Same(me.thisPlayerModel.sharedMaterial, body.sharedMaterial);
            // The other player's look does not change when the local design does.
            Assert.Equal(Rgb("#e8661c"), Texel(other.thisPlayerModel.sharedMaterial, ShirtX, ShirtY));
        }

        [Fact]
        public void A_design_is_painted_over_the_template_art_with_glow_only_on_the_games_material()
        {
            Start();
            // No round has run yet, so painting starts from the cosmetics screen's menu model and
            // glow is refused, with a log line.
            Screen();
            var d = Design.Default();
            d.Parts[0].Pattern = Pattern.Vertical;
            d.Parts[0].Glow = 1f;
            d.Visor = Rgb("#000000");
            d.VisorAlpha = 0.5f;
            var r = new GameObject("Prop").AddComponent<SkinnedMeshRenderer>();
            // Paint takes a design code and returns true once the job is accepted.
            Assert.True(Api.Paint(r, d.ToCode()));
            Until(() => Painted(r));
            var menu = r.sharedMaterial;
            Assert.False(menu.IsKeywordEnabled("_EMISSIVE_COLOR_MAP"));
            Assert.Contains("glow can't show on MoreCompany's menu model", Log.ToString());
            // No texture named after the base map with "_glow" appended was made for the menu
            // material.
            Assert.DoesNotContain(Resources.FindObjectsOfTypeAll<Texture2D>(), t => t.name == menu.GetTexture("_BaseColorMap").name + "_glow");
            // VisorAlpha 0.5 is stored as 128, so black over white leaves 255 − 128 = 127 in each
            // channel.
            Assert.Equal(new Color32(127, 127, 127, 255), Texel(menu, VisorX, VisorY));   // alpha 128/255 over white
            // A vertical pattern on the shirt uses exactly the two colours A and B; both sides are
            // sorted by red so they compare as sets.
            Assert.Equal(new[] { d.Parts[0].A, d.Parts[0].B }.OrderBy(c => c.r), Row(menu, ShirtY).Distinct().OrderBy(c => c.r));

            Round();    // the game's own suit material replaces MoreCompany's copy
            // UnityEngine.Object's == is true for a destroyed object, so this checks that the menu
            // material was destroyed when the round started.
            Assert.True(menu == null);
            Api.Paint(r, d.ToCode());
            Until(() => Painted(r));
            var game = r.sharedMaterial;
            // On the game's material glow turns on the emissive map keyword, and the material is
            // not double-sided.
            Assert.True(game.IsKeywordEnabled("_EMISSIVE_COLOR_MAP"));
            Assert.False(game.IsKeywordEnabled("_DOUBLESIDED_ON"));
            var glow = (Texture2D)game.GetTexture("_EmissiveColorMap");
            // The glow map is half the 1024-texel chart, so the chart coordinates below are
            // halved.
            Assert.Equal(512, glow.width);
            // Only the shirt has glow set, so it lights up while the helmet stays black.
            Assert.NotEqual(new Color32(0, 0, 0, 255), Texel(glow, ShirtX / 2, ShirtY / 2));
            Assert.Equal(new Color32(0, 0, 0, 255), Texel(glow, HelmetX / 2, HelmetY / 2));
            var again = new GameObject("Prop2").AddComponent<SkinnedMeshRenderer>();
            Api.Paint(again, d.ToCode());
            // A second renderer painted with the same code gets the cached material, not a new
            // one.
            Assert.Same(game, again.sharedMaterial);

            // The preview is repainted into one material.
            Material first = null, second = null;
            // Each preview repaints one shared material, so the second callback gets the same
            // object, now solid, with colour A in column 0.
            Painter.Preview(d, m => first = m);
            Until(() => first != null);
            d.Parts[0].Pattern = Pattern.Solid;
            Painter.Preview(d, m => second = m);
            Until(() => second != null);
            Assert.Same(first, second);
            Assert.Equal(d.Parts[0].A, Texel(second, 0, ShirtY));
        }

        [Fact]
        public void The_host_keeps_everyones_suit_and_resends_each_change()
        {
            Start();
            var sor = Round();
            var nm = NetworkManager.Singleton;
            // mine is the host's worn code and referee is the code of preset 1; both are used as
            // table entries of the form id=code.
            string mine = Library.Worn.ToCode(), referee = Library.Presets[1].ToCode();
            // When a client connects, the host sends it the whole table: here only its own entry
            // under ID 0.
            nm.Connect(1);
            Assert.Equal(new[] { "0=" + mine }, Sent("SuitTailor.Table", 1));
            var other = sor.allPlayerScripts[1];
            UnlockableSuit.SwitchSuitForPlayer(other, Suits.SuitIndex);
            // A client sends its own code on the "Mine" channel; the host stores it and sends the
            // entry back out as "1=code".
            Receive("SuitTailor.Mine", 1, referee);
            Assert.Equal("1=" + referee, Sent("SuitTailor.Table", 1).Last());
            // Preset 1 paints the pants #151515, which shows that the received code was put on the
            // other player's model.
            Until(() => Texel(other.thisPlayerModel.sharedMaterial, PantsX, PantsY).Equals(Rgb("#151515")));

            // A later client gets every entry in one message, joined by semicolons.
            nm.Connect(2);
            Assert.Equal(new[] { $"0={mine};1={referee}" }, Sent("SuitTailor.Table", 2));
            // A change made by the host is sent out at once as a single entry.
            Library.Wear(Library.Presets[2]);
            Assert.Equal("0=" + Library.Presets[2].ToCode(), Sent("SuitTailor.Table", 2).Last());
            // A disconnect drops that client's entry.
            nm.Disconnect(1);
            Assert.Null(Net.DesignOf(1));
            // A code that won't parse is never stored.
            Receive("SuitTailor.Mine", 2, "ST1-not-a-suit");
            Assert.Null(Net.DesignOf(2));
        }

        [Fact]
        public void The_suits_tab_lists_scrolls_previews_and_wears_the_selection()
        {
            // Twenty designs named Suit 1 to Suit 20, each with a shirt red of i × 10; Suit 4
            // therefore has red 40, as checked below.
            var mine = Enumerable.Range(1, 20).Select(i => { var d = Design.Default(); d.Name = "Suit " + i; d.Parts[0].A = new Color32((byte)(i * 10), 0, 0, 255); return d; }).ToArray();
            // Suit 1 is worn, and all twenty are saved.
            WriteSaved(mine[0], mine);
            Start();
            Round();
            var screen = Screen();
            var panel = screen.Find("SuitTailorPanel");
            var content = panel.Find("List/Content");
            Assert.Contains("Suits tab added", Log.ToString());
            // The panel stays hidden until the Suits tab is clicked.
            Assert.False(panel.gameObject.activeSelf);
            Click(screen, "SuitTailorTabSuits");
            // The cosmetics screen's EnableButton is hidden while the Suits tab is open.
            Assert.False(screen.Find("EnableButton").gameObject.activeSelf);
            Assert.Equal(20, content.childCount);
            // The bullet marks the row of the worn design.
            Assert.Equal("• Suit 1", Label(content, "Row0"));
            // Clicking Row2 selects Suit 3. Down, down and up then land on Suit 4.
            Click(content, "Row2");
            Key(down: true);
            Key(down: true);
            Key(down: false);
            // After three frames nothing is worn yet; the selection is worn only once the keys
            // have been still for a while, and 15 more frames are enough.
            Frames(3);
            Assert.Equal("Suit 1", Library.Worn.Name);
            Frames(15);
            Assert.Equal("Suit 4", Library.Worn.Name);
            Assert.Equal("• Suit 4", Label(content, "Row3"));
            // The display model shows Suit 4's red of 40.
            Until(() => Texel(Display.sharedMaterial, ShirtX, ShirtY).r == 40);

            var list = (RectTransform)content;
            // One scroll notch down moves the list 84 units.
            panel.Find("List").GetComponent<IScrollHandler>().OnScroll(new PointerEventData { scrollDelta = new Vector2(0, -1) });
            Assert.Equal(84f, list.anchoredPosition.y);
            panel.Find("List").GetComponent<IScrollHandler>().OnScroll(new PointerEventData { scrollDelta = new Vector2(0, -1) });
            panel.Find("List").GetComponent<IScrollHandler>().OnScroll(new PointerEventData { scrollDelta = new Vector2(0, -1) });
            // Three notches would be 252, but the list stops at its end: 20 rows × 26 + 19 gaps ×
            // 2 + 6 − 384 visible = 180.
            Assert.Equal(20 * 26 + 19 * 2 + 6 - 384f, list.anchoredPosition.y);

            // The Presets list shows the four presets.
            Click(panel, "Presets");
            Assert.Equal(4, content.childCount);
            // Leaving the tab puts on the selected preset at once, with no frames run in between,
            // and brings the cosmetics controls back.
            Click(content, "Row1");
            Click(screen, "SuitTailorTabCosmetics");
            Assert.Equal("Referee", Library.Worn.Name);
            Assert.True(screen.Find("EnableButton").gameObject.activeSelf);
            Assert.False(panel.gameObject.activeSelf);

            // Destroying the screen's root and opening it again builds a new panel, which must
            // still show the last selection; the file keeps it under "lastName".
            Object.Destroy(CosmeticRegistry.cosmeticGUIGlobalScale.parent.gameObject);
            var again = Screen();
            Click(again, "SuitTailorTabSuits");
            Assert.Equal("Referee", again.Find("SuitTailorPanel/Name").GetComponent<TMP_InputField>().text);
            Assert.Contains("\"lastName\": \"Referee\"", File.ReadAllText(Path.Combine(SuitDir, "designs.json")));
        }

        [Fact]
        public void Every_edit_previews_at_once_and_is_worn_a_second_after_the_last()
        {
            Start();
            Round();
            var screen = Screen();
            Click(screen, "SuitTailorTabSuits");
            var panel = screen.Find("SuitTailorPanel");
            // Edits in a row: the name, the vertical pattern, the B colour slot set by hex, and
            // the option slider on part 0.
            panel.Find("Name").GetComponent<TMP_InputField>().text = "Zebra";
            Click(panel, "Patterns/Pattern");
            Click(panel.Find("PatternList/Content").GetChild((int)Pattern.Vertical));
            Click(panel, "Slots/B");
            panel.Find("Hex").GetComponent<TMP_InputField>().text = "#102030";
            panel.Find("OptSlider").GetComponent<Slider>().value = 52;
            // With Part6 selected, the option slider sets VisorAlpha, Hue and SV pick cyan, and
            // Glow sets VisorGlow.
            Click(panel, "Part6");
            panel.Find("OptSlider").GetComponent<Slider>().value = 0.5f;
            Press(panel.Find("Hue"), 0.5f, 0.5f);
            Press(panel.Find("SV"), 1f, 1f);
            panel.Find("Glow").GetComponent<Slider>().value = 0.8f;
            // With Part1 selected, Match turns PantsMatch off and Random gives it a colour of its
            // own, unlike the shirt's.
            Click(panel, "Part1");
            Click(panel, "Match");
            Click(panel, "Random");
            // Forty frames after the last edit the design is still not worn; 15 more and it is.
            Frames(40);
            Assert.NotEqual("Zebra", Library.Worn.Name);
            Frames(15);
            var w = Library.Worn;
            Assert.Equal("Zebra", w.Name);
            Assert.Equal(Pattern.Vertical, w.Parts[0].Pattern);
            Assert.Equal(Rgb("#102030"), w.Parts[0].B);
            Assert.Equal(10, w.Parts[0].Count);
            Assert.Equal(0.5f, w.VisorAlpha);
            Assert.Equal(new Color32(0, 255, 255, 255), w.Visor);
            Assert.Equal(0.8f, w.VisorGlow);
            Assert.False(w.PantsMatch);
            Assert.NotEqual(w.Parts[0].A, w.Parts[1].A);
            // The display preview takes the visor edits too, with half-opaque cyan over the visor.
            Until(() => Texel(Display.sharedMaterial, VisorX, VisorY).Equals(new Color32(128, 255, 255, 255)));
        }

        [Fact]
        public void Designs_are_made_saved_and_deleted_under_unique_names_and_read_back_at_the_next_start()
        {
            Start();
            Round();
            var screen = Screen();
            Click(screen, "SuitTailorTabSuits");
            var panel = screen.Find("SuitTailorPanel");
            var content = panel.Find("List/Content");
            // New picks a free name each time: "New suit", then "New suit 2".
            Click(panel, "New");
            Click(panel, "New");
            Assert.Equal(new[] { "New suit", "New suit 2" }, Library.Mine.Select(d => d.Name));
            // Renaming the design being edited to a name already taken and saving it gives the
            // next free name instead.
            panel.Find("Name").GetComponent<TMP_InputField>().text = "New suit";
            Click(panel, "Save");
            Assert.Equal("New suit 3", Library.Worn.Name);
            // A preset can't be saved over, so its Save button offers a copy, which is added to My
            // suits under the preset's name.
            Click(panel, "Presets");
            Click(content, "Row0");
            Assert.Equal("Save copy", Label(panel, "Save"));
            Click(panel, "Save");
            // Row0 now holds "New suit", which Delete removes from the list.
            Click(content, "Row0");
            Click(panel, "Delete");
            var names = new[] { "New suit 3", "Company orange" };
            Assert.Equal(names, Library.Mine.Select(d => d.Name));
            // Starting again reads the file back with the same names and worn design.
            Start();
            Assert.Equal(names, Library.Mine.Select(d => d.Name));
            Assert.Equal("New suit 3", Library.Worn.Name);
        }

        [Fact]
        public void Codes_are_copied_and_pasted_older_ones_included()
        {
            Start();
            var screen = Screen();
            Click(screen, "SuitTailorTabSuits");
            var panel = screen.Find("SuitTailorPanel");
            // Copy puts the worn design's code on the clipboard; it starts with "ST1-" and parses
            // back to the same look.
            Click(panel, "Copy");
            Assert.True(Design.TryParse(GUIUtility.systemCopyBuffer, out var copied) && GUIUtility.systemCopyBuffer.StartsWith("ST1-"));
            Assert.Equal(Library.Worn.LookKey(), copied.LookKey());
            // An old version-2 code is pasted and added to My suits under its own name.
            GUIUtility.systemCopyBuffer = RuleTests.OldCode(2, "Old friend");
            Click(panel, "Paste");
            Assert.Equal("Old friend", Library.Mine.Single().Name);
            Assert.Equal("Added 'Old friend' to My suits.", Label(panel, "Status"));
            // Text that is not a code leaves My suits unchanged and sets a status message.
            GUIUtility.systemCopyBuffer = "hello";
            Click(panel, "Paste");
            Assert.Equal("No suit code on the clipboard (they start with ST1-).", Label(panel, "Status"));
            Assert.Single(Library.Mine);
        }

        [Fact]
        public void Pngs_in_the_textures_folder_are_patterns_and_a_missing_one_paints_colour_1()
        {
            // The design uses a texture pattern whose PNG does not exist; it is both worn and
            // saved.
            var gone = Design.Default();
            gone.Parts[0].Pattern = Pattern.Texture;
            gone.Parts[0].Tex = "Gone";
            WriteSaved(gone, gone);
            Start();
            Round();
            var screen = Screen();
            Click(screen, "SuitTailorTabSuits");
            var panel = screen.Find("SuitTailorPanel");
            // The pattern label marks the texture as missing.
            Assert.Equal("Pattern: Texture: Gone (missing)  ▾", Label(panel, "Patterns/Pattern"));
            // A missing texture paints the whole part in colour A.
            Until(() => Texel(Display.sharedMaterial, ShirtX, ShirtY).Equals(gone.Parts[0].A));

            Click(panel, "Patterns/TexFolder");
            var folder = Path.Combine(SuitDir, "textures");
            Assert.Equal("file://" + folder, Application.openedURL);
            // A PNG added after start, with an upper-case extension, is still found when the
            // pattern list is opened again. It is a 2 × 1 image with one black and one white
            // pixel.
            File.WriteAllBytes(Path.Combine(folder, "Halves.PNG"), Png(2, 1, (x, y) => (byte)(x == 0 ? 0 : 255)));
            // Opening the list rescans the folder, and the new texture is the last option.
            Click(panel, "Patterns/Pattern");
            var options = panel.Find("PatternList/Content");
            Assert.Equal("Texture: Halves", Label(options.GetChild(options.childCount - 1), "Label"));
            Click(options.GetChild(options.childCount - 1));
            Assert.Equal("Pattern: Texture: Halves  ▾", Label(panel, "Patterns/Pattern"));
            // The two halves of the texture paint colours A and B, so a shirt row holds exactly
            // those two colours.
            Until(() => Row(Display.sharedMaterial, ShirtY).Distinct().Count() == 2);
            Assert.Contains(gone.Parts[0].A, Row(Display.sharedMaterial, ShirtY));
            Assert.Contains(gone.Parts[0].B, Row(Display.sharedMaterial, ShirtY));
        }

        [Fact]
        public void Other_mods_get_every_code_and_paint_their_renderers()
        {
            var saved = Design.Default();
            saved.Name = "Saved";
            WriteSaved(null, saved);
            Start();
            // GetDesigns(false) returns the preset codes in order, and GetDesigns(true) adds the
            // saved designs after them.
            Assert.Equal(Library.Presets.Select(d => d.ToCode()), Api.GetDesigns(false));
            Assert.Equal(saved.ToCode(), Api.GetDesigns(true).Last());
            var r = new GameObject("Prop").AddComponent<SkinnedMeshRenderer>();
            // Before a round, and with no cosmetics screen open, Paint refuses even a valid code.
            Assert.False(Api.Paint(r, Api.GetDesigns(false)[3]));
            Round();
            // Once a round is running, an unparsable code is still refused.
            Assert.False(Api.Paint(r, "ST1-nonsense"));
            Assert.True(Api.Paint(r, Api.GetDesigns(false)[3]));
            Until(() => Painted(r));
            // Preset 3 paints the straps #e0b020.
            Assert.Equal(Rgb("#e0b020"), Texel(r.sharedMaterial, StrapsX, StrapsY));
        }
    }
}
