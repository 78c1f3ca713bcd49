// Stand-in for the settings package (Xam.Plugins.Settings), which the registry does not serve: the members
// the app calls. Keys and values are kept in one file, settings.txt, in the app's data folder (the
// PELVOTIA_DATA environment variable, else the user's local application data folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);

        int GetValueOrDefault(string key, int defaultValue);

        bool AddOrUpdateValue(string key, string value);

        bool AddOrUpdateValue(string key, int value);

        bool Contains(string key);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        private static readonly Lazy<ISettings> current = new Lazy<ISettings>(() => new FileSettings());

        public static ISettings Current => current.Value;
    }

    /// <summary>
    /// One line a key: the key and the value, escaped, separated by '='.
    /// </summary>
    internal class FileSettings : ISettings
    {
        private readonly object fileLock = new object();

        private static string FilePath
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("PELVOTIA_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PelvoTia");
                return Path.Combine(folder, "settings.txt");
            }
        }

        /// <summary>
        /// Every read and every AddOrUpdateValue reloads the whole settings.txt, and every write
        /// rewrites it, so nothing is cached between calls. The real plugin keeps its values in the
        /// platform's preference store instead.
        /// </summary>
        private Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(FilePath))
            {
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int i = line.IndexOf('=');
                    if (i > 0)
                        values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
                }
            }
            return values;
        }

        private bool Update(string key, string value)
        {
            lock (fileLock)
            {
                Dictionary<string, string> values = Load();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, values.Select(v => Uri.EscapeDataString(v.Key) + "=" + Uri.EscapeDataString(v.Value)));
                return true;
            }
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            lock (fileLock)
                return Load().TryGetValue(key, out string value) ? value : defaultValue;
        }

        public int GetValueOrDefault(string key, int defaultValue)
        {
            return int.TryParse(GetValueOrDefault(key, (string)null), out int value) ? value : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value) => Update(key, value ?? string.Empty);

        public bool AddOrUpdateValue(string key, int value) => Update(key, value.ToString());

        public bool Contains(string key)
        {
            lock (fileLock)
                return Load().ContainsKey(key);
        }
    }
}
