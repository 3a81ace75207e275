namespace GardaRen.Core.Models
{
    // Códigos de Pedido.Situacao: 5 pendente (em digitação, nunca enviado: EnumPedidoSituacao.Aberto), 6 aberto
    // (finalizado no tablet, a enviar; a comanda aberta no servidor), 1 e 4 comanda fechada ou cancelada
    public enum SituacaoPedido
    {
        /// <summary>
        /// These are stored codes, and declaration order differs from numeric order, so compare by
        /// value and never by position.
        /// </summary>
        Pendente = 5,
        Finalizado = 1,
        Enviado = 2,
        Faturar = 3,
        Cancelado = 4,
        Aberto = 6,
        Faturado = 11,
        FinalizadoComPedidoVendaNecessario = 12
    }
}
