/*
 * A JSON header shape with no key of its own, carrying cd_pessoa, cd_empresa, data, the decimal
 * totals, cd_condicao, nr_orcamento and nome_pessoa. cd_funcionario and cd_tabela_preco go through
 * NullIntConverter. vl_orc is a plain setter, so nothing here derives it from vl_produtos or the
 * discount fields.
 */
using System;
using Newtonsoft.Json;
using GardaRen.Core.Helpers;

namespace GardaRen.Core
{
    public class OrcamentoSincronizacao
    {
        public int cd_pessoa { get; set; }
        public int cd_empresa { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_funcionario { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_tabela_preco { get; set; }

        public DateTime data { get; set; }
        public decimal vl_produtos { get; set; }
        public decimal vl_desconto_geral { get; set; }
        public decimal vl_desconto { get; set; }
        public decimal vl_acrescimo { get; set; }
        public decimal vl_orc { get; set; }
        public int cd_condicao { get; set; }
        public string observacao { get; set; }
        public int nr_orcamento { get; set; }
        public string nome_pessoa { get; set; }
    }
}
