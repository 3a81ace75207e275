/*
 * Extends ItemAcompanhamentoSincronizacao's four fields with its own
 * cd_itens_pedido_acompanhamento key and the product fields cd_produto, ds_produto, vl_unitario,
 * qt_produto, ln_obrigatorio, qt_minima, qt_maxima and ds_observacao. Only
 * cd_comanda_acompanhamento goes through NullIntConverter.
 */
namespace GardaRen.Core
{
    using GardaRen.Core.Helpers;
    using Newtonsoft.Json;
    public class ItemAcompanhamentoRetornoSincronizacao
    {
        public int cd_itens_pedido_acompanhamento { get; set; }
        public int cd_itens_pedido { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_comanda_acompanhamento { get; set; }
        
        public string descricao { get; set; }
        public decimal valor { get; set; }
        public int cd_produto { get; set; }
        public string ds_produto { get; set; }
        public decimal vl_unitario { get; set; }
        public decimal qt_produto { get; set; }
        public bool ln_obrigatorio { get; set; }
        public decimal qt_maxima { get; set; }
        public decimal qt_minima { get; set; }
        public string ds_observacao { get; set; }
    }
}
