namespace GardaRen.Core.Models
{
    // Códigos de Pedido.Situacao (os mesmos que o servidor devolve)
    public enum SituacaoPedido
    {
        Pendente = 0,
        Faturado = 1,
        Enviado = 2,
        Faturar = 3,
        Cancelado = 4,
        Aberto = 5,
        Finalizado = 6,
        FinalizadoComPedidoVendaNecessario = 11
    }
}
