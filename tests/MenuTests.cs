/*
 * Tests the pond menu's fish section and the settings string behind it. Opening a pond's menu and
 * pressing "Fish >" shows sliders for three koi counts and a size; pressing Save writes them to
 * the pond's ZDO under koi_settings_v1, after which the pond rebuilds its koi to match.
 * KoiSettings encodes four fields separated by | and decodes only well-formed, in-range strings,
 * so a bad ZDO value leaves the koi as they were.
 */
using System.Linq;
using RunicLilyPads;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace WaterGardensKoi.Tests
{
    public class MenuTests
    {
        [Fact]
        public void TheFishButtonOpensAndClosesTheFishMenu()
        {
            World.Start();
            var pond = GardenPiece.Place(new Vector3(5, 0, 0), 0, 6, 1.2f);
            Engine.Run(1);
            var menu = pond.OpenMenu();
            var toggle = World.Button("Fish >");
            toggle.onClick.Invoke();
            Assert.Equal("Fish <", toggle.GetComponentInChildren<TMP_Text>().text);
            Assert.Contains(Resources.FindObjectsOfTypeAll<TMP_Text>(), text => text.text == "FISH");
            var sliders = new[] { "Orange Koi", "Golden Koi", "Kohaku (white and orange)", "Fish size" }.Select(World.Slider).ToArray();
            // The three counts are whole numbers from 0 to 10; size is continuous from 1 to 3.
            Assert.Equal(new[] { (0f, 10f, true), (0f, 10f, true), (0f, 10f, true), (1f, 3f, false) }, sliders.Select(s => (s.minValue, s.maxValue, s.wholeNumbers)));
            // The menu counts as open while the slider for orange koi exists.
            bool Open() => Resources.FindObjectsOfTypeAll<Slider>().Any(slider => slider.name == "Orange Koi slider");
            World.Button("Collapse fish menu").onClick.Invoke();
            Assert.False(Open());
            Assert.Equal("Fish >", toggle.GetComponentInChildren<TMP_Text>().text);
            // Two clicks reopen and then close it; the next click reopens it so that Dispose can
            // be seen closing it too.
            toggle.onClick.Invoke();
            toggle.onClick.Invoke();
            Assert.False(Open());
            toggle.onClick.Invoke();
            menu.Dispose();
            Assert.False(Open());
        }

        [Fact]
        public void AMenuWithoutAFontGetsTheFallback()
        {
            World.Start();
            // With every TMP font destroyed, the labels must fall back to the mod's own font.
            foreach (var font in Resources.FindObjectsOfTypeAll<TMP_FontAsset>()) Object.Destroy(font);
            var pond = GardenPiece.Place(new Vector3(5, 0, 0), 0, 6, 1.2f);
            Engine.Run(1);
            pond.OpenMenu();
            World.Button("Fish >").onClick.Invoke();
            var label = Resources.FindObjectsOfTypeAll<TMP_Text>().Single(text => text.text == "Orange Koi");
            Assert.Equal("WaterGardens Koi menu fallback", label.font.name);
        }

        [Fact]
        public void SavingThePondAppliesTheFishSettings()
        {
            World.Start();
            var pond = GardenPiece.Place(new Vector3(5, 0, 0), 0, 6, 1.2f);
            var other = GardenPiece.Place(new Vector3(-5, 0, 0), 0, 6, 1.2f);
            Engine.Run(1);
            var before = World.Koi(pond).Select(k => k.localScale.x).ToArray();
            // Both menus are opened, but the sliders belong to the last one; saving the other pond
            // leaves both schools at their three koi.
            other.OpenMenu();
            pond.OpenMenu();
            World.Button("Fish >").onClick.Invoke();
            World.Slider("Orange Koi").value = 4;
            World.Slider("Golden Koi").value = 0;
            World.Slider("Kohaku (white and orange)").value = 2;
            World.Slider("Fish size").value = 1.87f;
            Assert.True(other.Save());
            Engine.Run(1);
            Assert.Equal(3, World.Koi(pond).Length);
            Assert.Equal(3, World.Koi(other).Length);
            World.Button("Save").onClick.Invoke();
            Engine.Run(1);
            // 1.87 is stored rounded to one decimal, as 1.9.
            Assert.Equal("4|0|2|1.9", pond.GetComponent<ZNetView>().GetZDO().GetString("koi_settings_v1"));
            var koi = World.Koi(pond);
            // Four orange, no golden and two kohaku give six fish; Substring(9) drops the
            // "pond_koi_" prefix.
            Assert.Equal(new[] { "orange", "orange", "orange", "orange", "kohaku", "kohaku" }, koi.Select(k => k.name.Substring(9)));
            // Each fish's expected size is the base scale of the original fish at index i mod 3
            // times 1.9, so fish 3 is compared with fish 0.
            for (int i = 0; i < koi.Length; i++) Assert.Equal(before[i % 3] * 1.9f, koi[i].localScale.x, 4);
        }

        [Fact]
        public void MalformedOrOutOfRangeSettingsChangeNothing()
        {
            World.Start();
            var pond = GardenPiece.Place(new Vector3(5, 0, 0), 0, 6, 1.2f);
            Engine.Run(1);
            var koi = World.Koi(pond);
            // A field that is not a number and a count of 11, above the slider's 10, are both
            // ignored: the same koi transforms remain.
            foreach (var raw in new[] { "4|x|2|1", "11|0|0|1" })
            {
                pond.GetComponent<ZNetView>().GetZDO().Set("koi_settings_v1", raw);
                Engine.Run(1);
                Assert.Equal(koi, World.Koi(pond));
            }
        }

        [Fact]
        public void SettingsRoundTripDecodeEmptyAsDefaultsAndRejectTheRest()
        {
            // Rejected: three or five fields, a negative count, size 3.5 above the maximum of 3,
            // NaN, and a 76-digit field even though its value is only 1.
            foreach (var raw in new[] { "4|0|2", "4|0|2|1|1", "-1|0|0|1", "1|1|1|3.5", "1|1|1|NaN", "1|1|1|" + new string('0', 75) + "1" })
                Assert.False(KoiSettings.TryDecode(raw, out _), raw);
            var settings = new KoiSettings { Orange = 10, Golden = 0, Kohaku = 3, Scale = 2.3f };
            Assert.True(KoiSettings.TryDecode(settings.Encode(), out var decoded));
            Assert.Equal((10, 0, 3, 2.3f), (decoded.Orange, decoded.Golden, decoded.Kohaku, decoded.Scale));
            // An empty string decodes to one koi of each colour at size 1.
            Assert.True(KoiSettings.TryDecode("", out var defaults));
            Assert.Equal((1, 1, 1, 1f), (defaults.Orange, defaults.Golden, defaults.Kohaku, defaults.Scale));
            // Variety runs through the counts in order: with 2 orange, 1 golden and 1 kohaku,
            // indexes 0 and 1 are orange (variety 3), 2 is golden (4) and 3 is kohaku (2).
            Assert.Equal(new[] { 3, 3, 4, 2 }, new[] { 0, 1, 2, 3 }.Select(new KoiSettings { Orange = 2, Golden = 1, Kohaku = 1 }.Variety));
        }
    }
}
