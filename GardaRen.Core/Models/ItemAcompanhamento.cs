/*
 * Records an add-on chosen for an order item, with its price, quantity limits, required flag and
 * note. The row points to both the internal and external item codes. It has no Table attribute, so
 * sqlite-net names the table after the class. The item, add-on and product references are ignored
 * by SQLite and must be set in memory after loading.
 */
using MvvmCross.ViewModels;
using SQLite;

namespace GardaRen.Core.Models
{
    public class ItemAcompanhamento
    {
        [PrimaryKey, AutoIncrement]
        public int CdItemAcompanhamento { get; set; }
        public int CdAcompanhamento { get; set; }
        public int CdItemPedidoInterno { get; set; }
        public int CdItemPedidoExterno { get; set; }
        public string Descricao { get; set; }
        public decimal Valor { get; set; }
        public decimal QuantidadeProduto { get; set; }
        public bool Obrigatorio { get; set; }
        public decimal QuantidadeMaxima { get; set; }
        public decimal QuantidadeMinima { get; set; }
        public string Observacao { get; set; }

        [Ignore]
        public ItemPedido ItemPedido { get; set; }
        [Ignore]
        public Acompanhamento Acompanhamento { get; set; }
        [Ignore]
        public Produto Produto { get; set; }

    }
}
