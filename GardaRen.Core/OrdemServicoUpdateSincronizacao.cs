/*
 * A JSON shape keyed by cd_os with header fields and cd_funcionario_exclusao, but without tablet
 * keys, cd_condicao, vl_acrescimo or id_ordem_servico_externo. Its decimal totals are plain, with
 * no NullDecimalConverter. Only cd_os, cd_veiculo, cd_vendedor and cd_funcionario_exclusao go
 * through NullIntConverter.
 */
using GardaRen.Core.Helpers;
using Newtonsoft.Json;
using System;

namespace GardaRen.Core
{
    public class OrdemServicoUpdateSincronizacao
    {
        [JsonConverter(typeof(NullIntConverter))]
        public int cd_os { get; set; }
        public int nr_os { get; set; }
        public DateTime data { get; set; }
        public int cd_pessoa { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_veiculo { get; set; }
        public int cd_situacao_os { get; set; }
        public string observacao { get; set; }
        public string km { get; set; }
        public decimal vl_os { get; set; }
        public decimal vl_produtos { get; set; }
        public decimal vl_desconto_itens { get; set; }
        public decimal vl_desconto { get; set; }
        public int cd_empresa { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_vendedor { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_funcionario_exclusao { get; set; }
    }
}
