/*
 * Serves as the plugin entry point. Awake hands logging, config and flags to MenuKit, loads the
 * asset bundle and data tables, and defers all prefab work until Jotunn reports that vanilla
 * prefabs are available. That handler unsubscribes itself, prepares the material donors, and then
 * creates items, placeables, crops and recipes in that order. A missing bundle stops Awake before
 * data loading, subscription and patching.
 */
namespace DaldaNor
{
    using System;
    using System.IO;
    using BepInEx;
    using BepInEx.Bootstrap;
    using BepInEx.Configuration;
    using HarmonyLib;
    using Jotunn.Managers;
    using Jotunn.Utils;
    using UnityEngine;
    using TorneLia;

    /// <summary>
    /// Entry point: loads the asset bundle and data tables, then registers
    /// items, placeables, crops and recipes once vanilla prefabs are available.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [BepInDependency(ButcherGuid, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(MinionsGuid, BepInDependency.DependencyFlags.SoftDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class MenuPlugin : BaseUnityPlugin
    {
        public const string Guid = "com.halvard.daldanor";
        public const string Name = "DaldaNor";
        public const string Version = "0.2.1";
        public const string MinionsGuid = "com.halvard.renvitrominions";
        public const string ButcherGuid = "com.halvard.renvitrobutcher";

        internal static MenuPlugin Instance;
        internal static BepInEx.Logging.ManualLogSource Log;
        internal static AssetBundle Bundle;
        internal static bool MinionsLoaded;
        internal static ConfigEntry<bool> VerboseLog;

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            VerboseLog = Config.Bind("Debug", "VerboseLog", false,
                "Log every registered item, recipe and drop roll.");
            // Read once at Awake. The soft dependency makes the other plugin load first when it is
            // installed.
            MinionsLoaded = Chainloader.PluginInfos.ContainsKey(MinionsGuid);

            MenuKit.Log = Log;
            MenuKit.ModName = "Menu";
            MenuKit.Verbose = () => VerboseLog.Value;
            // A flag passes when it is empty, or when it is "minions" and that plugin is present;
            // any other flag fails.
            MenuKit.FlagOk = f => string.IsNullOrEmpty(f) || (f == "minions" && MinionsLoaded);

            // The bundle file "daldanor" sits beside the plugin DLL.
            string bundlePath = Path.Combine(Path.GetDirectoryName(Info.Location), "daldanor");
            Bundle = AssetBundle.LoadFromFile(bundlePath);
            MenuKit.Bundle = Bundle;
            if (Bundle == null)
            {
                Log.LogError(Name + ": asset bundle not found at " + bundlePath + "; nothing registered.");
                return;
            }

            MenuData.Load();
            MenuText.Register(null);

            // Vanilla prefabs don't exist yet during Awake, so building waits for this event.
            PrefabManager.OnVanillaPrefabsAvailable += OnVanillaPrefabs;
            // Applies every Harmony patch class in this assembly.
            new Harmony(Guid).PatchAll(typeof(MenuPlugin).Assembly);
            Log.LogInfo(string.Format("{0} {1}: {2} items, {3} recipes, {4} crops, {5} drop rules; Minions {6}.",
                Name, Version, MenuData.Items.Count, MenuData.Recipes.Count, MenuData.Crops.Count,
                MenuData.Drops.Count, MinionsLoaded ? "found" : "not installed"));
        }

        private void OnVanillaPrefabs()
        {
            // Unsubscribes at once so the build runs only one time.
            PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaPrefabs;
            try
            {
                // Runs first because every material Mat builds is cloned from the donors chosen
                // here.
                MenuVisuals.Init();
                int items = MenuItems.CreateItems();
                int placeables = MenuItems.CreatePlaceables();
                int crops = MenuCrops.CreateCrops();
                int recipes, conversions;
                MenuItems.CreateRecipes(out recipes, out conversions);
                Log.LogInfo(string.Format("{0} registered {1} items, {2} placeable, {3} crops, {4} recipes, {5} station conversions.",
                    Name, items, placeables, crops, recipes, conversions));
            }
            catch (Exception e)
            {
                // The first exception ends the build, and the remaining creation steps are
                // skipped.
                Log.LogError(Name + " build failed: " + e);
            }
        }
    }
}
