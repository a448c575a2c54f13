// Stand-in for Xam.Plugins.Settings (not served here): CrossSettings.Current with the members that
// Helpers/Settings.cs calls. Values are kept in a file, as Android keeps its preferences, so that
// they survive a restart.
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> current = new Lazy<ISettings>(() => new FileSettings(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            Assembly.GetEntryAssembly()?.GetName().Name ?? "app", "settings.txt")));

        public static ISettings Current => current.Value;
    }

    /// <summary>
    /// One "key=value" line a setting, read on every get and written on every change.
    /// </summary>
    class FileSettings : ISettings
    {
        readonly string path;

        public FileSettings(string path)
        {
            this.path = path;
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (this)
            {
                return Read().TryGetValue(key, out string value)
                    ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture)
                    : defaultValue;
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (this)
            {
                Dictionary<string, string> values = Read();
                values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllLines(path, values.Select(pair => pair.Key + "=" + pair.Value));
                return true;
            }
        }

        Dictionary<string, string> Read()
        {
            return File.Exists(path)
                ? File.ReadAllLines(path).Select(line => line.Split(new[] { '=' }, 2)).ToDictionary(pair => pair[0], pair => pair[1])
                : new Dictionary<string, string>();
        }
    }
}

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);

        bool AddOrUpdateValue<T>(string key, T value);
    }
}
