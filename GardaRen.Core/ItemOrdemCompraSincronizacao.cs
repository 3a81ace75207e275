/*
 * A plain JSON shape for a line under cd_ordem_de_compra. Unlike the order-service and pedido item
 * shapes, origem_tablet is settable here, so it is sent as assigned and is false by default.
 */
namespace GardaRen.Core
{
    public class ItemOrdemCompraSincronizacao
    {
        public int cd_ordem_de_compra { get; set; }
        public int cd_produto { get; set; }
        public decimal quantidade { get; set; }
        public decimal saldo { get; set; }
        public decimal pr_unitario { get; set; }
        public decimal vl_produto { get; set; }
        public decimal perc_desc { get; set; }
        public decimal vl_desc { get; set; }
        public string observacao { get; set; }
        public bool origem_tablet { get; set; }
    }
}
