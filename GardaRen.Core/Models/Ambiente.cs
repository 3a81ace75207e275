/*
 * Stores an environment record keyed by its external code, plus a one-field shape named after the
 * sync ambient id.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("Ambiente")]
    public class Ambiente
    {
        [PrimaryKey]
        public int CdAmbienteExterno { get; set; }
        public string Descricao { get; set; }
        
    }

    public class AmbienteIdSincronizacao
    {
        public int cd_ambiente { get; set; }
    }
}
