/*
 * Holds a price table stored under an auto-incremented internal key, which is separate from the
 * CdTabelaPreco value it also carries.
 */
using Newtonsoft.Json;
using GardaRen.Core.Helpers;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("TabelaPreco")]
    public class TabelaPreco
    {
        [PrimaryKey, AutoIncrement]
        public int CdTabelaPrecoInterno { get; set; }
        public bool Inativo { get; set; }
        public string Descricao { get; set; }
        public int CdTabelaPreco { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int CdGrupoTabelaPreco { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int CdGrupoProduto { get; set; }
        public decimal IndicePrecoProduto { get; set; }
        public decimal IndiceComissao { get; set; }
        public bool AplicarIndiceLucro { get; set; }

        /// <summary>
        /// Shows the multiplier as a signed percentage: 1.15 gives "+15.00%" and 0.90 gives
        /// "-10.00%", where the minus sign comes from the number itself. The decimal separator is
        /// the current culture's.
        /// </summary>
        [Ignore]
        public string PercentualPreco
        {
            get
            {
                string mais = IndicePrecoProduto > 1 ? "+" : "";
                return string.Format("{0}{1}%", mais, (IndicePrecoProduto - 1) * 100);
            }
        }
    }
}
