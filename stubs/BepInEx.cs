// Stand-in for the BepInEx mod loader's plug-in API (namespaces BepInEx and BepInEx.Configuration):
// the plug-in attributes, BaseUnityPlugin and a small .cfg reader with bound, live entries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }

        /// <summary>
        /// Name and Version are dropped in this stub, unlike BepInEx, which keeps them as
        /// properties of the attribute.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        /// <summary>
        /// The process name is ignored here, whereas BepInEx stores it and loads the plug-in only
        /// into a matching process.
        /// </summary>
        public BepInProcess(string ProcessName)
        {
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>BepInEx/config/&lt;GUID&gt;.cfg under the working folder.</summary>
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", guid + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();

        private readonly string path;
        // What the file gave when last read: at start and on each Reload.
        private Dictionary<(string, string), string> values;

        public ConfigFile(string configPath)
        {
            path = configPath;
            values = Read();
        }

        /// <summary>
        /// Unlike BepInEx, this Bind never writes the file with defaults, and binding the same
        /// section and key again replaces the entry instead of returning the one already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var entry = new ConfigEntry<T>(defaultValue, configDescription);
            entries[(section, key)] = entry;
            if (values.TryGetValue((section, key), out string text))
                entry.SetSerializedValue(text);
            return entry;
        }

        /// <summary>Reads the file again and sets each bound entry it gives a value for.</summary>
        public void Reload()
        {
            values = Read();
            foreach (KeyValuePair<(string, string), string> value in values)
            {
                if (entries.TryGetValue(value.Key, out ConfigEntryBase entry))
                    entry.SetSerializedValue(value.Value);
            }
        }

        private Dictionary<(string, string), string> Read()
        {
            var values = new Dictionary<(string, string), string>();
            if (!File.Exists(path))
                return values;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (eq > 0 && !line.StartsWith("#"))
                    values[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
            return values;
        }
    }

    public abstract class ConfigEntryBase
    {
        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly AcceptableValueRange<T> range;
        private T value;

        public event EventHandler SettingChanged;

        internal ConfigEntry(T defaultValue, ConfigDescription description)
        {
            range = description?.AcceptableValues as AcceptableValueRange<T>;
            value = Clamp(defaultValue);
        }

        public T Value
        {
            get => value;
            set
            {
                value = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                    return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private T Clamp(T newValue) => range != null ? range.Clamp(newValue) : newValue;

        /// <summary>Values are text: enum and key names, true/false, numbers.</summary>
        public override void SetSerializedValue(string text)
        {
            // Only a single key name is parsed for a shortcut here, whereas BepInEx also reads
            // modifier keys joined with +.
            if (typeof(T) == typeof(KeyboardShortcut))
                Value = (T)(object)new KeyboardShortcut(Enum.Parse<KeyCode>(text, true));
            else if (typeof(T).IsEnum)
                Value = (T)Enum.Parse(typeof(T), text, true);
            else
                Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class ConfigDescription
    {
        /// <summary>The text is for the settings file, which this stand-in does not write.</summary>
        public object AcceptableValues { get; }

        public ConfigDescription(string description, object acceptableValues = null) => AcceptableValues = acceptableValues;
    }

    public class AcceptableValueRange<T>
    {
        private readonly T min;
        private readonly T max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            min = minValue;
            max = maxValue;
        }

        public T Clamp(T value) =>
            Comparer<T>.Default.Compare(value, min) < 0 ? min : Comparer<T>.Default.Compare(value, max) > 0 ? max : value;
    }

    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }

        public KeyboardShortcut(KeyCode mainKey) => MainKey = mainKey;

        public bool IsPressed() => Input.GetKey(MainKey);

        /// <summary>True only on the frame the key is released.</summary>
        public bool IsUp() => Input.GetKeyUp(MainKey);
    }
}
