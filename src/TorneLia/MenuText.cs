/*
 * Registers the texts behind the tokens that items, placeable pieces and crops use.
 */
namespace TorneLia
{
    using System.Collections.Generic;
    using Jotunn.Managers;

    /// <summary>
    /// Tokens: item_ID and item_ID_desc for items, piece_ID for placeable dishes, crop_ID for
    /// crops.
    /// </summary>
    internal static class MenuText
    {
        /// <summary>
        /// Registers every token's text under the given language; null means English.
        /// </summary>
        public static void Register(string language)
        {
            var texts = new Dictionary<string, string>();
            foreach (ItemRow r in MenuData.Items)
            {
                texts["item_" + r.Id] = r.Name;
                texts["item_" + r.Id + "_desc"] = r.Desc;
                if (r.Placeable) texts["piece_" + r.Id] = r.Name;
            }
            foreach (CropRow c in MenuData.Crops) texts["crop_" + c.Id] = c.Name;
            LocalizationManager.Instance.GetLocalization().AddTranslation(language ?? "English", texts);
        }
    }
}
