// Stand-in for the water-garden mod that the koi live in ("Main"), written only from what the
// plug-in calls: pond pieces with their settings and water surface, and the pond settings menu.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RunicLilyPads
{
    public sealed class GardenSettings
    {
        public float Width = 6, Depth = 1.2f;
        public GardenSettings Copy() => (GardenSettings)MemberwiseClone();
    }

    /// <summary>A pond piece. Its water surface lies at its own height.</summary>
    public sealed class GardenPiece : MonoBehaviour
    {
        public int Shape;
        internal GardenSettings Settings = new GardenSettings();
        private GardenSettings editing;
        /// <summary>Places a pond as the player builds one.</summary>
        public static GardenPiece Place(Vector3 position, int shape, float width, float depth)
        {
            var piece = new GameObject("piece_watergarden_pond", typeof(ZNetView)).AddComponent<GardenPiece>();
            piece.transform.position = position;
            piece.Shape = shape; piece.Settings = new GardenSettings { Width = width, Depth = depth };
            return piece;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Start() => PondNetwork.Ponds.Add(this);
        private void OnDestroy() => PondNetwork.Ponds.Remove(this);
        /// <summary>Opens the pond's menu, as the player's use of the pond does.</summary>
        public PondMenu OpenMenu() => new PondMenu(this, editing = Settings.Copy(), null, () => editing = null);
        /// <summary>Stores the open menu's settings on the piece; false when no menu is open.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Save()
        {
            if (editing == null) return false;
            Settings = editing.Copy();
            return true;
        }
    }

    internal static class PondNetwork
    {
        internal static readonly List<GardenPiece> Ponds = new List<GardenPiece>();
        /// <summary>The highest water surface of the ponds whose water lies under or around the point; negative infinity where there is none.</summary>
        private static float WaterLevel(Vector3 point)
        {
            float level = float.NegativeInfinity;
            foreach (var pond in Ponds)
            {
                Vector3 center = pond.transform.position; float dx = point.x - center.x, dz = point.z - center.z, radius = pond.Settings.Width / 2;
                if (dx * dx + dz * dz <= radius * radius && point.y >= center.y - pond.Settings.Depth) level = Math.Max(level, center.y);
            }
            return level;
        }
    }

    /// <summary>The water-garden settings menu: a canvas with a panel of controls, and fixed Reset and Close buttons.</summary>
    public sealed class PondMenu : IDisposable
    {
        private readonly GameObject canvas;
        private readonly RectTransform panel;
        private TMP_FontAsset font;
        private readonly List<(Slider slider, float value)> initial = new List<(Slider, float)>();
        private Action closed;
        public PondMenu(float width)
        {
            canvas = new GameObject("WaterGardenMenu", typeof(RectTransform));
            panel = Element<Image>("Panel", canvas.transform, new Vector2(16, -16), new Vector2(width, 440)).rectTransform;
            font = Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault(asset => asset.name.Contains("Norse"));
            Button(canvas.transform, "Reset", new Vector2(40, -470), () => { foreach (var (slider, value) in initial) slider.value = value; });
            Button(canvas.transform, "Close", new Vector2(200, -470), Dispose);
        }
        /// <summary>A pond's own menu: its water controls and a Save button.</summary>
        public PondMenu(GardenPiece target, GardenSettings settings, Action saved, Action closed) : this(560f)
        {
            this.closed = closed;
            Heading("WATER GARDEN", 18f, 30, 40f);
            float y = 78f;
            Range("Width", 2f, 12f, settings.Width, v => settings.Width = v, () => settings.Width.ToString("0.0"), ref y);
            Range("Depth", .4f, 3f, settings.Depth, v => settings.Depth = v, () => settings.Depth.ToString("0.0"), ref y);
            Action("Save", y + 20, () => { if (target.Save()) saved?.Invoke(); });
        }
        private T Element<T>(string name, Transform parent, Vector2 position, Vector2 size) where T : Component
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform), typeof(T)).transform;
            rect.SetParent(parent, false);
            rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(0, 1);
            rect.anchoredPosition = position; rect.sizeDelta = size;
            return rect.GetComponent<T>();
        }
        private TMP_Text Text(Transform parent, string text, Vector2 position, Vector2 size, float fontSize)
        {
            var label = Element<TextMeshProUGUI>("Text", parent, position, size);
            label.font = font; label.text = text; label.fontSize = fontSize;
            return label;
        }
        private Button Button(Transform parent, string label, Vector2 position, Action callback)
        {
            var button = Element<Button>(label, parent, position, new Vector2(150, 38));
            button.targetGraphic = button.gameObject.AddComponent<Image>();
            Text(button.transform, label, Vector2.zero, new Vector2(150, 38), 20);
            button.onClick.AddListener(() => callback());
            return button;
        }
        public TMP_Text Heading(string text, float y, int size, float height) => Text(panel, text, new Vector2(20, -y), new Vector2(panel.sizeDelta.x - 40, height), size);
        /// <summary>A label, a slider and the value text that show gives.</summary>
        public void Range(string label, float min, float max, float value, Action<float> set, Func<string> show, ref float y)
        {
            Text(panel, label, new Vector2(20, -y), new Vector2(panel.sizeDelta.x - 40, 28), 20);
            var slider = Element<Slider>(label + " slider", panel, new Vector2(20, -y - 30), new Vector2(panel.sizeDelta.x - 140, 24));
            slider.minValue = min; slider.maxValue = max; slider.value = value;
            var shown = Text(panel, show(), new Vector2(panel.sizeDelta.x - 110, -y - 30), new Vector2(90, 24), 20);
            slider.onValueChanged.AddListener(v => { set(v); shown.text = show(); });
            initial.Add((slider, value));
            y += 62;
        }
        public Button Action(string label, float y, Action callback) => Button(panel, label, new Vector2(20, -y), callback);
        public void Dispose()
        {
            Object.Destroy(canvas);
            closed?.Invoke(); closed = null;
        }
    }
}
