/*
 * Adds the drops table to the game's creature drops: each row of the creature whose flag passes
 * rolls once. Applied by the plugin's PatchAll.
 */
namespace TorneLia
{
    using System.Collections.Generic;
    using HarmonyLib;
    using Jotunn.Managers;
    using UnityEngine;

    /// <summary>
    /// Harmony postfix on CharacterDrop.GenerateDropList.
    /// </summary>
    [HarmonyPatch(typeof(CharacterDrop), nameof(CharacterDrop.GenerateDropList))]
    internal static class MenuDrops
    {
        private static void Postfix(CharacterDrop __instance, List<KeyValuePair<GameObject, int>> __result)
        {
            string creature = __instance.gameObject.name.Replace("(Clone)", "");
            foreach (DropRow d in MenuData.Drops)
            {
                if (d.Creature != creature || !MenuKit.FlagOk(d.Flag)) continue;
                bool hit = Random.value < d.Chance;
                int amount = hit ? Random.Range(d.Min, d.Max + 1) : 0;
                if (hit) __result.Add(new KeyValuePair<GameObject, int>(PrefabManager.Instance.GetPrefab(d.Item), amount));
                if (MenuKit.Verbose())
                    MenuKit.Log.LogInfo(MenuKit.ModName + " drop " + creature + " " + d.Item + ": " + (hit ? "hit x" + amount : "miss"));
            }
        }
    }
}
