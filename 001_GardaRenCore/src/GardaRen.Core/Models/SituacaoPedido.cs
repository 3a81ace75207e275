namespace GardaRen.Core.Models
{
    // Códigos de Pedido.Situacao no envio ao servidor; 5 é o pedido ainda em digitação (EnumPedidoSituacao.Aberto)
    public enum SituacaoPedido
    {
        Pendente = 0,
        Finalizado = 1,
        Enviado = 2,
        Faturar = 3,
        Cancelado = 4,
        Aberto = 6,
        Faturado = 11,
        FinalizadoComPedidoVendaNecessario = 12
    }
}
