// Stand-in for the mod loader (BepInEx 6, IL2CPP): the plug-in attribute and base class, the log,
// the settings file, and the loader's step of finding and loading the plug-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public static class Paths
    {
        /// <summary>
        /// A relative path here, resolved against the working directory and writable so the host
        /// can point it at another folder; in BepInEx the loader sets this path under the game's
        /// own folder.
        /// </summary>
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    // The loader: finds the [BepInPlugin] class in an assembly, constructs it and calls Load().
    public static class Chainloader
    {
        public static BepInEx.Unity.IL2CPP.BasePlugin LoadPlugin(Assembly assembly)
        {
            // Takes only the first type carrying the attribute and throws if there is none, with
            // no dependency or version checks, where the BepInEx chainloader loads every plug-in
            // it finds in its plugins folder.
            var type = assembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
            var plugin = (BepInEx.Unity.IL2CPP.BasePlugin)Activator.CreateInstance(type);
            plugin.Load();
            return plugin;
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public abstract void Load();
        /// <summary>
        /// The component goes straight into the stub frame loop, with no IL2CPP type registration
        /// and no shared host object, both of which BepInEx's IL2CPP loader provides.
        /// </summary>
        public T AddComponent<T>() where T : MonoBehaviour => Engine.AddComponent<T>();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void LogInfo(object data) => Engine.Print($"[Info   :{SourceName}] {data}");
        public void LogWarning(object data) => Engine.Print($"[Warning:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section { get; init; }
        public string Key { get; init; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; init; }
        public string Description { get; init; }
        internal ConfigFile File;
        internal abstract string Serialized { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;
        public T Value
        {
            get => value;
            set
            {
                // No acceptable-value clamping runs before this check, unlike BepInEx, whose
                // setter clamps the value first.
                if (Equals(this.value, value)) return;
                this.value = value;
                File.Changed(this);
            }
        }
        internal void Init(T v) => value = v;
        internal static T Parse(string text) => (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        internal override string Serialized
        {
            get => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
            set => Value = Parse(value);
        }
    }

    public class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; init; }
    }

    // The settings file: sections, each setting's description as a comment, then `Key = Value`.
    public class ConfigFile
    {
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public event EventHandler<SettingChangedEventArgs> SettingChanged;
        readonly List<ConfigEntryBase> entries = new();
        Dictionary<(string, string), string> inFile = new();

        public ConfigFile(string path)
        {
            ConfigFilePath = Path.GetFullPath(path);
            Read();
        }

        void Read()
        {
            inFile = new();
            if (!System.IO.File.Exists(ConfigFilePath)) return;
            string section = "";
            foreach (var raw in System.IO.File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line[1..^1];
                else if (!line.StartsWith("#") && eq > 0) inFile[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Binding the same section and key twice makes a second entry here, which Save then
            // writes twice; BepInEx returns the entry already bound.
            var entry = new ConfigEntry<T> { Definition = new() { Section = section, Key = key }, Description = description, File = this };
            entry.Init(defaultValue);
            if (inFile.TryGetValue((section, key), out var text))
                try { entry.Init(ConfigEntry<T>.Parse(text)); } catch (FormatException) { }
            entries.Add(entry);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public void Reload()
        {
            Read();
            foreach (var e in entries)
                if (inFile.TryGetValue((e.Definition.Section, e.Definition.Key), out var text))
                    try { e.Serialized = text; } catch (FormatException) { }
        }

        internal void Changed(ConfigEntryBase entry)
        {
            SettingChanged?.Invoke(this, new SettingChangedEventArgs { ChangedSetting = entry });
            if (SaveOnConfigSet) Save();
        }

        /// <summary>
        /// Writes only bound entries, so keys read from the file that nothing has bound are lost on
        /// save, where BepInEx keeps such orphaned entries; no header, setting type or default
        /// value lines are written either.
        /// </summary>
        public void Save()
        {
            var text = new System.Text.StringBuilder();
            foreach (var group in entries.GroupBy(e => e.Definition.Section))
            {
                text.Append($"[{group.Key}]\n\n");
                foreach (var e in group) text.Append($"## {e.Description}\n{e.Definition.Key} = {e.Serialized}\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            System.IO.File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}
