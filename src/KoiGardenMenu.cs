/*
 * Adds a fish sub-menu to the water-garden settings menu and carries its edits into the pond's
 * save. When a pond menu is built for a piece with a KoiSchool, Attach puts a KoiMenuBridge on the
 * menu's canvas, copies the school's options into a draft and adds a toggle button. Toggle opens a
 * second menu whose sliders write only to that draft. A postfix on GardenPiece.Save hands the
 * draft to the school through the static Active bridge, and only after a successful save.
 */
using System.Reflection;
using HarmonyLib;
using RunicLilyPads;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WaterGardensKoi
{
    /// <summary>Public-API adapter for Main's existing water-garden settings menu.</summary>
    internal sealed class KoiMenuBridge : MonoBehaviour
    {
        /// <summary>
        /// Reflection handles for PondMenu's private font, panel and canvas fields, resolved once
        /// and used by EnsureFont, Attach and Toggle.
        /// </summary>
        private static readonly FieldInfo FontField = AccessTools.Field(typeof(PondMenu), "font");
        private static readonly FieldInfo PanelField = AccessTools.Field(typeof(PondMenu), "panel");
        private static readonly FieldInfo CanvasField = AccessTools.Field(typeof(PondMenu), "canvas");
        private static TMP_FontAsset fallbackFont;
        /// <summary>
        /// The bridge of the most recently attached menu; FishSavePatch reads it, and OnDisable
        /// clears it only if it still points at that bridge.
        /// </summary>
        internal static KoiMenuBridge Active;
        internal KoiSchool School;
        internal KoiSettings Draft;
        private PondMenu expanded;
        private TMP_Text buttonLabel;

        /// <summary>Main creates its numeric controls without a font if another mod changes font lookup.</summary>
        internal static void EnsureFont(PondMenu menu)
        {
            // The Unity truth test also rejects a font asset that has been destroyed, not only
            // null.
            if (FontField.GetValue(menu) is TMP_FontAsset existing && existing) return;
            if (!fallbackFont)
            {
                Font source = null;
                // Prefers any loaded font whose name contains Norse, case-insensitively, then the
                // built-in runtime font; each creation result is tested before use, and the asset
                // is kept for later menus.
                foreach (Font candidate in Resources.FindObjectsOfTypeAll<Font>())
                    if (candidate.name.IndexOf("Norse", System.StringComparison.OrdinalIgnoreCase) >= 0) { source = candidate; break; }
                if (!source) source = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                fallbackFont = TMP_FontAsset.CreateFontAsset(source);
                if (!fallbackFont) fallbackFont = TMP_FontAsset.CreateFontAsset(Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"));
                if (!fallbackFont) throw new System.InvalidOperationException("No usable menu font available.");
                fallbackFont.name = "WaterGardens Koi menu fallback";
            }
            FontField.SetValue(menu, fallbackFont);
        }

        internal static void Attach(PondMenu menu, GardenPiece pond)
        {
            KoiSchool school = pond.GetComponent<KoiSchool>();
            // No bridge is added unless the piece has a KoiSchool and a non-negative Shape.
            if (school == null || pond.Shape < 0) return;
            RectTransform panel = (RectTransform)PanelField.GetValue(menu);
            // Living on the canvas ties the bridge's OnDisable to that canvas, so disabling or
            // destroying it collapses the fish panel and clears Active.
            KoiMenuBridge bridge = ((GameObject)CanvasField.GetValue(menu)).AddComponent<KoiMenuBridge>();
            bridge.School = school;
            // Edits go to a copy, leaving the school's live options untouched until a successful
            // save queues the draft.
            bridge.Draft = school.Options.Copy();
            Active = bridge;

            GameObject toggle = new GameObject("Fish menu toggle", typeof(RectTransform), typeof(Image), typeof(Button));
            RectTransform rect = (RectTransform)toggle.transform;
            rect.SetParent(panel, false);
            rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
            rect.anchoredPosition = new Vector2(420f, -18f);
            rect.sizeDelta = new Vector2(138f, 38f);
            toggle.GetComponent<Image>().color = new Color(.22f, .27f, .28f, 1f);
            Button button = toggle.GetComponent<Button>();
            button.targetGraphic = toggle.GetComponent<Image>();
            button.onClick.AddListener(bridge.Toggle);

            GameObject text = new GameObject("Fish", typeof(RectTransform), typeof(TextMeshProUGUI));
            RectTransform label = (RectTransform)text.transform;
            label.SetParent(rect, false);
            label.anchorMin = Vector2.zero;
            label.anchorMax = Vector2.one;
            label.offsetMin = label.offsetMax = Vector2.zero;
            bridge.buttonLabel = text.GetComponent<TMP_Text>();
            // The first TMP_Text under the panel supplies the label font and is then resized;
            // Attach throws if the panel has no such text.
            TMP_Text vanilla = panel.GetComponentInChildren<TMP_Text>();
            bridge.buttonLabel.font = vanilla.font;
            bridge.buttonLabel.fontSize = 20f;
            bridge.buttonLabel.alignment = TextAlignmentOptions.Center;
            bridge.buttonLabel.text = "Fish >";
            vanilla.rectTransform.sizeDelta = new Vector2(392f, 38f);
        }

        internal void Toggle()
        {
            if (expanded != null) { Collapse(); return; }

            // The parent pond panel still occupies the stock left column. Place the set at a
            // pond-linked, opposite-side column so its fixed Reset/Close buttons are reachable.
            expanded = new PondMenu(412f);
            RectTransform panel = (RectTransform)PanelField.GetValue(expanded);
            panel.anchoredPosition = new Vector2(616f, -16f);
            expanded.Heading("FISH", 18f, 30, 40f);
            // Each Range call advances y through its ref parameter, stacking the four rows
            // downward from 78.
            float y = 78f;
            expanded.Range("Orange Koi", 0f, 10f, Draft.Orange, v => Draft.Orange = Mathf.RoundToInt(v), () => Draft.Orange.ToString(), ref y);
            expanded.Range("Golden Koi", 0f, 10f, Draft.Golden, v => Draft.Golden = Mathf.RoundToInt(v), () => Draft.Golden.ToString(), ref y);
            expanded.Range("Kohaku (white and orange)", 0f, 10f, Draft.Kohaku, v => Draft.Kohaku = Mathf.RoundToInt(v), () => Draft.Kohaku.ToString(), ref y);
            // Size snaps to tenths: a slider value of 1.84 becomes 18.4, rounds to 18 and is
            // stored as 1.8, shown as 1.8x.
            expanded.Range("Fish size", 1f, 3f, Draft.Scale, v => Draft.Scale = Mathf.Round(v * 10f) / 10f, () => Draft.Scale.ToString("0.0") + "x", ref y);
            // The three count sliders have a maximum of 10 and snap to integers; the size slider's
            // maximum is 3, so it stays continuous.
            foreach (Slider slider in panel.GetComponentsInChildren<Slider>(true)) if (slider.maxValue == 10f) slider.wholeNumbers = true;
            // Main's parent Save button reads these menu fields. Applying immediately would
            // bypass that ownership boundary and try to replace fish moving elsewhere in the garden.
            expanded.Heading("Use the pond's Save button to apply fish settings.", 310f, 18, 42f);
            expanded.Action("Collapse fish menu", 362f, Collapse);
            buttonLabel.text = "Fish <";
        }

        private void Collapse()
        {
            expanded?.Dispose();
            expanded = null;
            if (buttonLabel) buttonLabel.text = "Fish >";
        }

        /// <summary>
        /// The identity check stops an older bridge's teardown from clearing a newer menu's Active.
        /// </summary>
        private void OnDisable() { Collapse(); if (Active == this) Active = null; }
    }

    /// <summary>Guarantee fish stats receive Latin text even if another mod changed font discovery.</summary>
    [HarmonyPatch(typeof(PondMenu), MethodType.Constructor, new[] { typeof(float) })]
    internal static class FishMenuFontPatch
    {
        private static void Postfix(PondMenu __instance) => KoiMenuBridge.EnsureFont(__instance);
    }

    /// <summary>Main calls the reserved postfix only for a new water-garden menu.</summary>
    [HarmonyPatch(typeof(PondMenu), MethodType.Constructor, new[] { typeof(GardenPiece), typeof(GardenSettings), typeof(System.Action), typeof(System.Action) })]
    internal static class FishMenuPatch
    {
        // Harmony fills target from the constructor parameter of that name, so Attach receives the
        // piece the menu edits.
        private static void Postfix(PondMenu __instance, GardenPiece target) => KoiMenuBridge.Attach(__instance, target);
    }

    /// <summary>Buffer fish changes now, but keep Main's water-section transaction intact.</summary>
    [HarmonyPatch(typeof(GardenPiece), "Save")]
    internal static class FishSavePatch
    {
        private static void Postfix(GardenPiece __instance, bool __result)
        {
            KoiMenuBridge menu = KoiMenuBridge.Active;
            // Queues the draft only when Save returned true and the active bridge belongs to this
            // very pond; saving any other piece leaves the draft unqueued.
            if (__result && menu && menu.School && menu.School.Pond == __instance) menu.School.QueueOptions(menu.Draft);
        }
    }
}
