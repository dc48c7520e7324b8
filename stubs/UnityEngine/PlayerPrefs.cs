// Stand-in for UnityEngine.PlayerPrefs: kept in the file where Unity's Linux player keeps them, written on each change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        static Dictionary<string, (string type, string value)> prefs;

        internal static string FilePath
        {
            get
            {
                var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(config))
                    config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                return Path.Combine(config, "unity3d", Application.companyName, Application.productName, "prefs");
            }
        }

        static Dictionary<string, (string type, string value)> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, (string, string)>();
                if (File.Exists(FilePath))
                    foreach (var e in XDocument.Load(FilePath).Root.Elements("pref"))
                        prefs[(string)e.Attribute("name")] = ((string)e.Attribute("type"), e.Value);
                return prefs;
            }
        }

        // Forgets what was read, so the next call reads the file again (a new run of the player).
        internal static void Reload() => prefs = null;

        /// <summary>
        /// Unity keeps set values in memory and writes them to disk only on Save or when the
        /// application quits, but this stub rewrites the whole file on every set.
        /// </summary>
        static void Set(string key, string type, string value)
        {
            Prefs[key] = (type, value);
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            new XDocument(new XElement("unity_prefs", new XAttribute("version_major", 1), new XAttribute("version_minor", 1),
                Prefs.Select(p => new XElement("pref", new XAttribute("name", p.Key), new XAttribute("type", p.Value.type), p.Value.value))))
                .Save(FilePath);
        }

        public static bool HasKey(string key) => Prefs.ContainsKey(key);

        public static void SetString(string key, string value)
            => Set(key, "string", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value ?? "")));

        public static string GetString(string key, string defaultValue)
            => Prefs.TryGetValue(key, out var p) && p.type == "string"
                ? System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(p.value)) : defaultValue;

        public static void SetInt(string key, int value) => Set(key, "int", value.ToString());

        public static int GetInt(string key, int defaultValue)
            => Prefs.TryGetValue(key, out var p) && p.type == "int" ? int.Parse(p.value) : defaultValue;
    }
}
