/*
 * A JSON header shape without cd_os or child lists but with cd_tablet, cd_movimento_tablet and
 * id_ordem_servico_externo. Its decimal totals go through NullDecimalConverter, and the optional
 * int keys go through NullIntConverter. cd_pessoa is a plain int here, whereas
 * OrdemServicoRetornoSincronizacao runs it through NullIntConverter.
 */
using GardaRen.Core.Helpers;
using Newtonsoft.Json;
using System;

namespace GardaRen.Core
{
    public class OrdemServicoSincronizacao
    {
        public int nr_os { get; set; }
        public int cd_empresa { get; set; }
        public DateTime data { get; set; }
        public int cd_pessoa { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_vendedor { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_condicao { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_veiculo { get; set; }

        /// <summary>
        /// cd_situacao_os uses NullIntConverter only in this shape;
        /// OrdemServicoRetornoSincronizacao and OrdemServicoUpdateSincronizacao declare it as a
        /// plain int.
        /// </summary>
        [JsonConverter(typeof(NullIntConverter))]
        public int cd_situacao_os { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_tablet { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_movimento_tablet { get; set; }

        [JsonConverter(typeof(NullDecimalConverter))]
        public decimal vl_os { get; set; }

        [JsonConverter(typeof(NullDecimalConverter))]
        public decimal vl_produtos { get; set; }

        [JsonConverter(typeof(NullDecimalConverter))]
        public decimal vl_desconto_itens { get; set; }

        public string observacao { get; set; }
        public string km { get; set; }

        [JsonConverter(typeof(NullDecimalConverter))]
        public decimal vl_desconto { get; set; }

        [JsonConverter(typeof(NullDecimalConverter))]
        public decimal vl_acrescimo { get; set; }

        public string id_ordem_servico_externo { get; set; }
    }
}
