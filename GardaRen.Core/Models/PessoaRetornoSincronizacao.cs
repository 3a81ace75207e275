/*
 * Server reply to a person sync, carrying the code it assigned.
 */
namespace GardaRen.Core.Models
{
    public class PessoaRetornoSincronizacao
    {
        public int cd_pessoa { get; set; }
    }
}
