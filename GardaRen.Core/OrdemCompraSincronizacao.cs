/*
 * A JSON header shape with no key of its own; only cd_comprador goes through NullIntConverter.
 * dt_emissao and dt_entrega are non-nullable DateTime, so an unset date serializes as
 * DateTime.MinValue rather than null.
 */
using GardaRen.Core.Helpers;
using Newtonsoft.Json;
using System;

namespace GardaRen.Core
{
    public class OrdemCompraSincronizacao
    {
        public int cd_empresa { get; set; }
        public int cd_fornecedor { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_comprador { get; set; }
        public int cd_condicao { get; set; }
        public int nr_ordem_de_compra { get; set; }
        public DateTime dt_emissao { get; set; }
        public string observacao { get; set; }
        public decimal vl_produtos { get; set; }
        public decimal vl_desconto { get; set; }
        public decimal vl_ordem { get; set; }
        public decimal vl_ordem_ipi { get; set; }
        public int frete { get; set; }
        public int situacao { get; set; }
        public DateTime dt_entrega { get; set; }
    }
}
