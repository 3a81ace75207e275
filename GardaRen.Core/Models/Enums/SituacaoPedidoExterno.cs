namespace GardaRen.Core.Models.Enums
{
    // Mesmos códigos de SituacaoPedido
    public enum SituacaoPedidoExterno
    {
        /// <summary>
        /// Codes 1 and 2 have no member here; keep 0 and 3.
        /// </summary>
        Pendente = 0,
        Faturar = 3
    }
}
