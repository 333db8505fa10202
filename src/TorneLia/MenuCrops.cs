/*
 * Creates the mod's crops: a pickable that yields the crop's item, and a cultivator sapling that
 * grows into it, both with plant visuals.
 */
namespace TorneLia
{
    using System.Linq;
    using Jotunn.Configs;
    using Jotunn.Entities;
    using Jotunn.Managers;
    using UnityEngine;

    /// <summary>
    /// Registers saplings and pickables; runs after MenuItems.CreateItems, whose items they yield.
    /// </summary>
    internal static class MenuCrops
    {
        /// <summary>
        /// Returns the number of crops created.
        /// </summary>
        public static int CreateCrops()
        {
            int n = 0;
            foreach (CropRow c in MenuData.Crops.Where(c => MenuKit.FlagOk(c.Flag)))
            {
                GameObject pickable = Dress(PrefabManager.Instance.CreateClonedPrefab("Pickable_" + c.Id, "Pickable_Carrot"), c.Grown, c.Tint);
                Pickable pick = pickable.GetComponent<Pickable>();
                pick.m_itemPrefab = PrefabManager.Instance.GetPrefab(c.Item);
                pick.m_amount = c.Amount;
                pick.m_overrideName = "$crop_" + c.Id;
                PrefabManager.Instance.AddPrefab(pickable);

                GameObject sapling = Dress(PrefabManager.Instance.CreateClonedPrefab("sapling_" + c.Id, "sapling_carrot"), c.Sapling, c.Tint);
                sapling.GetComponent<Piece>().m_name = "$crop_" + c.Id;
                Plant plant = sapling.GetComponent<Plant>();
                plant.m_name = "$crop_" + c.Id;
                plant.m_grownPrefabs = new[] { pickable };
                PieceManager.Instance.AddPiece(new CustomPiece(sapling, true, new PieceConfig
                {
                    PieceTable = "Cultivator",
                    Requirements = new[] { new RequirementConfig(c.Seed, 1) }
                }));
                if (MenuKit.Verbose()) MenuKit.Log.LogInfo(MenuKit.ModName + " crop " + c.Id);
                n++;
            }
            return n;
        }

        private static GameObject Dress(GameObject prefab, string spec, string tint)
        {
            MenuVisuals.StripVisuals(prefab, false);
            MenuVisuals.Build(prefab.transform, spec, "visual", MenuItems.Tint(tint), true);
            return prefab;
        }
    }
}
