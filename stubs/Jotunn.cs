// Stand-in for Jotunn, the modding library: its plug-in, which raises OnVanillaPrefabsAvailable
// once the game's prefabs exist, the prefab, item and piece managers, and their configs.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn
{
    [BepInPlugin(ModGuid, "Jotunn", "2.0.0")]
    public sealed class Main : BaseUnityPlugin
    {
        public const string ModGuid = "com.jotunn.jotunn";
        private void Awake() { PrefabManager.Instance = new PrefabManager(); ItemManager.Instance = new ItemManager(); PieceManager.Instance = new PieceManager(); }
        // Runs in the first frame, after every plug-in has woken.
        private void Start() { if (ZNetScene.instance) PrefabManager.VanillaPrefabsAvailable(); }
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, VersionCheckOnly, EveryoneMustHaveMod }
    public enum VersionStrictness { None, Major, Minor, Patch }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NetworkCompatibility : Attribute
    {
        /// <summary>Checked when players join a server, which the stand-in has none of.</summary>
        public NetworkCompatibility(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion) { }
    }
}

namespace Jotunn.Managers
{
    public sealed class PrefabManager
    {
        /// <summary>
        /// Null until Main.Awake runs in this stub; in Jotunn, Instance creates the manager on
        /// first use.
        /// </summary>
        public static PrefabManager Instance { get; internal set; }
        public static event Action OnVanillaPrefabsAvailable;
        internal static void VanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();
        private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        private GameObject holder;
        /// <summary>A registered prefab of the mods, else the game's.</summary>
        public GameObject GetPrefab(string name) => prefabs.TryGetValue(name, out var prefab) && prefab ? prefab : ZNetScene.instance ? ZNetScene.instance.GetPrefab(name) : null;
        /// <summary>A registered copy, held inactive so that it never wakes; null for a taken name or a missing original.</summary>
        public GameObject CreateClonedPrefab(string name, GameObject baseObject)
        {
            if (!baseObject || GetPrefab(name)) return null;
            if (!holder) { holder = new GameObject("_JotunnPrefabs"); holder.SetActive(false); }
            var clone = Object.Instantiate(baseObject, holder.transform);
            clone.name = name;
            return prefabs[name] = clone;
        }
        public GameObject CreateClonedPrefab(string name, string baseName) => CreateClonedPrefab(name, GetPrefab(baseName));
    }

    public sealed class ItemManager
    {
        public static ItemManager Instance { get; internal set; }
        public readonly List<CustomItem> Items = new List<CustomItem>();
        /// <summary>Registers the item and its recipe; false for a missing prefab or a taken name.</summary>
        public bool AddItem(CustomItem item)
        {
            if (!item.ItemPrefab || !item.ItemDrop || Items.Any(other => other.ItemPrefab.name == item.ItemPrefab.name)) return false;
            // Here the item only joins this list: no recipe is built and the prefab is not added
            // to ObjectDB or ZNetScene, both of which Jotunn does for a registered item.
            Items.Add(item);
            return true;
        }
    }

    public sealed class PieceManager
    {
        public static PieceManager Instance { get; internal set; }
        /// <summary>Each piece table's pieces.</summary>
        public readonly Dictionary<string, List<CustomPiece>> PieceTables = new Dictionary<string, List<CustomPiece>>();
        public bool AddPiece(CustomPiece piece)
        {
            string table = piece.PieceConfig.PieceTable;
            if (!piece.PiecePrefab || !piece.Piece || string.IsNullOrEmpty(table) || PieceTables.Values.Any(pieces => pieces.Any(other => other.PiecePrefab.name == piece.PiecePrefab.name))) return false;
            if (!PieceTables.TryGetValue(table, out var list)) PieceTables[table] = list = new List<CustomPiece>();
            list.Add(piece);
            return true;
        }
    }
}

namespace Jotunn.Configs
{
    public sealed class RequirementConfig
    {
        public string Item;
        public int Amount, AmountPerLevel;
        public bool Recover;
    }

    public sealed class ItemConfig
    {
        public string Name, Description, CraftingStation;
        /// <summary>How many one craft makes.</summary>
        public int Amount = 1;
        public readonly List<RequirementConfig> Requirements = new List<RequirementConfig>();
        public void AddRequirement(string item, int amount, int amountPerLevel) => Requirements.Add(new RequirementConfig { Item = item, Amount = amount, AmountPerLevel = amountPerLevel });
    }

    public sealed class PieceConfig
    {
        public string Name, Description, PieceTable, Category;
        public bool Enabled = true;
        public readonly List<RequirementConfig> Requirements = new List<RequirementConfig>();
        public void AddRequirement(string item, int amount, bool recover) => Requirements.Add(new RequirementConfig { Item = item, Amount = amount, Recover = recover });
    }
}

namespace Jotunn.Entities
{
    public sealed class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public ItemConfig ItemConfig { get; }
        /// <summary>
        /// fixReference is ignored here; in Jotunn it asks the library to replace mock references
        /// in the prefab with the game's own assets.
        /// </summary>
        public CustomItem(GameObject itemPrefab, bool fixReference, ItemConfig itemConfig) { ItemPrefab = itemPrefab; ItemDrop = itemPrefab ? itemPrefab.GetComponent<ItemDrop>() : null; ItemConfig = itemConfig; }
    }

    public sealed class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public PieceConfig PieceConfig { get; }
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig) { PiecePrefab = piecePrefab; Piece = piecePrefab ? piecePrefab.GetComponent<Piece>() : null; PieceConfig = pieceConfig; }
    }
}
