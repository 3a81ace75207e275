/*
 * Has the same three fields as ContagemEstoqueRetornoSincronizacao, but cd_contagem_estoque is
 * read and written through NullIntConverter.
 */
using GardaRen.Core.Helpers;
using Newtonsoft.Json;

namespace GardaRen.Core
{
    public class ContagemEstoqueUpdateSincronizacao
    {
        [JsonConverter(typeof(NullIntConverter))]
        public int cd_contagem_estoque { get; set; }
        public int cd_produto { get; set; }
        public decimal quantidade { get; set; }
    }
}
