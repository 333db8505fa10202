/*
 * Stand-in for Jotunn, the modding library, which no package registry serves: only the members
 * called. Its managers keep what is added and find it again.
 */
namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }
    public enum VersionStrictness { Minor }

    public class NetworkCompatibility : System.Attribute
    {
        /// <summary>
        /// Both arguments are ignored, so no version check happens; Jotunn compares the mod's
        /// versions between client and server on connecting.
        /// </summary>
        public NetworkCompatibility(CompatibilityLevel level, VersionStrictness strictness) { }
    }
}

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public string Item;
        public int Amount;
        public RequirementConfig(string item, int amount) { Item = item; Amount = amount; }
    }

    public class PieceConfig
    {
        public string PieceTable;
        public RequirementConfig[] Requirements;
    }

    public class RecipeConfig
    {
        public string Item, CraftingStation;
        public int Amount, MinStationLevel;
        public RequirementConfig[] Requirements;
    }

    public abstract class ConversionConfig
    {
        public string Station, FromItem, ToItem;
    }

    public class CookingConversionConfig : ConversionConfig { }
    public class FermenterConversionConfig : ConversionConfig { }
}

namespace Jotunn.Entities
{
    using System.Collections.Generic;
    using Jotunn.Configs;
    using UnityEngine;

    public class CustomItem
    {
        public readonly GameObject ItemPrefab;
        /// <summary>
        /// fixReference is ignored here and in CustomPiece; with true, Jotunn replaces mock
        /// references in the prefab with the vanilla assets on registration.
        /// </summary>
        public CustomItem(GameObject prefab, bool fixReference) { ItemPrefab = prefab; }
    }

    public class CustomPiece
    {
        public readonly GameObject PiecePrefab;
        public readonly string PieceTable;
        public CustomPiece(GameObject prefab, bool fixReference, PieceConfig config) { PiecePrefab = prefab; PieceTable = config.PieceTable; }
    }

    public class CustomRecipe
    {
        public readonly RecipeConfig Recipe;
        public CustomRecipe(RecipeConfig config) { Recipe = config; }
    }

    public class CustomItemConversion
    {
        public readonly ConversionConfig Config;
        public CustomItemConversion(ConversionConfig config) { Config = config; }
    }

    public class CustomLocalization
    {
        private readonly Dictionary<string, Dictionary<string, string>> languages = new Dictionary<string, Dictionary<string, string>>();

        public Dictionary<string, string> GetTranslations(string language)
        {
            if (!languages.ContainsKey(language)) languages[language] = new Dictionary<string, string>();
            return languages[language];
        }

        public void AddTranslation(string language, Dictionary<string, string> translations)
        {
            foreach (var t in translations) GetTranslations(language)[t.Key] = t.Value;
        }
    }
}

namespace Jotunn.Managers
{
    using System;
    using System.Collections.Generic;
    using Jotunn.Entities;
    using UnityEngine;

    public class PrefabManager
    {
        public static PrefabManager Instance = new PrefabManager();
        private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static event Action OnVanillaPrefabsAvailable;
        internal static void VanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();
        /// <summary>
        /// A second prefab of the same name replaces the first here, whereas Jotunn keeps the first
        /// and logs a warning.
        /// </summary>
        public void AddPrefab(GameObject prefab) => prefabs[prefab.name] = prefab;

        public GameObject GetPrefab(string name) =>
            prefabs.TryGetValue(name, out GameObject p) ? p : ZNetScene.instance.m_prefabs.Find(v => v.name == name);

        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            GameObject b = GetPrefab(baseName);
            if (!b) return null;
            GameObject c = UnityEngine.Object.Instantiate(b);
            c.name = name;
            return c;
        }

        /// <summary>
        /// addMesh is ignored and the object gets no mesh, whereas Jotunn adds a cube mesh when it
        /// is true.
        /// </summary>
        public GameObject CreateEmptyPrefab(string name, bool addMesh) => new GameObject(name);
    }

    public class ItemManager
    {
        public static ItemManager Instance = new ItemManager();
        public readonly List<CustomItem> Items = new List<CustomItem>();
        public readonly List<CustomRecipe> Recipes = new List<CustomRecipe>();
        public readonly List<CustomItemConversion> ItemConversions = new List<CustomItemConversion>();

        public void AddItem(CustomItem item)
        {
            Items.Add(item);
            PrefabManager.Instance.AddPrefab(item.ItemPrefab);
        }

        public CustomItem GetItem(string name) => Items.Find(i => i.ItemPrefab.name == name);
        public void AddRecipe(CustomRecipe recipe) => Recipes.Add(recipe);
        public void AddItemConversion(CustomItemConversion conversion) => ItemConversions.Add(conversion);
    }

    public class PieceManager
    {
        public static PieceManager Instance = new PieceManager();
        public readonly List<CustomPiece> Pieces = new List<CustomPiece>();

        public void AddPiece(CustomPiece piece)
        {
            Pieces.Add(piece);
            PrefabManager.Instance.AddPrefab(piece.PiecePrefab);
        }

        public CustomPiece GetPiece(string name) => Pieces.Find(p => p.PiecePrefab.name == name);
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance = new LocalizationManager();
        private readonly CustomLocalization localization = new CustomLocalization();
        public CustomLocalization GetLocalization() => localization;
    }
}
