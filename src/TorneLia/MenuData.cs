/*
 * Loads the tab-separated data tables embedded in the plugin DLL; each header row names the row
 * class's fields, and cells are read with the invariant culture.
 */
namespace TorneLia
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    internal static class MenuData
    {
        internal static List<ItemRow> Items;
        internal static List<RecipeRow> Recipes;
        internal static List<CropRow> Crops;
        internal static List<DropRow> Drops;
        /// <summary>
        /// Model, then child name, to the textures of the child's material slots.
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
            ModelTex = Read<ModelTexRow>("modeltex").GroupBy(r => r.Model)
                .ToDictionary(g => g.Key, g => g.ToDictionary(r => r.Child, r => r.Textures.Split(',')));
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
    /// Longest side of an item on a table and as a dropped item.
    /// </summary>
    internal class ScaleRow
    {
        public string Id;
        public float Table, Drop;
    }
}
