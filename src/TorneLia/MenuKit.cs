/*
 * Holds what the plugin hands the shared menu code at Awake.
 */
namespace TorneLia
{
    using System;
    using BepInEx.Logging;
    using UnityEngine;

    internal static class MenuKit
    {
        internal static ManualLogSource Log;
        internal static string ModName;
        internal static Func<bool> Verbose;
        internal static Func<string, bool> FlagOk;
        internal static AssetBundle Bundle;
    }
}
