/*
 * The host's part of the example: starts the plugin as BepInEx and the game do, then rolls the
 * drops of each creature named on the command line.
 */
namespace DaldaNor.Example
{
    using System;
    using System.Linq;
    using BepInEx;
    using BepInEx.Bootstrap;
    using Jotunn.Managers;
    using UnityEngine;

    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(args.Contains("--minions"), typeof(MenuPlugin).Assembly.Location);
            new GameObject("_GameMain").AddComponent<ZNetScene>();
            foreach (string creature in args.Where(a => !a.StartsWith("--")))
                foreach (var drop in PrefabManager.Instance.GetPrefab(creature).GetComponent<CharacterDrop>().GenerateDropList())
                    Console.WriteLine(creature + " drops " + drop.Value + " " + drop.Key.name);
        }

        /// <summary>
        /// Installs the plugins and creates MenuPlugin, whose DLL lies at location, as BepInEx does.
        /// </summary>
        public static void Start(bool minions, string location)
        {
            Chainloader.PluginInfos.Clear();
            Chainloader.PluginInfos[MenuPlugin.ButcherGuid] = new PluginInfo();
            if (minions) Chainloader.PluginInfos[MenuPlugin.MinionsGuid] = new PluginInfo();
            Chainloader.PluginInfos[MenuPlugin.Guid] = new PluginInfo { Location = location };
            new GameObject("BepInEx_Manager").AddComponent<MenuPlugin>();
        }
    }
}
