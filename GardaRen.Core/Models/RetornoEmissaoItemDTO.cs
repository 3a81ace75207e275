/*
 * Pairs a local item code with the code the server assigned.
 */
namespace GardaRen.Core.Models
{
    public class RetornoEmissaoItemDTO
    {
        public int CdItemMovimentoInterno { get; set; }
        public int CdItemMovimentoExterno { get; set; }
    }
}
