/*
 * A JSON shape for a line keyed by nr_item under cd_orcamento, with cd_produto, pr_unitario,
 * vl_produto, vl_desconto, perc_desc, quantidade, observacao, dh_ult_alteracao and
 * descricao_produto. Only cd_tabela_preco_produto uses NullIntConverter. Nothing here computes
 * vl_produto from the other values, so the caller sets each one.
 */
using System;
using Newtonsoft.Json;
using GardaRen.Core.Helpers;

namespace GardaRen.Core
{
    public class ItemOrcamentoSincronizacao
    {
        public int nr_item { get; set; }
        public int cd_orcamento { get; set; }
        public int cd_produto { get; set; }
        public decimal pr_unitario { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_tabela_preco_produto { get; set; }

        public decimal vl_produto { get; set; }
        public decimal vl_desconto { get; set; }
        public string observacao { get; set; }
        public decimal perc_desc { get; set; }
        public decimal quantidade { get; set; }
        public DateTime dh_ult_alteracao { get; set; }
        public string descricao_produto { get; set; }
    }
}
