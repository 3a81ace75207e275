/*
 * Holds a movement type stored in the TipoMovimento table, along with a snake_case id class used
 * for sync.
 */
using System;
using Newtonsoft.Json;
using GardaRen.Core.Helpers;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("TipoMovimento")]
    public class TipoMovimento
    {
        /// <summary>
        /// Model codes for CdModelo: 55 is NF-e and 65 is NFC-e, the Brazilian fiscal document
        /// models.
        /// </summary>
        public const int ModeloNfe = 55;
        public const int ModeloNfce = 65;

        [PrimaryKey]
        public int CdTipoMovimento { get; set; }
        public string Descricao { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int CdModelo { get; set; }

        [Ignore]
        public Action<TipoMovimento> CallbackEstorno { get; set; }
    }

    public class TipoMovimentoIdSincronizacao
    {
        public int cd_tipo_movimento { get; set; }
    }
}
