/*
 * Comanda states with fixed numeric codes; no member has code 5.
 */
namespace GardaRen.Core.Enums
{
    public enum ComandaSituacao
    {
        Fechada = 1,
        Aberta = 2,
        Atendida = 3,
        Cancelada = 4,
        Orcamento = 6
    }
}
