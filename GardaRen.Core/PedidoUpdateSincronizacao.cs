/*
 * Narrower JSON shape for updating an existing order during synchronization. It carries
 * identification, table and headcount data, the observation and the monetary totals, but no
 * payment, price-table or delivery fields. Properties bind to JSON by name through
 * Newtonsoft.Json, and the int fields tagged with NullIntConverter are handled by that converter.
 */
using System;
using Newtonsoft.Json;
using GardaRen.Core.Helpers;

namespace GardaRen.Core
{
    public class PedidoUpdateSincronizacao
    {
        /// <summary>
        /// cd_pedido goes through the converter, while nr_pedido uses plain int conversion.
        /// </summary>
        [JsonConverter(typeof(NullIntConverter))]
        public int cd_pedido { get; set; }

        public int nr_pedido { get; set; }

        public DateTime dt_emissao { get; set; }

        public DateTime? dh_ult_alteracao { get; set; }

        public int cd_pessoa { get; set; }

        public string nome_pessoa { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int nr_comanda { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int nr_mesa { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int nr_pratos { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int nr_copos { get; set; }

        public string observacao { get; set; }

        public decimal vl_pedido { get; set; }

        public decimal vl_produtos { get; set; }

        public decimal vl_acompanhamentos { get; set; }

        public decimal vl_desconto_itens { get; set; }

        public decimal vl_desconto { get; set; }

        public int cd_empresa { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_funcionario { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_ambiente { get; set; }

        /// <summary>
        /// cd_funcionario_exclusao appears only in this update shape, and like the other tagged ids
        /// it goes through NullIntConverter.
        /// </summary>
        [JsonConverter(typeof(NullIntConverter))]
        public int cd_funcionario_exclusao { get; set; }

        public string descricao_copos { get; set; }
    }
}
