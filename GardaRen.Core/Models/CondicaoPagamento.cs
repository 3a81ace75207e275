/*
 * Stores a payment condition keyed by its external code, with its type, index, active flag and
 * POS-related options. A separate shape carries its sync id.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("CondicaoPagamento")]
    public class CondicaoPagamento
    {
        [PrimaryKey]
        public int CdCondicaoPagamentoExterno { get; set; }
        public string Descricao { get; set; }
        public int Tipo { get; set; }
        public bool Inativo { get; set; }
        public decimal Indice { get; set; }
        public bool InformarAutorizacao { get; set; }
        public bool IntegracaoPos { get; set; }
        /// <summary>
        /// Nullable, so a condition with no POS instalment count keeps null rather than zero.
        /// </summary>
        public int? NrParcelasPos { get; set; }
        public string PosicaoNfce { get; set; }
    }

    public class CondicaoPagamentoIdSincronizacao
    {
        public int cd_condicao { get; set; }
    }
}
