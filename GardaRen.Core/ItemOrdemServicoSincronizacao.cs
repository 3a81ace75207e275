/*
 * Has the fields of ItemOrdemServicoRetornoSincronizacao except its cd_itens_os key,
 * cd_funcionario_exclusao and the two in-memory flags. Unlike that type, cd_os and
 * dh_ult_alteracao have no converter here. origem_tablet is getter-only, so it is always written
 * as true and never read back.
 */
using GardaRen.Core.Helpers;
using Newtonsoft.Json;
using System;

namespace GardaRen.Core
{
    public class ItemOrdemServicoSincronizacao
    {
        public int cd_os { get; set; }
        public int cd_produto { get; set; }
        public decimal quantidade { get; set; }
        public decimal vl_unitario { get; set; }
        public decimal vl_produto { get; set; }
        public decimal vl_desconto { get; set; }
        public decimal perc_desc { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_tablet { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_movimento_tablet { get; set; }

        public string observacao { get; set; }
        public bool origem_tablet => true;
        public DateTime dh_ult_alteracao { get; set; }
        public int? cd_funcionario { get; set; }
        public string descricao_produto_alterada { get; set; }
    }
}
