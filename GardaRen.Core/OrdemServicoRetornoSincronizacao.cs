/*
 * A JSON shape for a record keyed by cd_os that also carries its child rows as the itens_os,
 * itens_os_servicos and imagem_os lists of the matching Retorno item types. Most optional int keys
 * go through NullIntConverter and the decimal totals through NullDecimalConverter. nr_os,
 * cd_empresa, cd_situacao_os and data stay plain.
 */
using GardaRen.Core.Helpers;
using GardaRen.Core.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GardaRen.Core
{
    public class OrdemServicoRetornoSincronizacao
    {
        [JsonConverter(typeof(NullIntConverter))]
        public int cd_os { get; set; }

        public int nr_os { get; set; }
        public int cd_empresa { get; set; }
        public DateTime data { get; set; }

        [JsonConverter(typeof(NullDecimalConverter))]
        public decimal vl_produtos { get; set; }

        [JsonConverter(typeof(NullDecimalConverter))]
        public decimal vl_desconto { get; set; }

        [JsonConverter(typeof(NullDecimalConverter))]
        public decimal vl_os { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_pessoa { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_condicao { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_veiculo { get; set; }

        public int cd_situacao_os { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_vendedor { get; set; }
        public string observacao { get; set; }
        /// <summary>
        /// km is a string rather than a number here and in the other order-service shapes, so its
        /// text is kept exactly as sent.
        /// </summary>
        public string km { get; set; }

        [JsonConverter(typeof(NullDecimalConverter))]
        public decimal vl_desconto_itens { get; set; }

        [JsonConverter(typeof(NullDecimalConverter))]
        public decimal vl_acrescimo { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_funcionario_exclusao { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_tablet { get; set; }

        public string id_ordem_servico_externo { get; set; }
        /// <summary>
        /// Json.NET leaves a list null when its property is missing from the JSON, so code reading
        /// itens_os, itens_os_servicos or imagem_os should expect null as well as empty.
        /// </summary>
        public List<ItemOrdemServicoRetornoSincronizacao> itens_os { get; set; }
        public List<ItemDetalheOrdemServicoRetornoSincronizacao> itens_os_servicos { get; set; }
        public List<ImagemOrdemServicoRetornoSincronizacao> imagem_os { get; set; }
    }
}
