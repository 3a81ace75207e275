/*
 * Sync payload carrying only a person code.
 */
namespace GardaRen.Core.Models
{
    public class PessoaIdSincronizacao
    {
        public int cd_pessoa { get; set; }
    }
}
