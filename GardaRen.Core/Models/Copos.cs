/*
 * Records a cup entry by type, description and quantity, tied to an internal order code. Its
 * auto-properties raise no change notifications despite the base class.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("Copos")]
    public class Copos : MvxNotifyPropertyChanged
    {
        [PrimaryKey]
        public int CdCopos { get; set; }

        public int TipoCopo { get; set; }

        public string Descricao { get; set; }

        public int Quantidade { get; set; }

        public int CdPedidoInterno { get; set; }
    }
}
