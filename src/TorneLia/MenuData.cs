/*
 * Loads the data tables embedded in the plugin DLL. Each table is a tab-separated file whose
 * header row names the row class's fields; cells are read with the invariant culture. Load
 * replaces every list and dictionary, so a second call starts from the tables again.
 */
namespace TorneLia
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// The mod's tables: items, recipes, crops, creature drops, model textures and sizes.
    /// </summary>
    internal static class MenuData
    {
        internal static List<ItemRow> Items;
        internal static List<RecipeRow> Recipes;
        internal static List<CropRow> Crops;
        internal static List<DropRow> Drops;
        /// <summary>
        /// Model name, then child name, to the textures of that child's material slots.
        /// </summary>
        internal static Dictionary<string, Dictionary<string, string[]>> ModelTex;
        internal static Dictionary<string, ScaleRow> Scales;

        public static void Load()
        {
            Items = Read<ItemRow>("items");
            Recipes = Read<RecipeRow>("recipes");
            Crops = Read<CropRow>("crops");
            Drops = Read<DropRow>("drops");
            Scales = Read<ScaleRow>("scales").ToDictionary(r => r.Id);
            ModelTex = new Dictionary<string, Dictionary<string, string[]>>();
            foreach (ModelTexRow r in Read<ModelTexRow>("modeltex"))
            {
                Dictionary<string, string[]> children;
                if (!ModelTex.TryGetValue(r.Model, out children)) ModelTex[r.Model] = children = new Dictionary<string, string[]>();
                children[r.Child] = r.Textures.Split(',');
            }
        }

        private static List<T> Read<T>(string table) where T : new()
        {
            var rows = new List<T>();
            using (var s = new StreamReader(typeof(MenuData).Assembly.GetManifestResourceStream(table + ".tsv")))
            {
                FieldInfo[] cols = s.ReadLine().Split('\t').Select(h => typeof(T).GetField(h)).ToArray();
                for (string line = s.ReadLine(); !string.IsNullOrEmpty(line); line = s.ReadLine())
                {
                    string[] cells = line.Split('\t');
                    object row = new T();
                    for (int i = 0; i < cols.Length; i++)
                        cols[i].SetValue(row, Convert.ChangeType(cells[i], cols[i].FieldType, CultureInfo.InvariantCulture));
                    rows.Add((T)row);
                }
            }
            return rows;
        }
    }

    /// <summary>
    /// An item cloned from the vanilla Base, with its food values and a model spec for
    /// MenuVisuals.Build; Placeable items also become a building piece.
    /// </summary>
    internal class ItemRow
    {
        public string Id, Base, Name, Desc, Model, Tint, Flag;
        public float Food, Stamina, Burn, Regen;
        public bool Placeable;
    }

    /// <summary>
    /// Requires lists "item:amount" pairs separated by commas.
    /// </summary>
    internal class RecipeRow
    {
        public string Item, Station, Requires, Flag;
        public int Amount, Level;
    }

    /// <summary>
    /// A crop whose sapling grows into a pickable yielding Amount of Item; planting costs one Seed.
    /// </summary>
    internal class CropRow
    {
        public string Id, Name, Item, Seed, Sapling, Grown, Tint, Flag;
        public int Amount;
    }

    internal class DropRow
    {
        public string Creature, Item, Flag;
        public float Chance;
        public int Min, Max;
    }

    internal class ModelTexRow
    {
        public string Model, Child, Textures;
    }

    /// <summary>
    /// Longest side of an item's display on a table and as a dropped item.
    /// </summary>
    internal class ScaleRow
    {
        public string Id;
        public float Table, Drop;
    }
}
