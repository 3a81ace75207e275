namespace GardaRen.Core.Models
{
    // Situação da comanda no servidor; volta em Pedido.Situacao
    public enum StatusPedido
    {
        /// <summary>
        /// Code 6 is shared with SituacaoPedido.Aberto, since both are read from Pedido.Situacao.
        /// </summary>
        AbertoTablet = 6,
        AbertoAndroid = 13,
        Imprimindo = 14
    }
}
