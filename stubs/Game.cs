/*
 * Stand-in for the game's own classes, which no package registry serves: only the members called.
 * ZNetScene's Awake builds the vanilla prefabs the plugin and its tables name, then tells Jotunn.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Jotunn.Managers;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    internal override UnityEngine.Object Clone()
    {
        var c = (ItemDrop)base.Clone();
        c.m_itemData = new ItemData { m_shared = (ItemData.SharedData)m_itemData.m_shared.Copy() };
        return c;
    }

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        [Serializable]
        public class SharedData
        {
            public string m_name, m_description;
            public float m_food, m_foodStamina, m_foodBurnTime, m_foodRegen;
            internal object Copy() => MemberwiseClone();
        }
    }
}

public class Piece : MonoBehaviour { public string m_name; }
public class Plant : MonoBehaviour { public string m_name; public GameObject[] m_grownPrefabs; }
public class Pickable : MonoBehaviour { public GameObject m_itemPrefab; public int m_amount = 1; public string m_overrideName; }
public class CraftingStation : MonoBehaviour { }
public class CookingStation : MonoBehaviour { }
public class Fermenter : MonoBehaviour { }

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new List<Drop>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        var list = new List<KeyValuePair<GameObject, int>>();
        foreach (Drop d in m_drops)
            if (UnityEngine.Random.value < d.m_chance)
                list.Add(new KeyValuePair<GameObject, int>(d.m_prefab, UnityEngine.Random.Range(d.m_amountMin, d.m_amountMax + 1)));
        return list;
    }

    [Serializable]
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1, m_amountMax = 1;
        public float m_chance = 1f;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    /// <summary>
    /// Builds a few vanilla-named prefabs itself, while the game fills m_prefabs from its own scene
    /// assets.
    /// </summary>
    private void Awake()
    {
        instance = this;
        var solid = new Material(new Shader("Custom/Creature", "_MainTex _Color _BumpMap _BumpScale _Metallic _Glossiness _EmissionColor _EmissionMap _OcclusionMap")) { name = "meat" };
        var veg = new Material(new Shader("Custom/Vegetation", "_MainTex _Color _Cutoff _Cull _TwoSidedNormals _SwayDistance _SwaySpeed _Glossiness")) { name = "carrot" };
        veg.SetFloat("_Cutoff", 0.5f);
        Add("CookedMeat", solid).AddComponent<ItemDrop>();
        GameObject meat = Add("RawMeat", solid);
        meat.AddComponent<ItemDrop>();
        Add("Pickable_Carrot", veg).AddComponent<Pickable>();
        GameObject sapling = Add("sapling_carrot", veg);
        sapling.AddComponent<Piece>();
        sapling.AddComponent<Plant>();
        Add("piece_cauldron", solid).AddComponent<CraftingStation>();
        Add("piece_cookingstation", solid).AddComponent<CookingStation>();
        Add("fermenter", solid).AddComponent<Fermenter>();
        // Both creatures get the same single drop, one or two RawMeat at chance 1, rather than the
        // game's own drop tables.
        foreach (string creature in new[] { "Boar", "Neck" })
            Add(creature, solid).AddComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = meat, m_amountMax = 2 });
        // Calls Jotunn directly, which the game itself never does.
        PrefabManager.VanillaPrefabsAvailable();
    }

    private GameObject Add(string name, Material material)
    {
        var go = new GameObject(name);
        var model = new GameObject("model");
        model.transform.SetParent(go.transform, false);
        model.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };
        m_prefabs.Add(go);
        return go;
    }
}
