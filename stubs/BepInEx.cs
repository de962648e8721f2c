// Stand-in for the BepInEx mod loader: plug-in attributes, BaseUnityPlugin, a real config file under
// BepInEx/config, and the chain loader that finds, checks and starts a plug-in. Not BepInEx.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID;
        public DependencyFlags Flags;
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected BaseUnityPlugin()
        {
            // Only Config is set here, under a path relative to the working directory; BepInEx
            // also provides Logger and Info, and keeps configs in the config folder under its root
            // in the game directory.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Starts the assembly's plug-in on a kept GameObject once its hard dependencies are
        /// among the plug-ins at hand; the frame it loads in ends with its deferred destroys.</summary>
        public static BaseUnityPlugin Load(Assembly assembly)
        {
            Type type = assembly.GetTypes().Single(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null);
            var present = typeof(Chainloader).Assembly.GetTypes().Select(t => t.GetCustomAttribute<BepInPlugin>()?.GUID).ToList();
            foreach (BepInDependency d in type.GetCustomAttributes<BepInDependency>())
                if (d.Flags.HasFlag(BepInDependency.DependencyFlags.HardDependency) && !present.Contains(d.DependencyGUID))
                    throw new InvalidOperationException($"{type.Name} needs the missing plug-in {d.DependencyGUID}");
            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            var plugin = (BaseUnityPlugin)manager.AddComponent(type);
            Engine.Flush();
            return plugin;
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription { }

    public abstract class ConfigEntryBase
    {
        public string Section, Key;
        internal abstract string Text { get; set; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }
        internal override string Text
        {
            get => Value is bool b ? (b ? "true" : "false") : Convert.ToString(Value, CultureInfo.InvariantCulture);
            set => Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>"[Section]" lines, then "Key = value" lines; keys it does not bind are kept.</summary>
    public class ConfigFile
    {
        readonly string path;
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        public ConfigFile(string path) { this.path = path; }

        /// <summary>
        /// Each call adds a new entry and ignores configDescription, so binding one section and key
        /// twice yields two entries; BepInEx returns the entry already bound and writes
        /// descriptions and defaults into the file as comments.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var entry = new ConfigEntry<T> { Section = section, Key = key, Value = defaultValue };
            entries.Add(entry);
            if (Read().TryGetValue((section, key), out string text)) entry.Text = text;
            else Save();
            return entry;
        }

        public void Reload()
        {
            var saved = Read();
            foreach (ConfigEntryBase e in entries)
                if (saved.TryGetValue((e.Section, e.Key), out string text)) e.Text = text;
        }

        Dictionary<(string, string), string> Read()
        {
            var saved = new Dictionary<(string, string), string>();
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                int eq = line.IndexOf('=');
                if (line.Trim().StartsWith("[")) section = line.Trim().Trim('[', ']');
                else if (eq > 0) saved[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
            return saved;
        }

        void Save()
        {
            var saved = Read();
            foreach (ConfigEntryBase e in entries) saved[(e.Section, e.Key)] = e.Text;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, saved.GroupBy(kv => kv.Key.Item1)
                .SelectMany(g => new[] { $"[{g.Key}]" }.Concat(g.Select(kv => $"{kv.Key.Item2} = {kv.Value}")).Append("")));
        }
    }
}
