/*
 * A two-field JSON shape pairing a cd_produto with a decimal quantidade.
 */
namespace GardaRen.Core
{
    public class ContagemEstoqueSincronizacao
    {
        public int cd_produto { get; set; }
        public decimal quantidade { get; set; }
    }
}
