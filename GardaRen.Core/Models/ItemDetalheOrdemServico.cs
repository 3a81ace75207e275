/*
 * Stores a descriptive line of a service order, with local and external keys and a flag for
 * changed data. The order reference and the confirmation flag live only in memory.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("ItemDetalheOrdemServico")]
    public class ItemDetalheOrdemServico : MvxNotifyPropertyChanged
    {
        [AutoIncrement, PrimaryKey]
        public int CdItemDetalheOrdemServicoInterno { get; set; }
        public int CdItemDetalheOrdemServicoExterno { get; set; }
        public int CdOrdemServico { get; set; }
        public int CdOrdemServicoExterno { get; set; }
        public string Descricao { get; set; }
        public bool DadosAlterados { get; set; }

        #region Propriedades não espelhadas
        [Ignore, JsonIgnore]
        public OrdemServico OrdemServico { get; set; }

        /// <summary>
        /// Not stored, so a confirmation set here is lost when the row is reloaded.
        /// </summary>
        [Ignore]
        public bool AcaoConfirmada { get; set; }
        #endregion
    }
}
