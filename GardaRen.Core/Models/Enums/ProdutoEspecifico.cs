/*
 * Special product kinds; only Delivery, code 1, is defined.
 */
namespace GardaRen.Core.Models.Enums
{
    public enum ProdutoEspecifico
    {
        Delivery = 1
    }
}
