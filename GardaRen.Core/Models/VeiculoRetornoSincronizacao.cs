/*
 * Holds a single integer, cd_veiculo, and no other data.
 */
namespace GardaRen.Core.Models
{
    public class VeiculoRetornoSincronizacao
    {
        public int cd_veiculo { get; set; }
    }
}
