using System;
using System.Linq;

namespace GardaRen.Core.Helpers
{
    public static class Commons
    {
        private const string Caracteres = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>
        /// Draws from 36 symbols. A length of 0 gives an empty string, and a negative length
        /// throws.
        /// </summary>
        public static string RandomString(int length)
        {
            return new string(Enumerable.Range(0, length).Select(_ => Caracteres[Random.Shared.Next(Caracteres.Length)]).ToArray());
        }

        // Verdadeiro quando a versão mínima exigida é maior que a versão atual ("1.2.0.1904").
        public static bool VerificaVersaoMaior(string versaoAtual, string versaoMinima)
        {
            // With no minimum version set, the app is never treated as outdated.
            if (string.IsNullOrWhiteSpace(versaoMinima))
            {
                return false;
            }

            var atual = Partes(versaoAtual);
            var minima = Partes(versaoMinima);
            // Missing parts count as 0, so "1.2" equals "1.2.0". The first differing part decides,
            // so "1.10" is above "1.9".
            for (var i = 0; i < Math.Max(atual.Length, minima.Length); i++)
            {
                var a = i < atual.Length ? atual[i] : 0;
                var m = i < minima.Length ? minima[i] : 0;
                if (a != m)
                {
                    return m > a;
                }
            }
            return false;
        }

        // Percentual do valor bruto de um item que cabe no limite de desconto restante: o limite truncado ao centavo e o
        // percentual truncado, para o desconto arredondado do item não passar do limite (zero sem limite restante).
        public static decimal PercentualDisponivel(decimal limiteRestante, decimal valorBruto)
        {
            // Example: a limit of 10.456 and a gross value of 300 give 10.45 / 300 * 100 = 3.4833,
            // kept as 3.483. A positive limit with a gross value of 0 throws on the division.
            return limiteRestante > 0 ? Math.Round(Math.Round(limiteRestante, 2, MidpointRounding.ToZero) / valorBruto * 100, 3, MidpointRounding.ToZero) : 0m;
        }

        private static int[] Partes(string versao)
        {
            // A null version or a non-numeric part reads as 0.
            return (versao ?? string.Empty).Split('.')
                .Select(s => int.TryParse(s.Trim(), out var n) ? n : 0)
                .ToArray();
        }
    }
}
