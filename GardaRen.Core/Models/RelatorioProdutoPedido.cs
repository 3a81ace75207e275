/*
 * Holds one row of a product-by-order report, stored in the RelatorioProdutoPedido table and keyed
 * by CdRelatorioProdutoPedido. The row combines order, customer, seller, payment-term and product
 * data. The [Ignore] members carry filter dates, the grouping choice and the order id without
 * becoming columns.
 */
using System;
using MvvmCross.ViewModels;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("RelatorioProdutoPedido")]
    public class RelatorioProdutoPedido : MvxNotifyPropertyChanged
    {
        [PrimaryKey]
        public int CdRelatorioProdutoPedido { get; set; }
        public int NumeroPedido { get; set; }
        public DateTime DataMovimento { get; set; }
        public int CdPessoa { get; set; }
        public int CdFuncionario { get; set; }
        public int CdCondicaoPagamento { get; set; }
        public int CdProduto { get; set; }
        public decimal Quantidade { get; set; }
        public decimal PrUnitario { get; set; }
        public decimal VlDesconto { get; set; }
        public decimal VlPedido { get; set; }
        public string Nome { get; set; }
        public string NomeFantasia { get; set; }
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public string NomeFuncionario { get; set; }
        public string DescricaoCondicao { get; set; }

        [Ignore]
        public bool OrigemFiltro { get; set; }

        [Ignore]
        public int TipoAgrupamento { get; set; }

        [Ignore]
        public string DataInicioString { get; set; }

        [Ignore]
        public string DataFimString { get; set; }

        /// <summary>
        /// Returns NomeFantasia unless it is null or empty, and Nome otherwise. A whitespace-only
        /// NomeFantasia is still returned.
        /// </summary>
        [Ignore]
        public string NomeFantasiaOuRazao
        {
            get
            {
                return !string.IsNullOrEmpty(NomeFantasia)? NomeFantasia : Nome;
            }
        }

        [Ignore]
        public int CdPedido { get; set; }
    }
}
