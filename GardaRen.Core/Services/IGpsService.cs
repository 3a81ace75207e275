/*
 * Declares one method returning the current position as a decimal array.
 */
namespace GardaRen.Core.Services
{
    public interface IGpsService
    {
        decimal[] PosicaoAtual();
    }
}
