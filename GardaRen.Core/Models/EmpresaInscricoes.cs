/*
 * Stores a company state registration under its external code, with a separate shape carrying its
 * sync id.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("EmpresaInscricoes")]
    public class EmpresaInscricoes : MvxNotifyPropertyChanged
    {
        [PrimaryKey]
        public int CdEmpresaInscricoesExterno { get; set; }
        public string InscricaoEstadual { get; set; }
    }

    public class EmpresaInscricoesIdSincronizacao
    {
        public int cd_empresa_inscricoes { get; set; }
    }
}
