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
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID) { this.DependencyGUID = DependencyGUID; }
        public string DependencyGUID { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public IEnumerable<BepInDependency> Dependencies { get; internal set; } = new BepInDependency[0];
        public string Location { get; internal set; }
        public string TypeName { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        internal Type Type;
        public override string ToString() => $"{Metadata.Name} {Metadata.Version}";
    }

    public static class Paths
    {
        public static string GameRootPath { get; internal set; }
        public static string BepInExRootPath { get; internal set; }
        public static string ConfigPath { get; internal set; }
        public static string PluginPath { get; internal set; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        // Set by the chainloader around AddComponent, read here, as the real loader does.
        internal static PluginInfo Loading;

        protected BaseUnityPlugin()
        {
            var type = GetType();
            var info = Loading != null && Loading.Type == type ? Loading : null;
            if (info == null)
            {
                var meta = type.GetCustomAttribute<BepInPlugin>() ?? throw new InvalidOperationException($"{type.FullName} has no BepInPlugin attribute");
                info = new PluginInfo { Metadata = meta, Type = type, TypeName = type.FullName, Location = type.Assembly.Location,
                    Dependencies = type.GetCustomAttributes<BepInDependency>().ToArray() };
            }
            info.Instance = this;
            Info = info;
            Logger = new ManualLogSource(info.Metadata.Name);
            string dir = Paths.ConfigPath ?? Directory.GetCurrentDirectory();
            Config = new ConfigFile(Path.Combine(dir, info.Metadata.GUID + ".cfg"), true, info.Metadata);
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
            if (!(ManagerObject is null)) Quit();
            Plugins.Clear();
            string root = Path.GetFullPath(gameRoot);
            Paths.GameRootPath = root;
            Paths.BepInExRootPath = Path.Combine(root, "BepInEx");
            Paths.ConfigPath = Path.Combine(Paths.BepInExRootPath, "config");
            Paths.PluginPath = Path.Combine(Paths.BepInExRootPath, "plugins");
            Directory.CreateDirectory(Paths.ConfigPath);
            Directory.CreateDirectory(Paths.PluginPath);

            var found = new List<PluginInfo>();
            var files = Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var file in files)
            {
                Assembly asm;
                try
                {
                    string simple = AssemblyName.GetAssemblyName(file).Name;
                    asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == simple) ?? Assembly.LoadFrom(file);
                }
                catch (Exception e) { log.LogWarning($"Skipping {file}: {e.Message}"); continue; }
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types.OrderBy(t => t.FullName, StringComparer.Ordinal))
                {
                    if (t.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(t)) continue;
                    var meta = t.GetCustomAttribute<BepInPlugin>();
                    if (meta == null) continue;
                    found.Add(new PluginInfo { Metadata = meta, Type = t, TypeName = t.FullName, Location = Path.GetFullPath(file),
                        Dependencies = t.GetCustomAttributes<BepInDependency>().ToArray() });
                }
            }
            log.LogInfo($"{found.Count} plugins to load");

            ManagerObject = new UnityEngine.GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            var present = new HashSet<string>(BuiltIn);
            var known = new HashSet<string>(found.Select(p => p.Metadata.GUID));
            var done = new HashSet<string>();
            var pending = new List<PluginInfo>(found);
            while (pending.Count > 0)
            {
                // Dependencies among the found plugins load first; a cycle falls back to file order.
                var next = pending.FirstOrDefault(p => p.Dependencies.All(d => !known.Contains(d.DependencyGUID) || done.Contains(d.DependencyGUID))) ?? pending[0];
                pending.Remove(next);
                done.Add(next.Metadata.GUID);
                if (Plugins.ContainsKey(next.Metadata.GUID)) { log.LogWarning($"Skipping [{next}] because a plugin with GUID {next.Metadata.GUID} is already loaded"); continue; }
                var missing = next.Dependencies.Select(d => d.DependencyGUID).Where(g => !present.Contains(g)).ToArray();
                if (missing.Length > 0) { log.LogError($"Could not load [{next}] because it has missing dependencies: {string.Join(", ", missing)}"); continue; }
                log.LogInfo($"Loading [{next}]");
                BaseUnityPlugin.Loading = next;
                try
                {
                    ManagerObject.AddComponent(next.Type);
                    Plugins[next.Metadata.GUID] = next;
                    present.Add(next.Metadata.GUID);
                }
                catch (Exception e) { log.LogError($"Error loading [{next}] : {(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e)}"); }
                finally { BaseUnityPlugin.Loading = null; }
            }
            log.LogMessage("Chainloader startup complete");
        }

        // Destroys the manager, so every plugin's OnDestroy runs.
        public static void Quit()
        {
            if (ManagerObject is null) return;
            UnityEngine.Object.DestroyImmediate(ManagerObject);
            ManagerObject = null;
            Plugins.Clear();
        }
    }
}

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }
        public void Log(LogLevel level, object data) => Console.Out.WriteLine($"[{level,-7}:{SourceName}] {data}");
        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            Check(section, nameof(section)); Check(key, nameof(key));
            Section = section; Key = key;
        }
        static void Check(string s, string what)
        {
            if (s == null) throw new ArgumentNullException(what);
            if (s != s.Trim() || s.IndexOfAny(new[] { '=', '\n', '\t', '\\', '"', '\'', '[', ']' }) >= 0)
                throw new ArgumentException($"Invalid config {what} \"{s}\": no leading/trailing spaces, no = \\n \\t \\ \" ' [ ]", what);
        }
        public string Section { get; }
        public string Key { get; }
        public bool Equals(ConfigDefinition o) => !(o is null) && Section == o.Section && Key == o.Key;
        public override bool Equals(object o) => Equals(o as ConfigDefinition);
        public override int GetHashCode() => (Section.GetHashCode() * 397) ^ Key.GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, params object[] tags) { Description = description ?? ""; Tags = tags ?? new object[0]; }
        public string Description { get; }
        public object[] Tags { get; }
        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }

    public abstract class ConfigEntryBase
    {
        protected internal ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file; Definition = definition; SettingType = settingType; DefaultValue = defaultValue; Description = description ?? ConfigDescription.Empty;
        }
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }
        public string GetSerializedValue() => ConfigConvert.ToText(BoxedValue, SettingType);

        // Keeps the current value when the text does not parse.
        public void SetSerializedValue(string value)
        {
            if (ConfigConvert.TryParse(value, SettingType, out object v)) BoxedValue = v;
            else ConfigFile.log.LogWarning($"Config value of setting \"{Definition}\" could not be parsed and will be ignored. Value: {value}");
        }
        internal abstract void SetQuiet(object v);

        internal void WriteDescription(TextWriter w)
        {
            if (!string.IsNullOrEmpty(Description.Description)) w.WriteLine("## " + Description.Description.Replace("\n", "\n## "));
            w.WriteLine("# Setting type: " + SettingType.Name);
            w.WriteLine("# Default value: " + ConfigConvert.ToText(DefaultValue, SettingType));
            if (SettingType.IsEnum) w.WriteLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(SettingType)));
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;
        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description) { value = defaultValue; }
        public event EventHandler SettingChanged;
        public new T DefaultValue => (T)base.DefaultValue;
        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged();
            }
        }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
        internal override void SetQuiet(object v) => value = (T)v;
        public override string ToString() => $"{Definition} = {GetSerializedValue()}";
    }

    public class ConfigFile
    {
        internal static readonly ManualLogSource log = new ManualLogSource("BepInEx");
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        readonly Dictionary<ConfigDefinition, string> orphans = new Dictionary<ConfigDefinition, string>();
        readonly List<ConfigDefinition> order = new List<ConfigDefinition>();
        readonly BepInPlugin owner;
        readonly object io = new object();
        bool reloading;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public IDictionary<ConfigDefinition, string> OrphanedEntries => orphans;
        public IEnumerable<ConfigDefinition> Keys => entries.Keys;
        public ConfigEntryBase this[ConfigDefinition key] => entries[key];
        public ConfigEntryBase this[string section, string key] => entries[new ConfigDefinition(section, key)];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
            => Bind(new ConfigDefinition(section, key), defaultValue, configDescription);
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!ConfigConvert.CanConvert(typeof(T))) throw new ArgumentException($"Type {typeof(T)} is not supported by the config system");
            lock (io)
            {
                if (entries.TryGetValue(configDefinition, out var old))
                    return old as ConfigEntry<T> ?? throw new ArgumentException($"{configDefinition} is already bound with type {old.SettingType.Name}");
                var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
                if (orphans.TryGetValue(configDefinition, out string text))
                {
                    if (ConfigConvert.TryParse(text, typeof(T), out object v)) entry.SetQuiet(v);
                    else log.LogWarning($"Config value of setting \"{configDefinition}\" could not be parsed and will be ignored. Value: {text}");
                    orphans.Remove(configDefinition);
                }
                entries[configDefinition] = entry;
                if (!order.Contains(configDefinition)) order.Add(configDefinition);
                if (SaveOnConfigSet) Save();
                return entry;
            }
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            lock (io) { entries.TryGetValue(new ConfigDefinition(section, key), out var e); entry = e as ConfigEntry<T>; return entry != null; }
        }

        // Reads the file: bound entries take its values, unknown ones are kept as orphans.
        public void Reload()
        {
            lock (io)
            {
                if (!File.Exists(ConfigFilePath)) return;
                orphans.Clear();
                string section = "";
                reloading = true;
                try
                {
                    foreach (var raw in File.ReadAllLines(ConfigFilePath))
                    {
                        string line = raw.Trim();
                        if (line.Length == 0 || line.StartsWith("#")) continue;
                        if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                        int eq = line.IndexOf('=');
                        if (eq < 0) continue;
                        string key = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim();
                        ConfigDefinition def;
                        try { def = new ConfigDefinition(section, key); } catch (ArgumentException) { continue; }
                        if (entries.TryGetValue(def, out var entry)) entry.SetSerializedValue(value);
                        else { orphans[def] = value; if (!order.Contains(def)) order.Add(def); }
                    }
                }
                finally { reloading = false; }
            }
        }

        public void Save()
        {
            lock (io)
            {
                string dir = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                var w = new StringWriter { NewLine = "\n" };
                if (owner != null)
                {
                    w.WriteLine($"## Settings file was created by plugin {owner.Name} v{owner.Version}");
                    w.WriteLine($"## Plugin GUID: {owner.GUID}");
                }
                var all = order.Where(d => entries.ContainsKey(d) || orphans.ContainsKey(d));
                foreach (var group in all.GroupBy(d => d.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
                {
                    w.WriteLine();
                    w.WriteLine($"[{group.Key}]");
                    foreach (var def in group)
                    {
                        w.WriteLine();
                        if (entries.TryGetValue(def, out var e)) { e.WriteDescription(w); w.WriteLine($"{def.Key} = {e.GetSerializedValue()}"); }
                        else w.WriteLine($"{def.Key} = {orphans[def]}");
                    }
                }
                File.WriteAllText(ConfigFilePath, w.ToString(), new UTF8Encoding(false));
            }
        }

        internal void OnSettingChanged() { if (SaveOnConfigSet && !reloading) Save(); }
    }

    // BepInEx's text forms of setting values.
    internal static class ConfigConvert
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        internal static bool CanConvert(Type t) => t == typeof(string) || t == typeof(bool) || t.IsEnum || t.IsPrimitive || t == typeof(decimal);

        internal static string ToText(object v, Type t)
        {
            if (v == null) return "";
            if (v is bool b) return b ? "true" : "false";
            if (v is float f) return f.ToString("R", Inv);
            if (v is double d) return d.ToString("R", Inv);
            return Convert.ToString(v, Inv);
        }

        internal static bool TryParse(string s, Type t, out object v)
        {
            v = null;
            try
            {
                if (t == typeof(string)) v = s;
                else if (t == typeof(bool)) { if (!bool.TryParse(s, out bool b)) return false; v = b; }
                else if (t == typeof(float)) { if (!float.TryParse(s, NumberStyles.Float, Inv, out float f)) return false; v = f; }
                else if (t == typeof(double)) { if (!double.TryParse(s, NumberStyles.Float, Inv, out double d)) return false; v = d; }
                else if (t.IsEnum) v = Enum.Parse(t, s, true);
                else v = Convert.ChangeType(s, t, Inv);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException) { return false; }
        }
    }
}
