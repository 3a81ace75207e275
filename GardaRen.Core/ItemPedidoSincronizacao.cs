/*
 * A JSON shape for an item row under a plain cd_pedido, with pricing fields, vl_acompanhamentos,
 * texto_acompanhamentos and tablet keys. cd_tablet, cd_movimento_tablet and
 * cd_tabela_preco_produto go through NullIntConverter. Two members are computed rather than
 * stored, so values deserialized into them are dropped.
 */
using GardaRen.Core.Helpers;
using GardaRen.Core.Services;
using Newtonsoft.Json;
using System;

namespace GardaRen.Core
{
    public class ItemPedidoSincronizacao
    {
        public int cd_pedido { get; set; }
        public int cd_produto { get; set; }
        public decimal quantidade { get; set; }
        /// <summary>
        /// Serialized as a copy of quantidade, so a quantidade of 3 writes a quantidade_saldo of 3,
        /// and the two can never differ here.
        /// </summary>
        public decimal quantidade_saldo => quantidade;
        public decimal pr_unitario { get; set; }
        public decimal vl_produto { get; set; }
        public decimal vl_acompanhamentos { get; set; }
        public decimal perc_desc { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_tablet { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_movimento_tablet { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_tabela_preco_produto { get; set; }

        public string observacao { get; set; }
        public string modo_preparo { get; set; }
        public decimal vl_desconto { get; set; }
        /// <summary>
        /// Getter-only, so every serialized item carries origem_tablet set to true.
        /// </summary>
        public bool origem_tablet => true;
        public DateTime dh_ult_alteracao { get; set; }
        public int? cd_funcionario { get; set; }
        public string texto_acompanhamentos { get; set; }
        public string descricao_produto_alterada { get; set; }
    }
}
