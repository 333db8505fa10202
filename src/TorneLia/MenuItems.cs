/*
 * Creates the mod's items, placeable dishes, recipes and station conversions from the data
 * tables; a recipe row at a cooking station or fermenter becomes an item conversion. Runs after
 * MenuVisuals.Init.
 */
namespace TorneLia
{
    using System.Linq;
    using Jotunn.Configs;
    using Jotunn.Entities;
    using Jotunn.Managers;
    using UnityEngine;

    /// <summary>
    /// Each method walks its table once and skips rows whose Flag fails MenuKit.FlagOk, so the
    /// count it gives back covers only the rows it registered.
    /// </summary>
    internal static class MenuItems
    {
        /// <summary>
        /// Returns the number of items registered.
        /// </summary>
        public static int CreateItems()
        {
            int n = 0;
            foreach (ItemRow r in MenuData.Items.Where(r => MenuKit.FlagOk(r.Flag)))
            {
                // The clone copies the vanilla item named in Base and takes the row's Id as its
                // prefab name, the name that recipes, pieces and crops give later.
                GameObject p = PrefabManager.Instance.CreateClonedPrefab(r.Id, r.Base);
                ItemDrop.ItemData.SharedData shared = p.GetComponent<ItemDrop>().m_itemData.m_shared;
                // These are the tokens MenuText.Register fills: an Id of "Stew" gives "$item_Stew"
                // and "$item_Stew_desc".
                shared.m_name = "$item_" + r.Id;
                shared.m_description = "$item_" + r.Id + "_desc";
                shared.m_food = r.Food;
                shared.m_foodStamina = r.Stamina;
                shared.m_foodBurnTime = r.Burn;
                shared.m_foodRegen = r.Regen;
                // The base item's own visuals are stripped first, then the row's model is built,
                // tinted, under a child named "visual" and handed to FitTo with the item Id.
                MenuVisuals.StripVisuals(p, false);
                MenuVisuals.FitTo(MenuVisuals.Build(p.transform, r.Model, "visual", Tint(r.Tint)), r.Id);
                ItemManager.Instance.AddItem(new CustomItem(p, true));
                if (MenuKit.Verbose()) MenuKit.Log.LogInfo(MenuKit.ModName + " item " + r.Id);
                n++;
            }
            return n;
        }

        /// <summary>
        /// Makes a hammer piece of each placeable dish; returns their number.
        /// </summary>
        public static int CreatePlaceables()
        {
            int n = 0;
            // Only placeable rows get a piece, and it is a new empty prefab that shares only the
            // model and tint with the item.
            foreach (ItemRow r in MenuData.Items.Where(r => r.Placeable && MenuKit.FlagOk(r.Flag)))
            {
                GameObject p = PrefabManager.Instance.CreateEmptyPrefab("piece_" + r.Id, false);
                p.AddComponent<Piece>().m_name = "$piece_" + r.Id;
                MenuVisuals.FitTo(MenuVisuals.Build(p.transform, r.Model, "visual", Tint(r.Tint)), r.Id, true);
                // Placing the dish with the hammer costs one of the item with the same Id, the one
                // CreateItems registered.
                PieceManager.Instance.AddPiece(new CustomPiece(p, true, new PieceConfig
                {
                    PieceTable = "Hammer",
                    Requirements = new[] { new RequirementConfig(r.Id, 1) }
                }));
                n++;
            }
            return n;
        }

        public static void CreateRecipes(out int recipes, out int conversions)
        {
            recipes = conversions = 0;
            foreach (RecipeRow r in MenuData.Recipes.Where(r => MenuKit.FlagOk(r.Flag)))
            {
                GameObject station = PrefabManager.Instance.GetPrefab(r.Station);
                // The station's components choose the kind. A CookingStation gives a cooking
                // conversion, a Fermenter gives a fermenter conversion, and anything else gives
                // null and so a crafting recipe. The cast lets both branches of the conditional
                // share one type.
                ConversionConfig conversion = station.GetComponent<CookingStation>() ? new CookingConversionConfig()
                    : station.GetComponent<Fermenter>() ? (ConversionConfig)new FermenterConversionConfig() : null;
                if (conversion != null)
                {
                    conversion.Station = r.Station;
                    // A conversion takes only the item name before the first colon of Requires, so
                    // "RawMeat:1" becomes "RawMeat"; Amount, Level and any further pairs are not
                    // used.
                    conversion.FromItem = r.Requires.Split(':')[0];
                    conversion.ToItem = r.Item;
                    ItemManager.Instance.AddItemConversion(new CustomItemConversion(conversion));
                    conversions++;
                }
                else
                {
                    // Requires "RawMeat:2,Carrot:1" becomes two requirements, 2 RawMeat and 1
                    // Carrot. A pair without a colon throws IndexOutOfRangeException, and a
                    // non-numeric amount throws FormatException.
                    ItemManager.Instance.AddRecipe(new CustomRecipe(new RecipeConfig
                    {
                        Item = r.Item,
                        Amount = r.Amount,
                        CraftingStation = r.Station,
                        MinStationLevel = r.Level,
                        Requirements = r.Requires.Split(',').Select(q => q.Split(':'))
                            .Select(q => new RequirementConfig(q[0], int.Parse(q[1]))).ToArray()
                    }));
                    recipes++;
                }
                if (MenuKit.Verbose())
                    MenuKit.Log.LogInfo(MenuKit.ModName + (conversion != null ? " conversion " : " recipe ") + r.Item + " at " + r.Station);
            }
        }

        /// <summary>
        /// Reads a table's "RRGGBB" tint.
        /// </summary>
        internal static Color Tint(string hex)
        {
            // A table value "FF8000" becomes "#FF8000", which parses to r 1, g 128/255 and b 0,
            // with alpha 1.
            Color c;
            ColorUtility.TryParseHtmlString("#" + hex, out c);
            return c;
        }
    }
}
