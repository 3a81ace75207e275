/*
 * Stores one counted stock quantity per product in an auto-numbered row. The employee code is
 * optional, and the product object is held only in memory.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("ItemContagemEstoque")]
    public class ItemContagemEstoque : MvxNotifyPropertyChanged
    {
        [PrimaryKey, AutoIncrement]
        public int CdItemContagemEstoque { get; set; }
        public int CdProduto { get; set; }
        public int? CdFuncionario { get; set; }
        public decimal Quantidade { get; set; }

        [Ignore]
        public Produto Produto { get; set; }
    }
}
