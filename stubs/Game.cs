// Stand-in for the survival game that hosts the plug-in: its clock and network objects (a single
// player owns every object), characters, inventory, items and pieces, and the prefabs of its own
// that the plug-in reads, made by Game.Start. It has no world, terrain or server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>The host's part: starts a new world.</summary>
public static class Game
{
    /// <summary>Ends the last world, then makes the game's prefabs, its fonts, the clock and the local player at the origin.</summary>
    public static Player Start()
    {
        foreach (var root in Object.Live.OfType<GameObject>().Where(g => !g.transform.parent).ToArray()) Object.Destroy(root);
        new GameObject("_ZNet", typeof(ZNet));
        var scene = new GameObject("_ZNetScene", typeof(ZNetScene)).GetComponent<ZNetScene>();
        var holder = new GameObject("prefabs"); holder.SetActive(false); holder.transform.SetParent(scene.transform, false);
        GameObject Prefab(string name, params Type[] types)
        {
            var prefab = new GameObject(name); prefab.transform.SetParent(holder.transform, false);
            foreach (var type in types.Prepend(typeof(ZNetView))) prefab.AddComponent(type);
            var visual = GameObject.CreatePrimitive(PrimitiveType.Sphere); visual.name = "visual"; visual.transform.SetParent(prefab.transform, false);
            visual.GetComponent<Renderer>().sharedMaterial.name = name;
            scene.m_prefabs.Add(prefab);
            return prefab;
        }
        GameObject Item(string name, string title)
        {
            var prefab = Prefab(name, typeof(ItemDrop), typeof(Rigidbody));
            var shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = title; shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable; shared.m_maxStackSize = 50; shared.m_weight = .1f; shared.m_food = 10;
            return prefab;
        }
        Item("Raspberry", "Raspberries");
        var mushroom = Item("Mushroom", "Mushroom");
        var pickable = Prefab("Pickable_Mushroom", typeof(Pickable)).GetComponent<Pickable>();
        pickable.m_itemPrefab = mushroom;
        new GameObject("glow", typeof(ParticleSystem)).transform.SetParent(pickable.transform, false);
        var splash = new GameObject("fx_fish_jump", typeof(ParticleSystem), typeof(AudioSource)); splash.transform.SetParent(holder.transform, false);
        Prefab("Fish1", typeof(Fish)).GetComponent<Fish>().m_jumpEffects.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = splash } };
        TMP_FontAsset.CreateFontAsset(new Font { name = "Norse" });
        return Player.m_localPlayer = new GameObject("Player", typeof(Player)).GetComponent<Player>();
    }
}

public sealed class ZNet : MonoBehaviour
{
    private static readonly DateTime Epoch = new DateTime(2026, 1, 1);
    public static ZNet instance;
    private void Awake() => instance = this;
    /// <summary>The game clock: it runs with the engine's frames.</summary>
    public DateTime GetTime() => Epoch.AddTicks((long)(Time.timeAsDouble * 1e7));
}

public sealed class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public readonly List<GameObject> m_prefabs = new List<GameObject>();
    private void Awake() => instance = this;
    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(prefab => prefab && prefab.name == name);
}

/// <summary>A network object's shared values.</summary>
public sealed class ZDO
{
    private readonly Dictionary<string, object> values = new Dictionary<string, object>();
    private T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
    public string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
    public long GetLong(string key, long defaultValue = 0) => Get(key, defaultValue);
    public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
    public float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
    public void Set(string key, string value) => values[key] = value;
    public void Set(string key, long value) => values[key] = value;
    public void Set(string key, int value) => values[key] = value;
    public void Set(string key, float value) => values[key] = value;
}

/// <summary>An object in the world has its ZDO; a prefab, which never wakes, has none.</summary>
public sealed class ZNetView : MonoBehaviour
{
    private ZDO zdo;
    private void Awake() { if (ZNet.instance) zdo = new ZDO(); }
    private void OnDestroy() => zdo = null;
    public bool IsValid() => zdo != null;
    // The single local player owns every object.
    public bool IsOwner() => IsValid();
    public ZDO GetZDO() => zdo;
}

public class Character : MonoBehaviour
{
    public float m_health = 25;
    public bool IsDead() => m_health <= 0;
}

