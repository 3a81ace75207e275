/*
 * Persisted user settings, read and written through the Plugin.Settings store so they survive
 * restarts. Each property uses its own name as the storage key and stores a string. The user
 * fields default to an empty string and TipoPedido to "0", so a fresh install reads those until
 * something is saved.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace GardaRen.Core.Helpers
{
    public static class Settings
    {
        private static ISettings AppSettings => CrossSettings.Current;

        public static string CodigoUsuario
        {
            get => AppSettings.GetValueOrDefault(nameof(CodigoUsuario), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(CodigoUsuario), value);
        }

        public static string NomeUsuario
        {
            get => AppSettings.GetValueOrDefault(nameof(NomeUsuario), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(NomeUsuario), value);
        }

        public static string SenhaUsuario
        {
            get => AppSettings.GetValueOrDefault(nameof(SenhaUsuario), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(SenhaUsuario), value);
        }

        public static string TipoPedido
        {
            get => AppSettings.GetValueOrDefault(nameof(TipoPedido), "0");
            set => AppSettings.AddOrUpdateValue(nameof(TipoPedido), value);
        }
    }
}
