// Stand-in for BepInEx: plugin attributes, the chainloader, log sources and config files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
        public string GUID { get; }
        public string Name { get; }
        /// <summary>
        /// Kept as the given string; BepInEx parses the version into a System.Version.
        /// </summary>
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// Only the GUID is kept; BepInEx also takes dependency flags and a minimum version, so
        /// here every dependency is treated as hard.
        /// </summary>
        public BepInDependency(string DependencyGUID) => this.DependencyGUID = DependencyGUID;
        public string DependencyGUID { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
        internal string[] Dependencies;
        internal Type Type;
        public override string ToString() => $"{Metadata.Name} {Metadata.Version}";
    }

    public static class Paths
    {
        public static string ConfigPath { get; internal set; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        // Set by the chainloader around AddComponent, read here, as the real loader does.
        internal static PluginInfo Loading;

        protected BaseUnityPlugin()
        {
            Info = Loading;
            Logger = new ManualLogSource(Info.Metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, Info.Metadata.GUID + ".cfg"), Info.Metadata);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static readonly Dictionary<string, PluginInfo> Plugins = new Dictionary<string, PluginInfo>();
        public static UnityEngine.GameObject ManagerObject { get; private set; }
        static readonly ManualLogSource log = new ManualLogSource("BepInEx");

        // GUIDs the R2API stand-ins provide.
        static readonly string[] BuiltIn = { R2API.PrefabAPI.PluginGUID, R2API.LanguageAPI.PluginGUID, R2API.RecalculateStatsAPI.PluginGUID,
            "com.bepis.r2api.content_management", "com.bepis.r2api" };

        public static void Start(string gameRoot)
        {
            string bepInEx = Path.Combine(Path.GetFullPath(gameRoot), "BepInEx"), pluginPath = Path.Combine(bepInEx, "plugins");
            Paths.ConfigPath = Path.Combine(bepInEx, "config");
            Directory.CreateDirectory(Paths.ConfigPath);
            Directory.CreateDirectory(pluginPath);
            var files = Directory.GetFiles(pluginPath, "*.dll", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            // An assembly already loaded (e.g. a second copy) is not loaded again.
            var pending = (from file in files
                           let name = AssemblyName.GetAssemblyName(file).Name
                           let asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(file)
                           from t in asm.GetTypes().OrderBy(t => t.FullName, StringComparer.Ordinal)
                           let meta = t.GetCustomAttribute<BepInPlugin>()
                           where meta != null && !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t)
                           select new PluginInfo { Metadata = meta, Type = t, Location = file,
                               Dependencies = t.GetCustomAttributes<BepInDependency>().Select(d => d.DependencyGUID).ToArray() }).ToList();
            log.LogInfo($"{pending.Count} plugins to load");

            ManagerObject = new UnityEngine.GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            foreach (var next in pending)
            {
                // Only the GUIDs in BuiltIn count, so a plugin that depends on another plugin is
                // refused even when that plugin loads; BepInEx checks against the loaded plugins
                // and orders loading by dependency, not by path and type name.
                var missing = next.Dependencies.Except(BuiltIn).ToArray();
                if (missing.Length > 0) { log.LogError($"Could not load [{next}] because it has missing dependencies: {string.Join(", ", missing)}"); continue; }
                log.LogInfo($"Loading [{next}]");
                BaseUnityPlugin.Loading = next;
                ManagerObject.AddComponent(next.Type);
                BaseUnityPlugin.Loading = null;
                Plugins[next.Metadata.GUID] = next;
            }
            log.LogMessage("Chainloader startup complete");
        }

        // Destroys the manager, so every plugin's OnDestroy runs.
        public static void Quit() => UnityEngine.Object.DestroyImmediate(ManagerObject);
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Fatal and Debug are missing and the values are not flags, unlike the LogLevel in BepInEx.
    /// </summary>
    public enum LogLevel { Error, Warning, Message, Info }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public string SourceName { get; }
        /// <summary>
        /// Writes straight to standard output; BepInEx hands log events to its registered listeners
        /// instead.
        /// </summary>
        public void Log(LogLevel level, object data) => Console.Out.WriteLine($"[{level,-7}:{SourceName}] {data}");
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        internal ConfigEntry(T value) => Value = value;
        /// <summary>
        /// Read-only here; in BepInEx, Value has a setter that raises SettingChanged and saves the
        /// file.
        /// </summary>
        public T Value { get; }
    }

    // A config file in BepInEx's format; bool and float settings. Keys read from the file wait as orphans until bound.
    public class ConfigFile
    {
        static readonly ManualLogSource log = new ManualLogSource("BepInEx");
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly string path;
        readonly BepInPlugin owner;
        readonly List<(string section, string key)> order = new List<(string section, string key)>();
        // Orphans' text as read; each setting's block as written.
        readonly Dictionary<(string, string), string> orphans = new Dictionary<(string, string), string>(), blocks = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath, BepInPlugin ownerMetadata)
        {
            path = Path.GetFullPath(configPath);
            owner = ownerMetadata;
            if (!File.Exists(path)) { Save(); return; }
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                var def = (section, key: line.Substring(0, eq).Trim());
                if (!Valid(section) || !Valid(def.key)) continue;
                if (!orphans.ContainsKey(def)) order.Add(def);
                orphans[def] = line.Substring(eq + 1).Trim();
                blocks[def] = $"{def.key} = {orphans[def]}";
            }
        }

        // The file's text for the key replaces the default when it parses.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var def = (section, key);
            T value = defaultValue;
            if (orphans.TryGetValue(def, out string text))
            {
                // Only bool and float are parsed; any other type keeps its default after a
                // warning, while BepInEx also converts strings, integers, enums and more.
                if (typeof(T) == typeof(bool) && bool.TryParse(text, out bool b)) value = (T)(object)b;
                else if (typeof(T) == typeof(float) && float.TryParse(text, NumberStyles.Float, Inv, out float f)) value = (T)(object)f;
                else log.LogWarning($"Config value of setting \"{section}.{key}\" could not be parsed and will be ignored. Value: {text}");
                orphans.Remove(def);
            }
            else order.Add(def);
            blocks[def] = (string.IsNullOrEmpty(description) ? "" : "## " + description.Replace("\n", "\n## ") + "\n")
                + $"# Setting type: {typeof(T).Name}\n# Default value: {Text(defaultValue)}\n{key} = {Text(value)}";
            Save();
            return new ConfigEntry<T>(value);
        }

        // BepInEx refuses sections and keys with outer spaces or any of = \n \t \\ " ' [ ].
        static bool Valid(string s) => s == s.Trim() && s.IndexOfAny(new[] { '=', '\n', '\t', '\\', '"', '\'', '[', ']' }) < 0;
        static string Text(object v) => v is bool b ? (b ? "true" : "false") : Convert.ToString(v, Inv);

        void Save()
        {
            var w = new StringWriter { NewLine = "\n" };
            w.WriteLine($"## Settings file was created by plugin {owner.Name} v{owner.Version}");
            w.WriteLine($"## Plugin GUID: {owner.GUID}");
            foreach (var group in order.GroupBy(d => d.section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                w.WriteLine();
                w.WriteLine($"[{group.Key}]");
                foreach (var def in group) { w.WriteLine(); w.WriteLine(blocks[def]); }
            }
            File.WriteAllText(path, w.ToString(), new UTF8Encoding(false));
        }
    }
}
