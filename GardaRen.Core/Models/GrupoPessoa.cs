/*
 * Stores a customer group description under its external code.
 */
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("GrupoPessoa")]
    public class GrupoPessoa
    {
        [PrimaryKey]
        public int CdGrupoPessoaExterno { get; set; }
        public string Descricao { get; set; }
    }
}
