using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using MoreCompany.Cosmetics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace SuitTailor;

// The Suit Tailor put into MoreCompany's own cosmetics screen as a second tab: two folders (My suits and the built-in presets) on the left and the editor filling the right of the original panel.
internal class TailorTab
{
    static readonly string[] PartLabels = { "Shirt", "Pants", "Straps", "Helmet", "Backpack", "Gloves &\nboots", "Visor" };
    static readonly string[] PatternLabels = { "Solid", "Vertical stripes", "Horizontal stripes", "Diagonal stripes (left)", "Diagonal stripes (right)", "Checkerboard", "Tanks + bands", "Rainbow", "Texture" };

    static TailorTab current;

    readonly Transform screen;
    readonly List<GameObject> cosmeticsBits = new();   // the in-game cosmetics UI, hidden while the Suits tab shows
    readonly Dictionary<GameObject, bool> wasActive = new(); // its state at that moment, restored exactly
    readonly SkinnedMeshRenderer[] display;            // MoreCompany's preview model, which shows our material
    RectTransform panel;
    RectTransform listContent;
    ScrollRect scroll;
    Ui.LabeledButton tabCos, tabSuits, folderMine, folderPresets;
    readonly List<Ui.LabeledButton> rows = new();
    Ui.LabeledButton saveBtn, deleteBtn, slotA, slotB, matchBtn, patternBtn;
    readonly Ui.LabeledButton[] partTabs = new Ui.LabeledButton[7];
    Image swatchA, swatchB;
    TMP_InputField nameField;
    TextMeshProUGUI status, optionLabel, partNote, glowLabel;
    Slider optionSlider, glowSlider;
    RectTransform optionSliderRt, patternRow, slotRow, dropList;
    ColorPicker picker;
    int sel = -1;
    bool presets;

    Design draft;
    /// <summary>
    /// quiet is set while ShowEditor writes the draft into the widgets, so their change callbacks
    /// don't write the values back, mark the draft dirty or schedule a wear.
    /// </summary>
    bool dirty, quiet;
    int part;             // 0-5 clothing, 6 visor
    const int Visor = Design.PartCount;
    float wearAt = -1f;   // when a pending Wear is due (-1: none)
    bool lastChanged;     // the last selection changed since it was saved; written with our save
    int slot;             // which colour the picker edits: 0 first, 1 second

    /// <summary>
    /// Wearing needs a running round; outside one WearSoon schedules nothing, and neither Select
    /// nor Save puts anything on.
    /// </summary>
    static bool CanWear => StartOfRound.Instance != null;

