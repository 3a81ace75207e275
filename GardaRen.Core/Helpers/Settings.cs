/*
 * Keeps the signed-in user's code, name, password digest and order type in the platform settings
 * store from CrossSettings.Current, each under its own property name as key. The password setter
 * stores a salted PBKDF2 digest instead of the text, and SenhaConfere recomputes that digest with
 * the stored salt to check a typed password.
 */
using System;
using System.Security.Cryptography;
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

        // Guarda só o resumo da senha (PBKDF2 com sal), conferido por SenhaConfere
        public static string SenhaUsuario
        {
            get => AppSettings.GetValueOrDefault(nameof(SenhaUsuario), string.Empty);
            // Each assignment draws a new 16-byte salt, so setting the same password twice stores
            // two different strings. A null value is passed on as null.
            set => AppSettings.AddOrUpdateValue(nameof(SenhaUsuario), value == null ? null : Resumo(value, RandomNumberGenerator.GetBytes(16)));
        }

        public static bool SenhaConfere(string senha)
        {
            // Uma senha gravada antes, sem resumo, não confere: o vendedor entra de novo uma vez
            var partes = SenhaUsuario.Split(':');
            // The stored value must have exactly two parts around the colon, and the first part
            // must decode to 16 bytes. An empty setting splits into one part and fails. A salt
            // that decodes to more than 16 bytes makes TryFromBase64String return false.
            var sal = new byte[16];
            return senha != null && partes.Length == 2 && Convert.TryFromBase64String(partes[0], sal, out int tamanho) && tamanho == 16
                && Resumo(senha, sal) == SenhaUsuario;
        }

        private static string Resumo(string senha, byte[] sal)
        {
            // The result is the Base64 of the 16-byte salt (24 characters), a colon, then the
            // Base64 of a 32-byte SHA-256 PBKDF2 output at 100000 iterations (44 characters).
            return Convert.ToBase64String(sal) + ":" + Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(senha, sal, 100000, HashAlgorithmName.SHA256, 32));
        }

        public static string TipoPedido
        {
            get => AppSettings.GetValueOrDefault(nameof(TipoPedido), "0");
            set => AppSettings.AddOrUpdateValue(nameof(TipoPedido), value);
        }
    }
}
