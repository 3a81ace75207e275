/*
 * Query result row: a product code and the number of orders it shares.
 */
namespace GardaRen.Core.Models
{
    public class ProdutoSugeridoVendaDTO
    {
        public int CdProdutoComparacao { get; set; }
        public int Ocorrencias { get; set; }
    }
}
