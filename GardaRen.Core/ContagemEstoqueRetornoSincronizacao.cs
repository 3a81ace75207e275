/*
 * A property bag that adds cd_contagem_estoque to ContagemEstoqueSincronizacao's two fields.
 */
namespace GardaRen.Core
{
    public class ContagemEstoqueRetornoSincronizacao
    {
        public int cd_contagem_estoque { get; set; }
        public int cd_produto { get; set; }
        public decimal quantidade { get; set; }
    }
}
