/*
 * Stores a small product image as raw bytes, keyed by image code and tied to a product code.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("ImagemProduto")]
    public class ImagemProduto : MvxNotifyPropertyChanged
    {
        [PrimaryKey]
        public int CdImagemProduto { get; set; }
        public int CdProduto { get; set; }
        public byte[] ImagemPequena { get; set; }
    }
}
