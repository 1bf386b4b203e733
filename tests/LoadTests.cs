/*
 * Checks what loading the plug-in leaves behind: one registered Koi Food item with its stats and
 * recipe, a Hammer pile piece whose pickable gives ten of that food, and mesh and texture art for
 * varieties 2 to 4. It also checks that the Harmony patches go away with the plug-in, and that
 * registration logs its failure and adds no item when the raspberry prefab is missing.
 */
using System.Linq;
using HarmonyLib;
using Jotunn.Managers;
using RunicLilyPads;
using UnityEngine;
using Xunit;

namespace WaterGardensKoi.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadRegistersKoiFoodItsPileAndTheArt()
        {
            World.Start();
            Assert.Contains("Pond fish controls and native-toss Koi Food ready.", World.Log.ToString());
            var food = ItemManager.Instance.Items.Single();
            var data = food.ItemDrop.m_itemData.m_shared;
            Assert.Equal((Plugin.FoodName, "Koi Food", ItemDrop.ItemData.ItemType.Material, .05f, 50), (food.ItemPrefab.name, data.m_name, data.m_itemType, data.m_weight, data.m_maxStackSize));
            Assert.NotNull(food.ItemPrefab.GetComponent<PondFood>());
            // One craft from a raspberry and a mushroom makes ten.
            Assert.Equal(10, food.ItemConfig.Amount);
            Assert.Equal(new[] { ("Raspberry", 1), ("Mushroom", 1) }, food.ItemConfig.Requirements.Select(r => (r.Item, r.Amount)));
            // The food depends on the raspberry prefab (the last test removes it and registration
            // fails), so this confirms the raspberry's own name came through unchanged.
            Assert.Equal("Raspberries", PrefabManager.Instance.GetPrefab("Raspberry").GetComponent<ItemDrop>().m_itemData.m_shared.m_name);
            var pile = PieceManager.Instance.PieceTables["Hammer"].Single();
            Assert.Equal("Water Garden", pile.PieceConfig.Category);
            var pickable = pile.PiecePrefab.GetComponent<Pickable>();
            Assert.Equal((food.ItemPrefab, 10), (pickable.m_itemPrefab, pickable.m_amount));
            foreach (int variety in new[] { 2, 3, 4 })
            {
                var art = KoiAssets.Load(variety);
                // Every variety's mesh runs from -0.45 to 0.35 along z, 0.8 in all; the bounds
                // centre minus half the size gives the back end.
                Assert.Equal(-.45, art.Mesh.bounds.center.z - art.Mesh.bounds.size.z / 2, 4);
                Assert.Equal(.35, art.Mesh.bounds.center.z + art.Mesh.bounds.size.z / 2, 4);
                Assert.True(art.Material.mainTexture.width > 2);
            }
        }

        [Fact]
        public void PatchesHoldUntilThePlugInIsDestroyed()
        {
            World.Start();
            var start = AccessTools.Method(typeof(GardenPiece), "Start");
            Assert.Contains(Plugin.Guid, Harmony.GetPatchInfo(start).Owners);
            Object.Destroy(Resources.FindObjectsOfTypeAll<Plugin>().Single());
            // GetPatchInfo can return null once nothing patches the method, hence the empty
            // fallback.
            Assert.DoesNotContain(Plugin.Guid, Harmony.GetPatchInfo(start)?.Owners.ToArray() ?? new string[0]);
        }

        [Fact]
        public void AGameWithoutRaspberriesLogsTheFailure()
        {
            // The callback removes the game's raspberry, so registration finds no base for the
            // food.
            World.Start(() => Object.Destroy(ZNetScene.instance.GetPrefab("Raspberry")));
            Assert.Contains("Koi registration failed", World.Log.ToString());
            Assert.Empty(ItemManager.Instance.Items);
        }
    }
}