    // Called when the cosmetics screen is shown; adds the tab once per screen and does nothing if the panel is already there.
    public static void Attach()
    {
        try
        {
            var screen = CosmeticRegistry.cosmeticGUIGlobalScale?.Find("CosmeticsScreen");
            if (screen == null)
            {
                Plugin.Log.LogWarning("[ST] MoreCompany's cosmetics screen not found; no Suits tab");
                return;
            }
            // Already added to this screen: nothing to do.
            if (screen.Find("SuitTailorPanel") != null) return;
            current = new TailorTab(screen);
            Plugin.Log.LogInfo("[ST] Suits tab added to MoreCompany's cosmetics screen");
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"[ST] couldn't add the Suits tab: {e}");
        }
    }

    TailorTab(Transform screen)
    {
        this.screen = screen;
        // Use the game's own UI font (same one its "Enable cosmetics"-area labels use): the TMP font asset lent to Ui.Font becomes the default for every label built below, so the panel reads like the rest of the game instead of TMP's fallback.
        var gameFont = screen.Find("DisableCosmeticsText")?.GetComponent<TextMeshProUGUI>()?.font
                       ?? screen.GetComponentInChildren<TextMeshProUGUI>(true)?.font;
        if (gameFont != null) Ui.Font = gameFont;
        foreach (var n in new[] { "CosmeticsHolderBG", "CosmeticsHolderBorder", "Scrollbar", "CosmeticsHolder", "EnableButton", "DisableButton", "DisableCosmeticsText" })
        {
            var t = screen.Find(n);
            if (t != null) cosmeticsBits.Add(t.gameObject);
        }
        var scav = CosmeticRegistry.displayGuy != null
            ? CosmeticRegistry.displayGuy.transform.parent
            : screen.Find("ObjectHolder/ScavengerModel");
        // Only renderers whose names start with "LOD" get the suit material, so other meshes on
        // the model keep theirs.
        display = scav != null
            ? scav.GetComponentsInChildren<SkinnedMeshRenderer>(true).Where(r => r.name.StartsWith("LOD")).ToArray()
            : Array.Empty<SkinnedMeshRenderer>();
        // Template = a loaded Default Player Suit material with its mask map enabled; failing that, the preview model's own material.
        var tpl = Resources.FindObjectsOfTypeAll<Material>().FirstOrDefault(x => x != null && x.name == "DefaultPlayerSuit" && x.IsKeywordEnabled("_MASKMAP"));
        if (tpl != null) Painter.SetTemplate(tpl, true);
        else if (display.Length > 0) Painter.SetTemplate(display[0].sharedMaterial, false); // not guaranteed actually a PlayerSuit material, just the closest thing
        Build();
        // Starts on the Cosmetics tab; wasActive is still empty here, so MoreCompany's controls
        // keep whatever state they had.
        ShowSuits(false);
        Painter.Request(Library.Worn, ShowWorn);
    }

    void Build()
    {
        // Tab switch at the top of MoreCompany's panel.
        tabCos = Ui.Button(Ui.Rect("SuitTailorTabCosmetics", screen, -20f, 245f, 125f, 32f), "Cosmetics", () => ShowSuits(false), 16);
        tabSuits = Ui.Button(Ui.Rect("SuitTailorTabSuits", screen, 112f, 245f, 125f, 32f), "Suits", () => ShowSuits(true), 16);
        // Folders on the left, the editor filling the right.
        panel = Ui.Rect("SuitTailorPanel", screen, -140f, -20f, 600f, 480f);
        Ui.Box(panel, Ui.Panel);
        folderMine = Ui.Button(Ui.TL("Mine", panel, 10, 10, 82, 30), "My suits", () => ShowFolder(false), 14);
        folderPresets = Ui.Button(Ui.TL("Presets", panel, 98, 10, 82, 30), "Presets", () => ShowFolder(true), 14);
        // The list scrolls with the mouse wheel and carries a game-style scrollbar, with scrolling by arrow keys handled below.
        var listVp = Ui.TL("List", panel, 10, 46, 152, 384);
        Ui.Box(listVp, Ui.Field);
        listVp.gameObject.AddComponent<RectMask2D>();
        listContent = Ui.TL("Content", listVp, 0, 0, 152, 0);
        var vlg = listContent.gameObject.AddComponent<VerticalLayoutGroup>();
        vlg.spacing = 2; vlg.childControlHeight = false; vlg.childControlWidth = true; vlg.childForceExpandHeight = false;
        vlg.padding = new RectOffset(3, 3, 3, 3);
        listContent.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        scroll = listVp.gameObject.AddComponent<ScrollRect>();
        scroll.content = listContent;
        scroll.viewport = listVp;
        scroll.horizontal = false;
        scroll.vertical = true;
        scroll.movementType = ScrollRect.MovementType.Clamped;
        // Zero sensitivity stops the ScrollRect's own wheel handling, leaving WheelStep as the
        // only thing that scrolls the list.
        scroll.scrollSensitivity = 0f;
        scroll.inertia = false;
        listVp.gameObject.AddComponent<WheelStep>().Init(scroll, listContent, 84f); // fixed small steps per notch
        // Arrows step the selection; the Ticker applies a pending Wear when due, and on stop wears it at once and saves the last selection if it changed.
        panel.gameObject.AddComponent<ArrowKeys>().Step = d => { if (sel >= 0) Select(Mathf.Clamp(sel + d, 0, Folder.Count - 1)); };
        var ticker = panel.gameObject.AddComponent<Ticker>();
        ticker.Tick = Tick;
        ticker.Stop = () => { WearNow(); if (lastChanged) { lastChanged = false; Library.Save(); } };
        scroll.verticalScrollbar = Ui.Scrollbar(Ui.TL("ListScroll", panel, 164, 46, 16, 384));
        scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
        Ui.Button(Ui.TL("New", panel, 10, 438, 170, 32), "+ New suit", NewDesign, 15);
        // Editor, top.
        nameField = Ui.Input(Ui.TL("Name", panel, 192, 10, 230, 30), "Suit name", Design.MaxName, s => { if (!quiet && draft != null) { draft.Name = s; Dirty(); } });
        saveBtn = Ui.Button(Ui.TL("Save", panel, 428, 10, 76, 30), "Save", SaveDesign, 14);
        deleteBtn = Ui.Button(Ui.TL("Delete", panel, 510, 10, 80, 30), "Delete", DeleteDesign, 14);
        Ui.Button(Ui.TL("Copy", panel, 192, 46, 196, 30), "Copy code", CopyCode, 14);
        Ui.Button(Ui.TL("Paste", panel, 394, 46, 196, 30), "Paste code", PasteCode, 14);
        status = Ui.Text(Ui.TL("Status", panel, 192, 80, 398, 22), "", 13, TextAlignmentOptions.Left, Ui.TextCol);
        for (int i = 0; i < 7; i++)
        {
            // Copied per pass so each tab's lambda keeps its own index rather than the loop's
            // final value.
            int p = i;
            // The gear tab's label runs over two lines, hence the smaller font.
            partTabs[i] = Ui.Button(Ui.TL("Part" + i, panel, 192 + i * 57, 106, 53, 30), PartLabels[i], () => { part = p; slot = 0; ShowEditor(); }, i == Design.Gear ? 10 : 12);
        }
        // Pattern row, the colour slots below it, then "Same as shirt" or the option slider.
        patternRow = Ui.TL("Patterns", panel, 192, 144, 398, 30);
        patternBtn = Ui.Button(Ui.TL("Pattern", patternRow, 0, 0, 260, 30), "", ToggleDropdown, 13);
        patternBtn.Label.alignment = TextAlignmentOptions.Left;
        Ui.Button(Ui.TL("TexFolder", patternRow, 266, 0, 132, 30), "Textures folder", Textures.OpenFolder, 12);
        slotRow = Ui.TL("Slots", panel, 192, 182, 398, 30);
        slotA = Ui.Button(Ui.TL("A", slotRow, 0, 0, 130, 30), "Colour 1", () => { slot = 0; ShowEditor(); }, 13);
        swatchA = Ui.Box(Ui.TL("SwA", slotA.Button.transform, 100, 5, 24, 20), Color.white);
        slotB = Ui.Button(Ui.TL("B", slotRow, 136, 0, 130, 30), "Colour 2", () => { slot = 1; ShowEditor(); }, 13);
        swatchB = Ui.Box(Ui.TL("SwB", slotB.Button.transform, 100, 5, 24, 20), Color.white);
        slotA.Label.alignment = slotB.Label.alignment = TextAlignmentOptions.Left;
        // The note sits exactly on the slot row; only one of them shows, since the note shows only
        // when the pants follow the shirt and the slot row is hidden then.
        partNote = Ui.Text(Ui.TL("Note", panel, 192, 182, 398, 30), "", 13, TextAlignmentOptions.Left, Ui.TextCol);
        matchBtn = Ui.Button(Ui.TL("Match", panel, 192, 220, 220, 28), "", ToggleMatch, 13);
        // The option label shares the Match button's spot; Match shows only on the pants tab and
        // the option never does, so they don't overlap.
        optionLabel = Ui.Text(Ui.TL("OptLabel", panel, 192, 220, 150, 28), "", 13, TextAlignmentOptions.Left, Ui.TextCol);
        optionSliderRt = Ui.TL("OptSlider", panel, 348, 220, 242, 28);
        optionSlider = Ui.Slider(optionSliderRt, 0, 1, false, OptionChanged);
        picker = new ColorPicker(panel, 192, 258, 200);
        picker.Changed += c => { if (!quiet) SetColour(c); };
        // Glow with its own row at the bottom of the panel so it doesn't squeeze the picker.
        glowLabel = Ui.Text(Ui.TL("GlowLabel", panel, 438, 412, 152, 20), "Glow", 13, TextAlignmentOptions.Left, Ui.TextCol);
        glowSlider = Ui.Slider(Ui.TL("Glow", panel, 438, 434, 152, 22), 0, 1, false, GlowChanged);
    }

    // Tab switch: show either MoreCompany's cosmetics controls or the Suits panel.
    void ShowSuits(bool on)
    {
        if (on)
        {
            // Hide MoreCompany's own controls while the Suits tab shows, remembering their state.
            foreach (var c in cosmeticsBits)
            {
                wasActive[c] = c.activeSelf;
                c.SetActive(false);
            }
            panel.gameObject.SetActive(true);
            if (draft == null) // first open: the last selected suit if it still exists, else a folder with the worn suit picked
            {
                sel = -1;
                var folder = Library.LastPresets ? Library.Presets : Library.Mine;
                if (Library.LastName != null && folder.Exists(d => d.Name == Library.LastName)) ShowFolder(Library.LastPresets, false, Library.LastName);
                else ShowFolder(Library.Mine.Count == 0, true);
            }
            else Painter.Preview(draft, ShowOnModel);
        }
        else
        {
            WearNow(); // put on any pending wear before leaving the tab
            foreach (var c in cosmeticsBits)
                if (wasActive.TryGetValue(c, out var a)) c.SetActive(a);
            panel.gameObject.SetActive(false);
            // Keep the preview on the draft, or on what's worn.
            if (draft != null) Painter.Preview(draft, ShowOnModel);
            else Painter.Request(Library.Worn, ShowWorn);
        }
        Ui.SetOn(tabCos, !on);
        Ui.SetOn(tabSuits, on);
    }

    void ShowOnModel(Material m)
    {
        foreach (var r in display) if (r != null) r.sharedMaterial = m;
    }

    // The worn look can land after a selection's preview; it shows only while nothing is selected.
    void ShowWorn(Material m) { if (draft == null) ShowOnModel(m); }

    // Folders and rows
    List<Design> Folder => presets ? Library.Presets : Library.Mine;

    // selectName picks a specific suit (by name); otherwise selectWorn jumps to the one equipped (saved, same look), else the first entry; with nothing saved a suit is made from the worn look, not saved until Save.
    void ShowFolder(bool showPresets, bool selectWorn = false, string selectName = null)
    {
        presets = showPresets;
        Ui.SetOn(folderMine, !presets);
        Ui.SetOn(folderPresets, presets);
        int at = 0;
        // An unknown name gives -1 from FindIndex, which falls back to the first entry.
        if (selectName != null) at = Math.Max(0, Folder.FindIndex(d => d.Name == selectName));
        else if (selectWorn)
        {
            var key = Library.Worn.LookKey();
            // The worn suit is marked only when both its look and its name match, so an identical
            // look under another name isn't picked.
            var j = Folder.FindIndex(d => d.LookKey() == key && d.Name == Library.Worn.Name);
            if (j >= 0) at = j;
        }
        RebuildList();
        // 1 is the top of the list.
        scroll.verticalNormalizedPosition = 1f;
        if (Folder.Count > 0) Select(at);
        else
        {
            sel = -1;
            // This draft has sel -1, so Save stores it as a new suit rather than overwriting an
            // entry.
            draft = Library.Worn.Clone();
            dirty = false;
            ShowEditor();
            Status(presets ? "" : "No saved suits yet: make one with + New suit, or save a copy of a preset.");
        }
    }

    void RebuildList()
    {
        for (int i = listContent.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(listContent.GetChild(i).gameObject);
        rows.Clear();
        var worn = Library.Worn.LookKey();
        for (int i = 0; i < Folder.Count; i++)
        {
            int ix = i;
            var d = Folder[i];
            var rt = Ui.Rect("Row" + i, listContent, 0, 0, 146, 26);
            rt.gameObject.AddComponent<LayoutElement>().preferredHeight = 26;
            var row = Ui.Button(rt, RowText(d, worn), () => Select(ix), 13);
            row.Label.alignment = TextAlignmentOptions.Left;
            Ui.SetOn(row, i == sel);
            rows.Add(row);
        }
    }

    static string RowText(Design d, string wornKey) => (d.LookKey() == wornKey && d.Name == Library.Worn.Name ? "• " : "") + d.Name;

    void Highlight()
    {
        var worn = Library.Worn.LookKey();
        for (int i = 0; i < rows.Count && i < Folder.Count; i++)
        {
            Ui.SetOn(rows[i], i == sel);
            rows[i].Label.text = RowText(Folder[i], worn);
        }
    }

    // Keep the selected row in view after the arrows change it.
    void ScrollToSelected()
    {
        if (sel < 0 || scroll == null) return;
        Canvas.ForceUpdateCanvases();
        float pitch = 26f + 2f; // row height + the vertical layout spacing
        float viewport = scroll.viewport.rect.height;
        // The computed height (rows × 28 plus 6 of padding) covers a layout that hasn't caught up
        // yet; for example, 20 rows give 566.
        float contentH = Mathf.Max(listContent.rect.height, rows.Count * pitch + 6f);
        if (contentH <= viewport) return;
        // Top is the 3px padding plus the rows above. With 20 rows, a 384 viewport and sel 15: top
        // 423, bottom 451, so y becomes 67 and the scroll position is 1 - 67/182 ≈ 0.63.
        float top = 3f + sel * pitch, bottom = top + pitch;
        float y = listContent.anchoredPosition.y;
        if (top < y) y = top; else if (bottom > y + viewport) y = bottom - viewport;
        scroll.verticalNormalizedPosition = 1f - Mathf.Clamp01(y / (contentH - viewport));
    }

    void Select(int i)
    {
        if (i < 0 || i >= Folder.Count) return;
        sel = i;
        draft = Folder[i].Clone();
        // lastChanged defers writing the last selection to disk until the Ticker stops, so
        // arrowing through rows doesn't save on every step.
        if (Library.LastPresets != presets || Library.LastName != draft.Name) { Library.LastPresets = presets; Library.LastName = draft.Name; lastChanged = true; }
        dirty = false;
        // Rebuild only when the count changed; otherwise update the highlight and worn marks on the existing rows.
        if (rows.Count != Folder.Count) RebuildList(); else Highlight();
        ScrollToSelected();
        Status("");
        ShowEditor();
        // The short delay lets the arrows run through rows without putting on each suit passed.
        WearSoon(0.35f);
    }

    /// <summary>
    /// Unscaled time keeps the delay running when the game's time scale is changed or zero.
    /// </summary>
    void WearSoon(float delay) { if (CanWear) wearAt = Time.unscaledTime + delay; }
    void Tick() { if (wearAt >= 0f && Time.unscaledTime >= wearAt) WearNow(); }
    void WearNow()
    {
        // Without a pending wear this does nothing, which is why the Stop handler and the tab
        // switch can call it freely.
        if (wearAt < 0f || draft == null) return;
        wearAt = -1f;
        Library.Wear(draft);
        Highlight();
    }

    // Editor
    Part CurrentPart => part >= Visor ? null : part == Design.Pants && draft.PantsMatch ? draft.Parts[Design.Shirt] : draft.Parts[part];

    void ShowEditor()
    {
        if (draft == null) return;
        quiet = true;
        nameField.text = draft.Name;
        saveBtn.Label.text = presets ? "Save copy" : dirty ? "Save*" : "Save";
        saveBtn.Label.fontSize = presets ? 12 : 14; // "Save copy" is already wide
        deleteBtn.Button.interactable = !presets && sel >= 0;
        deleteBtn.Label.color = deleteBtn.Button.interactable ? Ui.TextBright : new Color(1, 1, 1, 0.3f);
        for (int i = 0; i < 7; i++) Ui.SetOn(partTabs[i], i == part);
        bool isVisor = part == Visor, followPants = part == Design.Pants && draft.PantsMatch;
        var p = CurrentPart;
        patternRow.gameObject.SetActive(!isVisor && !followPants);
        slotRow.gameObject.SetActive(!followPants);
        partNote.gameObject.SetActive(followPants);
        partNote.text = followPants ? "The pants use the shirt's design. Turn this off to style them separately." : "";
        picker.SetVisible(!followPants);
        CloseDropdown();
        if (!isVisor && !followPants) patternBtn.Label.text = "Pattern: " + PatternName(p) + "  ▾";
        // A second colour is offered only for patterns that use one; Solid and Rainbow don't.
        bool acc = !isVisor && p != null && p.Pattern != Pattern.Solid && p.Pattern != Pattern.Rainbow;
        slotB.Button.gameObject.SetActive(acc);
        if (!acc) slot = 0;
        slotA.Label.text = isVisor ? "Visor colour" : p != null && p.Pattern == Pattern.TwoTone ? "Tanks" : "Colour 1";
        slotB.Label.text = p != null && p.Pattern == Pattern.TwoTone ? "Bands" : "Colour 2";
        Ui.SetOn(slotA, slot == 0);
        Ui.SetOn(slotB, slot == 1);
        swatchA.color = isVisor ? draft.Visor : p.A;
        if (p != null) swatchB.color = p.B;
        matchBtn.Button.gameObject.SetActive(part == Design.Pants);
        matchBtn.Label.text = "Same as shirt: " + (draft.PantsMatch ? "Yes" : "No");
        Ui.SetOn(matchBtn, draft.PantsMatch);
        // Option on the right: the visor's tint (0-100%) or a pattern's size. Glow has its own row at the bottom of the panel.
        bool sized = !isVisor && !followPants && p != null && (p.Pattern >= Pattern.Vertical && p.Pattern <= Pattern.Checker || p.Pattern == Pattern.Texture);
        // The pants tab never shows the option, even when styled separately, because the Match
        // button holds that row.
        bool showOption = part != Design.Pants && (isVisor || sized);
        optionLabel.gameObject.SetActive(showOption);
        optionSliderRt.gameObject.SetActive(showOption);
        if (isVisor)
        {
            optionLabel.text = $"Tint {Mathf.RoundToInt(draft.VisorAlpha * 100)}%";
            optionSlider.minValue = 0; optionSlider.maxValue = 1; optionSlider.wholeNumbers = false;
            optionSlider.value = draft.VisorAlpha;
        }
        else if (sized)
        {
            // The slider runs reversed over the count (value = 62 - count), from 2 to 60.
            optionLabel.text = p.Pattern == Pattern.Texture ? "Texture size" : "Stripe size";
            optionSlider.wholeNumbers = true;
            optionSlider.minValue = 2; optionSlider.maxValue = 60;
            // The inversion makes a larger slider value mean fewer, wider stripes: Count 10 shows
            // as 52, Count 28 as 34.
            optionSlider.value = 62 - p.Count;
        }
        // p is non-null here, since only the visor tab has no Part and it takes the visor colour.
        if (!followPants) picker.Set(isVisor ? draft.Visor : slot == 0 ? p.A : p.B);
        glowLabel.gameObject.SetActive(!followPants);
        glowSlider.gameObject.SetActive(!followPants);
        var glow = isVisor ? draft.VisorGlow : p != null ? p.Glow : 0f;
        glowSlider.value = glow;
        glowLabel.text = GlowText(glow);
        quiet = false;
        if (p != null && p.Pattern == Pattern.Rainbow)
            Status("This part uses the rainbow pattern (presets only); pick another pattern to change it.");
        Painter.Preview(draft, ShowOnModel);
    }

    void Dirty()
    {
        dirty = true;
        if (!presets) saveBtn.Label.text = "Save*";
        Painter.Preview(draft, ShowOnModel);
        // Each edit pushes the time back, so the suit is worn one second after the last change.
        WearSoon(1.0f); // wear it once the edits pause, not on every nudge
    }

    static string GlowText(float g) => g <= 0f ? "Glow: off" : $"Glow {Mathf.RoundToInt(g * 100)}%";

    // Per-part glow (0: off to 1: max).
    void GlowChanged(float v)
    {
        if (quiet || draft == null) return;
        if (part == Visor) draft.VisorGlow = v;
        else
        {
            var p = CurrentPart;
            if (p == null) return;
            p.Glow = v;
        }
        glowLabel.text = GlowText(v);
        Dirty();
    }

    // Pattern changes

    void SetPattern(Pattern pat, string tex = "")
    {
        var p = CurrentPart;
        if (p == null) return;
        // Switching between a texture and the stripe patterns resets the size to a suitable start for the new kind.
        if (pat == Pattern.Texture && p.Pattern != Pattern.Texture) p.Count = 10;
        else if (pat >= Pattern.Vertical && pat <= Pattern.Checker && p.Pattern == Pattern.Texture) p.Count = 28;
        p.Pattern = pat;
        // Tex is kept only while the pattern is Texture, so a stale name never rides along with
        // another pattern.
        p.Tex = pat == Pattern.Texture ? tex : "";
        Dirty();
        ShowEditor(); // count may have changed
    }

    static string PatternName(Part p)
    {
        if (p.Pattern == Pattern.Texture)
        {
            var missing = Textures.Get(p.Tex) == null;
            return "Texture: " + p.Tex + (missing ? " (missing)" : "");
        }
        int i = (int)p.Pattern;
        // Any pattern value past the label list shows as "Solid".
        return i < PatternLabels.Length ? PatternLabels[i] : "Solid";
    }

    // Opens a list just below the pattern row that scrolls with the wheel once the rows don't all fit. The list is added as the
    // panel's last child so it draws over the slots below and gets their clicks and scrolling.
    void ToggleDropdown()
    {
        // The pattern button toggles, so a second click closes the list.
        if (dropList != null) { CloseDropdown(); return; }
        var p = CurrentPart;
        if (p == null) return;
        Textures.Refresh(); // pick up PNGs dropped into the folder while the game is open
        var opts = new List<(string label, Pattern pat, string tex)>();
        for (int i = 0; i <= (int)Pattern.Checker; i++) opts.Add((PatternLabels[i], (Pattern)i, ""));
        if (part == Design.Backpack) opts.Add((PatternLabels[(int)Pattern.TwoTone], Pattern.TwoTone, "")); // tanks + bands only on the backpack
        if (p.Pattern == Pattern.Rainbow) opts.Add((PatternLabels[(int)Pattern.Rainbow], Pattern.Rainbow, "")); // shown only where it applies
        foreach (var n in Textures.Names) opts.Add(("Texture: " + n, Pattern.Texture, n));
        const float rowH = 28f, maxH = 300f;
        // Each option takes 28: six patterns plus three textures give 9 × 28 + 6 = 258; from
        // eleven options the 300 cap applies and the list scrolls.
        float height = Mathf.Min(opts.Count * rowH + 6, maxH);
        dropList = Ui.TL("PatternList", panel, 192, 176, 260, height); // sits just below the pattern row
        Ui.Box(dropList, new Color(0.08f, 0.08f, 0.09f, 0.98f));
        dropList.gameObject.AddComponent<RectMask2D>();
        var content = Ui.TL("Content", dropList, 0, 0, 260, 0);
        var vlg = content.gameObject.AddComponent<VerticalLayoutGroup>();
        vlg.spacing = 2; vlg.childControlHeight = false; vlg.childControlWidth = true; vlg.childForceExpandHeight = false;
        vlg.padding = new RectOffset(3, 3, 3, 3);
        content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        var sr = dropList.gameObject.AddComponent<ScrollRect>();
        sr.content = content;
        sr.viewport = dropList;
        sr.horizontal = false;
        sr.vertical = true;
        sr.movementType = ScrollRect.MovementType.Clamped;
        sr.scrollSensitivity = 0f;
        sr.inertia = false;
        dropList.gameObject.AddComponent<WheelStep>().Init(sr, content, 84f);
        foreach (var opt in opts)
        {
            var rt = Ui.Rect("Opt", content, 0, 0, 254, 26);
            rt.gameObject.AddComponent<LayoutElement>().preferredHeight = 26;
            var b = Ui.Button(rt, opt.label, () => { CloseDropdown(); SetPattern(opt.pat, opt.tex); }, 13);
            b.Label.alignment = TextAlignmentOptions.Left;
            // Texture names are matched ignoring case, so the current texture stays highlighted
            // even if the file's case differs from the stored name.
            Ui.SetOn(b, p.Pattern == opt.pat && (opt.pat != Pattern.Texture || string.Equals(p.Tex, opt.tex, StringComparison.OrdinalIgnoreCase)));
        }
        if (Textures.Names.Count == 0) Status("No textures yet: put black-and-white PNGs in the textures folder.");
    }

    void CloseDropdown()
    {
        if (dropList == null) return;
        UnityEngine.Object.Destroy(dropList.gameObject);
        dropList = null;
    }

    // Colour, matching and tint

    // On the visor tab the picker sets the visor's colour.
    void SetColour(Color32 c)
    {
        if (part == Visor) draft.Visor = c;
        else
        {
            var p = CurrentPart;
            if (p == null) return;
            if (slot == 0) p.A = c;
            else p.B = c;
        }
        // Update the swatch of the slot being painted.
        if (part == Visor || slot == 0) swatchA.color = c;
        else swatchB.color = c;
        Dirty();
    }

    void ToggleMatch()
    {
        draft.PantsMatch = !draft.PantsMatch;
        // Turning matching off gives the pants their own copy of the shirt's Part, so they start
        // from the shared look and then change independently.
        if (!draft.PantsMatch) draft.Parts[Design.Pants] = draft.Parts[Design.Shirt].Clone();
        Dirty();
        ShowEditor();
    }

    // Slide: the visor's tint (0-100%) on the visor tab, or a pattern's size on the suit tabs.
    void OptionChanged(float v)
    {
        if (quiet || draft == null) return;
        if (part == Visor)
        {
            draft.VisorAlpha = v;
            optionLabel.text = $"Tint {Mathf.RoundToInt(v * 100)}%";
        }
        else
        {
            var p = CurrentPart;
            if (p == null) return;
            // The inverse of the mapping in ShowEditor, clamped to 2-60 before narrowing to a
            // byte.
            p.Count = (byte)Mathf.Clamp(62 - Mathf.RoundToInt(v), 2, 60);
        }
        Dirty();
    }

    // Folder actions

    void NewDesign()
    {
        var d = Design.Default();
        d.Name = Library.FreeName("New suit");
        Library.Mine.Add(d);
        Library.Save();
        presets = false;
        Ui.SetOn(folderMine, true);
        Ui.SetOn(folderPresets, false);
        RebuildList();
        Select(Library.Mine.Count - 1);
        Status("Made '" + d.Name + "'. Pick a part, a pattern and colours.");
    }

    void SaveDesign()
    {
        if (draft == null) return;
        // sel < 0 covers a draft made from the worn look when nothing is saved; like a preset, it
        // goes in as a new entry.
        if (presets || sel < 0)
        {
            // Can't modify a preset: save a copy into My suits.
            var copy = draft.Clone();
            copy.Name = Library.FreeName(draft.Name);
            Library.Mine.Add(copy);
            Library.Save();
            presets = false;
            Ui.SetOn(folderMine, true);
            Ui.SetOn(folderPresets, false);
            RebuildList();
            Select(Library.Mine.Count - 1);
            Status("Saved '" + copy.Name + "' to My suits.");
            return;
        }
        var nm = string.IsNullOrWhiteSpace(draft.Name) ? "Unnamed suit" : draft.Name.Trim();
        // The entry's own slot is skipped, so saving under its current name doesn't rename it.
        if (Library.Mine.Where((_, k) => k != sel).Any(d => d.Name == nm)) nm = Library.FreeName(nm);
        draft.Name = nm;
        // A clone is stored so later edits to the draft don't change the saved entry until the
        // next Save.
        Library.Mine[sel] = draft.Clone();
        Library.Save();
        dirty = false;
        // Setting wearAt to 0 gets past WearNow's "nothing pending" guard.
        if (CanWear) { wearAt = 0; WearNow(); } else Highlight(); // saving is a deliberate commit: put it on now rather than after the delay
        ShowEditor();
        Status("Saved '" + nm + "'.");
    }

    void DeleteDesign()
    {
        if (presets || sel < 0 || sel >= Library.Mine.Count) return;
        var gone = Library.Mine[sel].Name;
        Library.Mine.RemoveAt(sel);
        Library.Save();
        RebuildList();
        // Keeps the same index, or the new last entry when the last one was deleted.
        if (Library.Mine.Count > 0) Select(Math.Min(sel, Library.Mine.Count - 1));
        else ShowFolder(false);
        Status("Deleted '" + gone + "'.");
    }

    void CopyCode()
    {
        if (draft == null) return;
        GUIUtility.systemCopyBuffer = draft.ToCode();
        Status("Code copied. Friends can use Paste code to get this suit.");
    }

    void PasteCode()
    {
        // A missing clipboard value is treated as empty text, so TryParse always gets a string.
        if (!Design.TryParse(GUIUtility.systemCopyBuffer ?? "", out var d)) { Status("No suit code on the clipboard (they start with ST1-)."); return; }
        d.Name = Library.FreeName(d.Name);
        Library.Mine.Add(d);
        Library.Save();
        presets = false;
        Ui.SetOn(folderMine, true);
        Ui.SetOn(folderPresets, false);
        RebuildList();
        Select(Library.Mine.Count - 1);
        Status("Added '" + d.Name + "' to My suits.");
    }

    void Status(string s) => status.text = s;
}

// MoreCompany builds its cosmetics screen here; the Suits tab joins it.
[HarmonyPatch(typeof(CosmeticRegistry), nameof(CosmeticRegistry.SpawnCosmeticGUI))]
internal static class CosmeticsScreenPatch
{
    private static void Postfix() => TailorTab.Attach();
}
