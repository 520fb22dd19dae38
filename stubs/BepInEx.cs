// Stand-in for the BepInEx mod loader's plug-in API: BaseUnityPlugin with its Logger and Config,
// the BepInPlugin attribute, the config file (BepInEx/config/GUID.cfg under the working
// directory) and its entries, and the log source, which prints to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
        public string GUID { get; }
        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin meta = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", meta.GUID + ".cfg"), true);
        }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string name;
        public ManualLogSource(string sourceName) { name = sourceName; }
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{name,10}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase { }

    public sealed class AcceptableValueList<T> : AcceptableValueBase
    {
        public AcceptableValueList(params T[] acceptableValues) { }
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; }
        public string Description { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key;
        internal ConfigDescription Description;
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>Setting it in code changes the value only; the file is written on Bind.</summary>
        public T Value { get; set; }
        internal override string Text => Value is bool b ? (b ? "true" : "false") : Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    /// <summary>Lines "Key = Value" under "[Section]"; lines starting with # are comments.</summary>
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        // Values read from the file, by section and key, until their entry is bound.
        private readonly Dictionary<(string, string), string> read = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && eq > 0) read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>The value in the file, else the default; a key the file lacks is written to it.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var e = new ConfigEntry<T> { Section = section, Key = key, Description = configDescription, Value = defaultValue };
            entries.Add(e);
            if (read.Remove((section, key), out string text))
                e.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            else
                Save();
            return e;
        }

        // Every entry bound so far, each under its description, and the values read but not yet bound.
        private void Save()
        {
            var lines = new List<string>();
            foreach (string section in entries.Select(e => e.Section).Concat(read.Keys.Select(k => k.Item1)).Distinct())
            {
                lines.Add("[" + section + "]");
                lines.Add("");
                foreach (ConfigEntryBase e in entries.Where(e => e.Section == section))
                    lines.AddRange(new[] { "## " + e.Description.Description, e.Key + " = " + e.Text, "" });
                foreach (var kv in read.Where(kv => kv.Key.Item1 == section))
                    lines.AddRange(new[] { kv.Key.Item2 + " = " + kv.Value, "" });
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }
    }
}
