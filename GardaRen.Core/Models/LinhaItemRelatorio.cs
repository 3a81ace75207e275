/*
 * Report row holding one order line's data (order number, date, product, employee, quantity, unit
 * price and discount), plus a Cabecalho flag and a Tipo code.
 */
using System;

namespace GardaRen.Core.Models
{
    public class LinhaItemRelatorio : ListItemRelatorio
    {
        public bool Cabecalho { get; set; }
        public int Tipo { get; set; }
        public int NumeroPedido { get; set; }
        public DateTime Data { get; set; }
        public Produto Produto { get; set; }
        public Funcionario Funcionario { get; set; }
        public decimal Quantidade { get; set; }
        public decimal PrUnitario { get; set; }
        public decimal VlDesconto { get; set; }
    }
}
