/*
 * A JSON shape keyed by cd_orcamento. Compared with OrcamentoSincronizacao, it adds that key and
 * drops cd_tabela_preco, vl_desconto and vl_acrescimo. Only cd_orcamento and cd_funcionario go
 * through NullIntConverter; the rest are plain values.
 */
using GardaRen.Core.Services;
using GardaRen.Core.Helpers;
using Newtonsoft.Json;
using System;

namespace GardaRen.Core
{
    public class OrcamentoRetornoSincronizacao
    {
        [JsonConverter(typeof(NullIntConverter))]
        public int cd_orcamento { get; set; }
        public int cd_pessoa { get; set; }
        public int cd_empresa { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_funcionario { get; set; }
        public DateTime data { get; set; }
        public decimal vl_produtos { get; set; }
        public decimal vl_desconto_geral { get; set; }
        public decimal vl_orc { get; set; }
        public int cd_condicao { get; set; }
        public string observacao { get; set; }
        public int nr_orcamento { get; set; }
        public string nome_pessoa { get; set; }
    }
}
