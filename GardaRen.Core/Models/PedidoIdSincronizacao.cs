/*
 * Shape of a sync payload that carries only an order code.
 */
namespace GardaRen.Core.Models
{
    public class PedidoIdSincronizacao
    {
        public int cd_pedido { get; set; }
    }
}
