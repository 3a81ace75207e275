/*
 * Maps a stored preparation option for a product, with an in-memory tick and order line.
 */
using MvvmCross.ViewModels;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("ModoPreparo")]
    public class ModoPreparo : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Not auto-incremented, so each row's key must be supplied.
        /// </summary>
        [PrimaryKey]
        public int CdModoPreparo { get; set; }
        public int CdProdutoExterno { get; set; }
        public string Descricao { get; set; }
        public bool Marcado { get; set; }
        [Ignore]
        public ItemPedido ItemPedido { get; set; }
    }
}
