/*
 * Holds what the plugin hands the shared menu code at Awake: its log, the mod name used in log
 * lines and material names, the verbose switch, the rule that decides whether a row's flag
 * passes, and the loaded asset bundle.
 */
namespace TorneLia
{
    using System;
    using BepInEx.Logging;
    using UnityEngine;

    /// <summary>
    /// Shared settings of the menu code, set once by the plugin.
    /// </summary>
    internal static class MenuKit
    {
        internal static ManualLogSource Log;
        internal static string ModName;
        internal static Func<bool> Verbose;
        internal static Func<string, bool> FlagOk;
        internal static AssetBundle Bundle;
    }
}
