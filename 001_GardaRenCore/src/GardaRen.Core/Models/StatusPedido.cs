namespace GardaRen.Core.Models
{
    // Situação da comanda no servidor; volta em Pedido.Situacao
    public enum StatusPedido
    {
        AbertoTablet = 5,
        AbertoAndroid = 12,
        Imprimindo = 13
    }
}
