// Stand-in for the BepInEx mod loader (it can't run here): settings bound to a .cfg file. A value
// already in the file wins over the default, and the file is written back with every bound
// setting, so a user edits it between runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace BepInEx.Configuration {
    public class ConfigFile {
        readonly string m_path;
        readonly Dictionary<string, string> m_fromFile = new Dictionary<string, string>();
        readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();

        public ConfigFile (string path) {
            m_path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path)) {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) m_fromFile[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T> (string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Binding the same section and key twice adds a second entry here, and Save writes both.
        /// BepInEx instead hands back the entry already bound for that key.
        /// </summary>
        public ConfigEntry<T> Bind<T> (string section, string key, T defaultValue, ConfigDescription configDescription) {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (m_fromFile.TryGetValue(section + "." + key, out string text)) entry.SetSerializedValue(text);
            m_entries.Add(entry);
            Save();
            return entry;
        }

        /// Writes every bound setting, grouped by section, with its description and default.
        public void Save () {
            var sections = new List<string>();
            foreach (ConfigEntryBase e in m_entries)
                if (!sections.Contains(e.Section)) sections.Add(e.Section);
            var text = new StringBuilder();
            foreach (string section in sections) {
                text.AppendLine("[" + section + "]").AppendLine();
                foreach (ConfigEntryBase e in m_entries) {
                    if (e.Section != section) continue;
                    text.AppendLine("## " + e.Description.Description);
                    text.AppendLine("# Default value: " + ConfigEntryBase.Serialize(e.DefaultValue));
                    if (e.Description.AcceptableValues != null) text.AppendLine("# " + e.Description.AcceptableValues.ToDescriptionString());
                    text.AppendLine(e.Key + " = " + ConfigEntryBase.Serialize(e.BoxedValue)).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_path));
            File.WriteAllText(m_path, text.ToString());
        }
    }

    public abstract class ConfigEntryBase {
        protected ConfigEntryBase (ConfigFile configFile, string section, string key, object defaultValue, ConfigDescription description) {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }

        internal static string Serialize (object value) =>
            value is bool ? value.ToString().ToLowerInvariant() : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// A value that can't be read as the setting's type leaves the setting as it is.
        public void SetSerializedValue (string text) {
            // Only FormatException is swallowed here, so other conversion failures propagate out
            // of Bind, such as text for an enum setting, which Convert.ChangeType can't make from
            // a string. BepInEx converts enums and catches any failure, logs a warning and keeps
            // the value.
            try {
                BoxedValue = Convert.ChangeType(text, DefaultValue.GetType(), CultureInfo.InvariantCulture);
            } catch (FormatException) { }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase {
        T m_value;

        internal ConfigEntry (ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description)
            : base(configFile, section, key, defaultValue, description) {
            m_value = defaultValue;
        }

        public event EventHandler SettingChanged;

        /// Clamped into the acceptable range; a change is saved and raises SettingChanged.
        public T Value {
            get => m_value;
            set {
                if (Description.AcceptableValues != null) value = (T)Description.AcceptableValues.Clamp(value);
                if (Equals(value, m_value)) return;
                m_value = value;
                ConfigFile.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public class ConfigDescription {
        public ConfigDescription (string description, AcceptableValueBase acceptableValues = null) {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase {
        public abstract object Clamp (object value);
        public abstract string ToDescriptionString ();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable {
        public AcceptableValueRange (T minValue, T maxValue) {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp (object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        public override string ToDescriptionString () =>
            "Acceptable value range: From " + ConfigEntryBase.Serialize(MinValue) + " to " + ConfigEntryBase.Serialize(MaxValue);
    }
}
