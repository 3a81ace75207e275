/*
 * Stores a tab record linking its internal key to a number, plus a one-field shape for its sync
 * id.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("Comandas")]
    public class Comandas
    {
        [PrimaryKey]
        public int CdComanda { get; set; }
        public int NrComanda { get; set; }
    }

    public class ComandasIdSincronizacao
    {
        public int cd_comanda { get; set; }
    }
}