public class Humanoid : Character
{
    private readonly Inventory inventory = new Inventory();
    public Inventory GetInventory() => inventory;
    /// <summary>An ordinary item's use: a consumable is eaten, one off its stack.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        inventory ??= GetInventory();
        if (item != null && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable && inventory.ContainsItem(item)) inventory.RemoveItem(item, 1);
    }
    /// <summary>Takes amount off the stack and tosses them, as one stack, out in front.</summary>
    public bool DropItem(Inventory inventory, ItemDrop.ItemData item, int amount)
    {
        if (amount <= 0 || item.m_stack < amount || !inventory.ContainsItem(item)) return false;
        inventory.RemoveItem(item, amount);
        var drop = Object.Instantiate(item.m_dropPrefab).GetComponent<ItemDrop>();
        drop.transform.position = transform.position + transform.forward * 1.2f + Vector3.up;
        drop.m_itemData = item.Clone(); drop.m_itemData.m_stack = amount;
        return true;
    }
}

public sealed class Player : Humanoid
{
    private static readonly List<Player> Players = new List<Player>();
    public static Player m_localPlayer;
    private void Awake() => Players.Add(this);
    private void OnDestroy() => Players.Remove(this);
    public static List<Player> GetAllPlayers() => Players;
}

public sealed class Inventory
{
    private readonly List<ItemDrop.ItemData> items = new List<ItemDrop.ItemData>();
    public bool ContainsItem(ItemDrop.ItemData item) => items.Contains(item);
    /// <summary>Adds a stack of an item prefab.</summary>
    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        // Every call adds a separate stack: it never merges into an existing one, never caps at
        // m_maxStackSize, and there is no grid that can fill up, unlike the game's inventory.
        var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_stack = amount; item.m_dropPrefab = prefab;
        items.Add(item);
        return item;
    }
    public void RemoveItem(ItemDrop.ItemData item, int amount) { item.m_stack -= amount; if (item.m_stack <= 0) items.Remove(item); }
}

public sealed class ItemDrop : MonoBehaviour
{
    [Serializable]
    public class ItemData
    {
        public enum ItemType { None, Material, Consumable }
        [Serializable]
        public class SharedData
        {
            public string m_name = "", m_description = "";
            public ItemType m_itemType;
            public float m_weight = 1, m_food, m_foodStamina, m_foodEitr;
            public int m_maxStackSize = 1;
            public DamageTypes m_damages;
            public bool m_useDurability;
            public Attack m_attack = new Attack(), m_secondaryAttack = new Attack();
            public Sprite[] m_icons = Array.Empty<Sprite>();
        }
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public GameObject m_dropPrefab;
        /// <summary>Another stack of the same item: the shared data stays shared.</summary>
        public ItemData Clone() => (ItemData)MemberwiseClone();
    }
    private ZNetView view;
    public ItemData m_itemData = new ItemData();
    public bool m_autoPickup = true;
    private void Awake() => view = GetComponent<ZNetView>();
    public bool CanEat() => view && view.IsValid() && m_itemData.m_stack > 0;
    /// <summary>One off the stack; the last one takes the object with it.</summary>
    public bool RemoveOne()
    {
        if (!CanEat()) return false;
        if (--m_itemData.m_stack == 0) Destroy(gameObject);
        return true;
    }
}

[Serializable] public struct DamageTypes { }
[Serializable] public class Attack { }
[Serializable] public class DropTable { }

public sealed class Pickable : MonoBehaviour
{
    /// <summary>
    /// The class only holds these fields: nothing here picks it, hands out its item or respawns it,
    /// as the game's pickable does.
    /// </summary>
    public GameObject m_itemPrefab, m_hideWhenPicked;
    public int m_amount = 1;
    public bool m_dontScale, m_useInteractAnimation, m_harvestable;
    public float m_respawnTimeMinutes = 240, m_spawnOffset = .5f, m_aggravateRange;
    public string m_overrideName = "";
    public DropTable m_extraDrops = new DropTable();
}

public sealed class Piece : MonoBehaviour
{
    public int m_usage;
    public bool m_groundOnly, m_groundPiece, m_noInWater, m_canBeRemoved = true;
    public Sprite m_icon;
}

public sealed class WearNTear : MonoBehaviour
{
    public bool m_supports = true, m_burnable = true, m_autoCreateFragments = true, m_noSupportWear = true, m_noRoofWear = true;
    public float m_health = 100;
    public GameObject m_new, m_worn, m_broken;
    public GameObject[] m_fragmentRoots = Array.Empty<GameObject>();
}

[Serializable]
public class EffectList
{
    [Serializable] public class EffectData { public GameObject m_prefab; }
    public EffectData[] m_effectPrefabs = Array.Empty<EffectData>();
}

public sealed class Fish : MonoBehaviour { public EffectList m_jumpEffects = new EffectList(); }
