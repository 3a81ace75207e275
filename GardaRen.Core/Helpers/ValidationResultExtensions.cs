/*
 * Turns an MvvmValidation result into an ObservableDictionary keyed by each error's target as
 * text, with a null target under the empty-string key. When one target has several errors, only
 * the first in ErrorList is kept.
 */
using MvvmValidation;

namespace GardaRen.Core.Helpers
{
    public static class ValidationResultExtensions
    {
        // Primeira mensagem de erro de cada propriedade validada.
        public static ObservableDictionary<string, string> AsObservableDictionary(this ValidationResult result)
        {
            var erros = new ObservableDictionary<string, string>();
            foreach (var erro in result.ErrorList)
            {
                var chave = erro.Target?.ToString() ?? string.Empty;
                if (!erros.ContainsKey(chave))
                {
                    erros.Add(chave, erro.ErrorText);
                }
            }
            return erros;
        }
    }
}
