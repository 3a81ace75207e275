/*
 * A JSON shape for one item row keyed by cd_itens_pedido under cd_pedido. It shares most fields
 * with ItemPedidoSincronizacao but has no cd_tabela_preco_produto or descricao_produto_alterada,
 * and it adds cd_funcionario_exclusao. A block of DefaultValueHandling.Ignore members is left out
 * of the serialized JSON whenever each holds its type's default: null for strings, 0 for numbers
 * and false for bools. Alocado and Alterado are JsonIgnore flags for in-memory use only.
 */
using GardaRen.Core.Helpers;
using GardaRen.Core.Services;
using Newtonsoft.Json;
using System;

namespace GardaRen.Core
{
    public class ItemPedidoRetornoSincronizacao
    {
        public int cd_itens_pedido { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_pedido { get; set; }

        public int cd_produto { get; set; }
        public decimal quantidade { get; set; }
        /// <summary>
        /// Settable here, unlike in ItemPedidoSincronizacao where it mirrors quantidade, so after
        /// reading it can differ from quantidade.
        /// </summary>
        public decimal quantidade_saldo { get; set; }
        public decimal pr_unitario { get; set; }
        public decimal vl_produto { get; set; }
        public decimal vl_acompanhamentos { get; set; }
        public decimal perc_desc { get; set; }
        public string observacao { get; set; }
        public string modo_preparo { get; set; }
        public string texto_acompanhamentos { get; set; }
        public decimal vl_desconto { get; set; }
        /// <summary>
        /// Getter-only, so it is written as true on every row and any incoming value is skipped.
        /// </summary>
        public bool origem_tablet => true;

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_tablet { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_movimento_tablet { get; set; }

        public DateTime dh_ult_alteracao { get; set; }
        public int? cd_funcionario { get; set; }
        public int? cd_funcionario_exclusao { get; set; }

        // Só leitura: fora do PATCH de itens_pedido quando vazios
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ds_motivo_cancelamento { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ds_produto { get; set; }
        /// <summary>
        /// For value types the skip happens at zero: a vl_unitario of 0 is omitted, while 12.50 is
        /// written.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public decimal vl_unitario { get; set; }
        /// <summary>
        /// Because false is the default, ln_especial appears in the JSON only when it is true.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool ln_especial { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public decimal qt_produto { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ds_observacao { get; set; }
        /// <summary>
        /// As an int, a tx_forma_envio_producao of 0 is dropped and any other value is written.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int tx_forma_envio_producao { get; set; }

        /// <summary>
        /// Neither flag is serialized, so any state kept in them is lost on a JSON round trip.
        /// </summary>
        [JsonIgnore]
        public bool Alocado { get; set; }

        [JsonIgnore]
        public bool Alterado { get; set; }
    }
}
