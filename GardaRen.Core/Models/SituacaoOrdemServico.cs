/*
 * Holds a service-order status stored in the SituacaoOrdemServico table. ModoPesquisa and the
 * linked OrdemServico are [Ignore] and exist only in memory.
 */
using MvvmCross.ViewModels;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("SituacaoOrdemServico")]
    public class SituacaoOrdemServico
    {
        [PrimaryKey]
        public int CdSituacaoOrdemServico { get; set; }
        public string Descricao { get; set; }
        public bool Padrao { get; set; }
        public bool Emitida { get; set; }

        [Ignore]
        public bool ModoPesquisa { get; set; }

        [Ignore]
        public OrdemServico OrdemServico { get; set; }
    }
}
