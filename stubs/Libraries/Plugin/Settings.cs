// Stand-in for Plugin.Settings (Xam.Plugins.Settings): key/value settings kept in a JSON file, read and written on
// every call so a restart sees the saved values. The app's start points CrossSettings.Arquivo at its data folder.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, bool value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        /// <summary>
        /// Xam.Plugins.Settings has no file path setting: it keeps values in the platform's
        /// preference store, such as SharedPreferences on Android. Here every value is stored as
        /// JSON text under its key in this one file, so where Arquivo points decides which values a
        /// run sees.
        /// </summary>
        public static string Arquivo { get; set; } = Path.Combine(AppContext.BaseDirectory, "settings.json");

        public static ISettings Current { get; } = new SettingsImplementation();
    }

    public class SettingsImplementation : ISettings
    {
        private static readonly object _trava = new object();

        public string GetValueOrDefault(string key, string defaultValue) => Ler(key, defaultValue);

        public int GetValueOrDefault(string key, int defaultValue) => Ler(key, defaultValue);

        public bool GetValueOrDefault(string key, bool defaultValue) => Ler(key, defaultValue);

        public bool AddOrUpdateValue(string key, string value) => Gravar(key, value);

        public bool AddOrUpdateValue(string key, int value) => Gravar(key, value);

        public bool AddOrUpdateValue(string key, bool value) => Gravar(key, value);

        private static T Ler<T>(string key, T padrao)
        {
            lock (_trava)
            {
                var valores = Carregar();
                return valores.TryGetValue(key, out var texto) && texto != null ? JsonConvert.DeserializeObject<T>(texto) : padrao;
            }
        }

        private static bool Gravar<T>(string key, T valor)
        {
            lock (_trava)
            {
                var valores = Carregar();
                valores[key] = JsonConvert.SerializeObject(valor);
                var pasta = Path.GetDirectoryName(CrossSettings.Arquivo);
                if (!string.IsNullOrEmpty(pasta))
                {
                    Directory.CreateDirectory(pasta);
                }
                File.WriteAllText(CrossSettings.Arquivo, JsonConvert.SerializeObject(valores, Formatting.Indented));
                return true;
            }
        }

        private static Dictionary<string, string> Carregar()
        {
            if (!File.Exists(CrossSettings.Arquivo))
            {
                return new Dictionary<string, string>();
            }
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(CrossSettings.Arquivo))
                ?? new Dictionary<string, string>();
        }
    }
}
