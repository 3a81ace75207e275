/*
 * Downloads the items of one server order, or the add-ons of one order item. Each method appends
 * an "eq." filter on the given code to the endpoint name and returns the list that FetchData
 * yields.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GardaRen.Core.Services
{
    public partial class FetchDataServiceExterno
    {
        async Task<List<ItemPedidoRetornoSincronizacao>> baixarItensPedidos(int cdPedidoExterno, string url, int idUnico)
        {
            return await FetchData<ItemPedidoRetornoSincronizacao>(url + "itens_pedido?cd_pedido=eq." + cdPedidoExterno);
        }

        async Task<List<ItemAcompanhamentoRetornoSincronizacao>> baixarItensAcompanhamento(int cdItensPedido, string url, int idUnico)
        {
            return await FetchData<ItemAcompanhamentoRetornoSincronizacao>(url + "itens_pedido_acompanhamento?cd_itens_pedido=eq." + cdItensPedido);
        }
    }
}
