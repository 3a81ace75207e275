/*
 * Checks CPF and CNPJ numbers: the text is reduced to digits, wrong lengths and repeated digits
 * are rejected, and both check digits are recomputed by mod 11 and compared.
 */
using System.Linq;

namespace GardaRen.Core.Helpers
{
    // Dígitos verificadores de CPF e CNPJ (aceita com ou sem pontuação).
    public static class Validacao
    {
        public static bool IsValidCpf(string cpf)
        {
            var d = Digitos(cpf);
            if (d.Length != 11 || d.Distinct().Count() == 1)
            {
                return false;
            }
            return d[9] == Digito(d, 9, new[] { 10, 9, 8, 7, 6, 5, 4, 3, 2 })
                && d[10] == Digito(d, 10, new[] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 });
        }

        public static bool IsValidCnpj(string cnpj)
        {
            var d = Digitos(cnpj);
            if (d.Length != 14 || d.Distinct().Count() == 1)
            {
                return false;
            }
            return d[12] == Digito(d, 12, new[] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 })
                && d[13] == Digito(d, 13, new[] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 });
        }

        private static int[] Digitos(string texto)
        {
            texto = texto ?? string.Empty;
            // Any character other than a digit, dot, dash, slash or space yields an empty array,
            // which then fails the length check.
            if (texto.Any(c => !char.IsDigit(c) && ".-/ ".IndexOf(c) < 0))
            {
                return new int[0];
            }
            return texto.Where(char.IsDigit).Select(c => c - '0').ToArray();
        }

        private static int Digito(int[] d, int quantidade, int[] pesos)
        {
            // For CPF 123.456.789 the first sum is 210, remainder 1, so the digit is 0; the second
            // sum including that 0 is 255, remainder 2, giving 9, so 123.456.789-09 passes.
            var resto = Enumerable.Range(0, quantidade).Sum(i => d[i] * pesos[i]) % 11;
            return resto < 2 ? 0 : 11 - resto;
        }
    }
}
