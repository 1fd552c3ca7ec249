// Stand-in for BepInEx (plug-in attribute, BaseUnityPlugin, logging, config files, Chainloader).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public static class Paths
    {
        /// <summary>
        /// This path is built from the working directory. BepInEx puts the config folder under its
        /// own root beside the game, whatever the working directory is.
        /// </summary>
        public static string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => UnityEngine.Debug.Log(Format("Info", data));
        public void LogWarning(object data) => UnityEngine.Debug.LogWarning(Format("Warning", data));
        public void LogError(object data) => UnityEngine.Debug.LogError(Format("Error", data));

        private string Format(string level, object data) => $"[{level,-7}:{SourceName}] {data}";
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>()
                ?? throw new InvalidOperationException($"Can't create an instance of {GetType().FullName} because it doesn't have a {nameof(BepInPlugin)} attribute.");
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg")) { Owner = info };
        }

        public ConfigFile Config { get; }
        public ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigDefinition definition, ConfigDescription description)
        {
            Definition = definition;
            Description = description;
        }

        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(definition, description)
        {
            DefaultValue = defaultValue;
            Value = defaultValue;
        }

        /// <summary>
        /// Here this is a plain property: setting it raises no SettingChanged event and saves
        /// nothing. BepInEx raises that event and, with SaveOnConfigSet on, writes the file.
        /// </summary>
        public T Value { get; set; }
        public T DefaultValue { get; }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public class ConfigFile
    {
        // Entries bound by the plug-in, in order of binding; values read from the file but not (yet) bound.
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        private readonly List<(string Section, string Key, string Value)> orphans = new List<(string, string, string)>();
        internal BepInPlugin Owner;

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath))
            {
                return;
            }
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    string key = line.Substring(0, eq).Trim();
                    orphans.RemoveAll(o => o.Section == section && o.Key == key);
                    orphans.Add((section, key, line.Substring(eq + 1).Trim()));
                }
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(ConfigDefinition definition, T defaultValue, ConfigDescription description)
        {
            ConfigEntryBase existing = entries.FirstOrDefault(e => e.Definition.Section == definition.Section && e.Definition.Key == definition.Key);
            if (existing != null)
            {
                return (ConfigEntry<T>)existing;
            }
            var entry = new ConfigEntry<T>(definition, defaultValue, description);
            int i = orphans.FindIndex(o => o.Section == definition.Section && o.Key == definition.Key);
            if (i >= 0)
            {
                try
                {
                    entry.Value = (T)Convert.ChangeType(orphans[i].Value, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    // Unparsable value: keep the default.
                }
                orphans.RemoveAt(i);
            }
            // Binding a new entry does not write the file here, so only an explicit Save does.
            // BepInEx saves after a new bind when SaveOnConfigSet is on.
            entries.Add(entry);
            return entry;
        }

        public void Save()
        {
            var text = new StringBuilder();
            if (Owner != null)
            {
                text.AppendLine($"## Settings file was created by plugin {Owner.Name} v{Owner.Version}");
                text.AppendLine($"## Plugin GUID: {Owner.GUID}");
                text.AppendLine();
            }
            foreach (string section in entries.Select(e => e.Definition.Section).Concat(orphans.Select(o => o.Section)).Distinct())
            {
                text.AppendLine($"[{section}]");
                foreach (ConfigEntryBase entry in entries.Where(e => e.Definition.Section == section))
                {
                    text.AppendLine();
                    if (!string.IsNullOrEmpty(entry.Description?.Description))
                    {
                        text.AppendLine("## " + entry.Description.Description.Replace("\r\n", "\n").Replace("\n", "\n## "));
                    }
                    object defaultValue = entry.GetType().GetProperty("DefaultValue").GetValue(entry);
                    text.AppendLine($"# Setting type: {entry.GetType().GetGenericArguments()[0].Name}");
                    text.AppendLine($"# Default value: {ToText(defaultValue)}");
                    text.AppendLine($"{entry.Definition.Key} = {ToText(entry.BoxedValue)}");
                }
                foreach (var orphan in orphans.Where(o => o.Section == section))
                {
                    text.AppendLine();
                    text.AppendLine($"{orphan.Key} = {orphan.Value}");
                }
                text.AppendLine();
            }
            string directory = Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath));
            Directory.CreateDirectory(directory);
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        private static string ToText(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>
        /// Only plugin types from the given assembly load, in GetTypes order, each on its own
        /// GameObject named by its GUID. BepInEx's chainloader scans the plugin folder, sorts
        /// plugins by their declared dependencies and adds them all to one shared manager object.
        /// </summary>
        public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly)
        {
            var loaded = new List<BaseUnityPlugin>();
            foreach (Type type in assembly.GetTypes().Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t)))
            {
                BepInPlugin info = type.GetCustomAttribute<BepInPlugin>();
                if (info == null)
                {
                    continue;
                }
                UnityEngine.Debug.Log($"Loading [{info.Name} {info.Version}]");
                var go = new UnityEngine.GameObject(info.GUID);
                UnityEngine.Object.DontDestroyOnLoad(go);
                var plugin = (BaseUnityPlugin)go.AddComponent(type);
                loaded.Add(plugin);
            }
            return loaded;
        }
    }
}
