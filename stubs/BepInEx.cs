/*
 * Stand-in for BepInEx, the plugin loader, which no package registry serves: only the members
 * called. A plugin takes its info from Chainloader.PluginInfos and its config from "<GUID>.cfg".
 */
namespace BepInEx
{
    using System;
    using System.IO;
    using System.Reflection;
    using BepInEx.Bootstrap;
    using BepInEx.Configuration;
    using BepInEx.Logging;
    using UnityEngine;

    public class BepInPlugin : Attribute
    {
        public readonly string GUID, Name;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { }
    }

    public class PluginInfo
    {
        public string Location;
    }

    public static class Paths
    {
        /// <summary>
        /// This is a path relative to the working directory; in BepInEx, ConfigPath is the config
        /// folder under the BepInEx root, an absolute path.
        /// </summary>
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public readonly PluginInfo Info;
        protected readonly ManualLogSource Logger;
        public readonly ConfigFile Config;

        protected BaseUnityPlugin()
        {
            BepInPlugin meta = GetType().GetCustomAttribute<BepInPlugin>();
            Info = Chainloader.PluginInfos[meta.GUID];
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Bootstrap
{
    using System.Collections.Generic;

    public static class Chainloader
    {
        public static readonly Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class ConfigEntry<T>
    {
        public T Value;
    }

    public class ConfigFile
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>
        /// Reads "[Section]" lines and "key = value" lines below them.
        /// </summary>
        public ConfigFile(string path)
        {
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Trim()) : new string[0])
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (eq > 0 && line[0] != '#') values[section + "." + line.Remove(eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// This only reads values: nothing is written back to the file, and setting Value later
        /// neither saves it nor raises an event, whereas BepInEx writes the defaults to the .cfg
        /// file on Bind.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => new ConfigEntry<T>
        {
            Value = values.TryGetValue(section + "." + key, out string s) ? (T)Convert.ChangeType(s, typeof(T), null) : defaultValue
        };
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string source;
        public ManualLogSource(string source) { this.source = source; }
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
        private void Write(string level, object data) => System.Console.WriteLine("[{0,-7}:{1,10}] {2}", level, source, data);
    }
}
