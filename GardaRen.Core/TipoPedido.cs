/*
 * Order type codes, with -1 meaning undefined.
 */
namespace GardaRen.Core
{
    public enum TipoPedido
    {
        Indefinido = -1,
        PedidoExterno = 0,
        PedidoInterno = 1,
        Web = 2,
        AmbosPedidos = 3,
        OrdemServico = 4,
        Nenhum = 5
    }
}
