/*
 * Holds one product's price entry within a price table. PrecoCalculado works out the price from
 * Tipo, using current sale and cost prices that are [Ignore] and must be set before it is read.
 */
using System;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("TabelaPrecoProduto")]
    public class TabelaPrecoProduto
    {

        public const string TipoPrecoVenda = "P";
        public const string TipoPrecoIndice = "I";
        public const string TipoPrecoLucro = "L";

        [PrimaryKey]
        public int CdTabelaPrecoProduto { get; set; }
        public int CdProdutoExterno { get; set; }
        public string Descricao { get; set; }
        public string Tipo { get; set; }
        public decimal Indice { get; set; }
        public decimal PercLucro { get; set; }
        public decimal PrecoVenda { get; set; }

        [Ignore]
        public decimal PrecoVendaAtual { get; set; }

        [Ignore]
        public decimal PrecoCustoAtual { get; set; }

        [Ignore]
        public decimal PrecoCalculado
        {
            get
            {
                if (Tipo == TipoPrecoVenda) return PrecoVenda;
                if (Tipo == TipoPrecoIndice) return PrecoVendaAtual * Indice;
                if (Tipo == TipoPrecoLucro) return PrecoCustoAtual + ((PrecoCustoAtual * PercLucro) / 100);
                else return PrecoVendaAtual;
            }
        }

        [Ignore]
        public Action<TabelaPrecoProduto> CallbackTabelaPrecoProduto { get; set; }

        [Ignore]
        public string Detalhes
        {
            get
            {
                return $"R${PrecoCalculado:N2}";
            }
        }
    }
}
