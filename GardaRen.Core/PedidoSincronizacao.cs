/*
 * Data shape for an order exchanged as JSON during synchronization, with snake_case properties
 * named after the payload fields. Newtonsoft.Json binds each property by name. The int fields
 * tagged with NullIntConverter are read and written through that converter rather than the default
 * int handling, while nr_pedido, cd_pessoa, situacao and cd_empresa use plain int conversion. The
 * type holds no logic, so any rule on these values lives in the code that fills or reads it.
 */
using System;
using Newtonsoft.Json;
using GardaRen.Core.Helpers;

namespace GardaRen.Core
{
    /// <summary>
    /// Totals are kept as separate decimals for products, accompaniments, item discounts, order
    /// discount, surcharge and freight, and nothing here ties vl_pedido to them, so callers must
    /// keep them consistent.
    /// </summary>
    public class PedidoSincronizacao
    {
        public int nr_pedido { get; set; }

        public DateTime dt_emissao { get; set; }

        public int cd_pessoa { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_condicao { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_forma_pagto { get; set; }

        public int situacao { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int nr_comanda { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int nr_mesa { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int nr_pratos { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int nr_copos { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_tablet { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_movimento_tablet { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_tabela_preco { get; set; }

        public decimal vl_pedido { get; set; }

        public decimal vl_produtos { get; set; }

        public decimal vl_acompanhamentos { get; set; }

        public decimal vl_desconto_itens { get; set; }

        public string observacao { get; set; }

        public string nome_pessoa { get; set; }

        public decimal vl_desconto { get; set; }

        public decimal vl_acrescimo { get; set; }

        public decimal vl_frete { get; set; }

        public int cd_empresa { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_funcionario { get; set; }

        /// <summary>
        /// dt_entrega and dh_ult_alteracao are nullable, so a JSON null stays null, while
        /// dt_emissao needs a value.
        /// </summary>
        public DateTime? dt_entrega { get; set; }

        public DateTime? dh_ult_alteracao { get; set; }

        public String hora_entrega { get; set; }

        public Boolean pedido_android { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_ambiente { get; set; }

        public string descricao_copos { get; set; }

        public string id_pedido_externo { get; set; }
    }
}
