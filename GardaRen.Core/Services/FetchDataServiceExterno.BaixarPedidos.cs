/*
 * Brings each local order's items, and then each item's accompaniments, in line with the server's
 * copy. Items the order lacks are added through the order, and local items the server no longer
 * lists are removed. Each server item's accompaniments are then reconciled the same way. Matching
 * is by external codes: CdItemPedidoExterno against cd_itens_pedido, and CdAcompanhamento against
 * cd_comanda_acompanhamento. DefaultGet is a bearer-token JSON GET that returns the response body
 * or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Plugin.DeviceInfo;
using GardaRen.Core.Models;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;

namespace GardaRen.Core.Services
{
    public partial class FetchDataServiceExterno : IFetchDataService
    {
        public async Task<bool> BaixarPedidosServidorExterno(List<Pedido> listaPedidos, IDataService<ItemPedido> dsItensPedido, string url, int idUnico, Configuracao config, IDataService<Pedido> dsPedido, IDataService<ItemAcompanhamento> dsItemAcompanhamento)
        {

            //INICIO: Atualiza Itens dos Pedidos //
            foreach (Pedido pedLocal in listaPedidos)
            {
                // A null result skips this order entirely, leaving its local items and
                // accompaniments untouched.
                var itensServidor = await baixarItensPedidos(pedLocal.CdPedidoExterno, url, idUnico);

                if (itensServidor == null)
                {
                    continue;
                }

                // Local items are looked up by IdPedido equal to the order's external code, not
                // its internal one.
                var itensLocais = await dsItensPedido.GetList(f => f.IdPedido == pedLocal.CdPedidoExterno, null, config);
                var idsItensServidor = from i in itensServidor
                                       select i.cd_itens_pedido;

                var itensParaInserir = itensServidor.Where(s => !itensLocais.Any(l => l.CdItemPedidoExterno == s.cd_itens_pedido)).ToList();
                foreach (var itemServidor in itensParaInserir)
                {
                    // enviarProducao is true only when tx_forma_envio_producao is 1 or 6. The
                    // product is built with the server's unit price.
                    await pedLocal.AdicionarItem(
                        motivoCancelamento: itemServidor.ds_motivo_cancelamento,
                        produto: new Produto(itemServidor.cd_produto, itemServidor.ds_produto, (decimal)itemServidor.vl_unitario, 0),
                        especial: itemServidor.ln_especial,
                        quantidade: (decimal)itemServidor.qt_produto,
                        observacao: itemServidor.ds_observacao,
                        enviarProducao: (itemServidor.tx_forma_envio_producao != 1 && itemServidor.tx_forma_envio_producao != 6) ? false : true,
                        itemPai: null,
                        cdItemPedidoExterno: itemServidor.cd_itens_pedido);
                }

                // itensLocais was read before the inserts above, so only rows that already existed
                // can be removed. idsItensServidor is a deferred query, evaluated again for each
                // Contains call.
                var itensParaRemover = itensLocais.Where(l => !idsItensServidor.Contains(l.CdItemPedidoExterno)).ToList();
                foreach (var itemLocal in itensParaRemover)
                {
                    await pedLocal.ExcluirItem(itemLocal);
                }

                foreach (var itemServidor in itensServidor)
                {
                    // Accompaniments are fetched for every server item, including items just
                    // added. A null result leaves that item's accompaniments as they are.
                    var itensAcompanhamento = await baixarItensAcompanhamento(itemServidor.cd_itens_pedido, url, idUnico);

                    if (itensAcompanhamento == null)
                    {
                        continue;
                    }

                    // The matching local item is taken from the order's in-memory Itens collection
                    // by external code.
                    var itemPedido = pedLocal.Itens.FirstOrDefault(w => w.CdItemPedidoExterno == itemServidor.cd_itens_pedido);

                    var itensLocaisAcp = itemPedido.ItemAcompanhamentos;
                    var idsAcpServidor = from i in itensAcompanhamento
                                         select i.cd_comanda_acompanhamento;

                    var itensAcpParaInserir = itensAcompanhamento.Where(s => !itensLocaisAcp.Any(l => l.CdAcompanhamento == s.cd_comanda_acompanhamento)).ToList();
                    foreach (var itemAcp in itensAcpParaInserir)
                    {
                        await itemPedido.AdicionarAcompanhamento(
                            produto: new Produto(itemAcp.cd_produto, itemAcp.ds_produto, (decimal)itemAcp.vl_unitario, 0),
                            qtdProduto: (decimal)itemAcp.qt_produto,
                            obrigatorio: itemAcp.ln_obrigatorio,
                            quantidadeMaxima: (decimal)itemAcp.qt_maxima,
                            quantidadeMinima: (decimal)itemAcp.qt_minima,
                            observacao: itemAcp.ds_observacao,
                            cdAcompanhamento: itemAcp.cd_comanda_acompanhamento);
                    }

                    var itensAcpPararRemover = itensLocaisAcp.Where(l => !idsAcpServidor.Contains(l.CdAcompanhamento)).ToList();
                    foreach (var itemAcpParaRemover in itensAcpPararRemover)
                    {
                        // Removed accompaniments are taken out of the item's in-memory collection
                        // only; no data service is called in this loop.
                        itemPedido.ItemAcompanhamentos.Remove(itemAcpParaRemover);
                    }

                }//FIM: FOR itensServidor

            }//FIM: FOR listaPedidos

            //FIM: Atualiza Itens dos Pedidos //
            return true;
        }

        async Task<string> DefaultGet(string url, string token)
        {
            // A new HttpClient is created and disposed on each call. The url is the base address
            // and the relative path is empty, so the request goes to url itself.
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(url);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(scheme: "bearer", parameter: token);
                HttpResponseMessage response = await httpClient.GetAsync("");

                // A non-success status returns null. Network errors thrown by GetAsync are not
                // caught here and reach the caller.
                if (response != null && response.IsSuccessStatusCode)
                {
                    var retorno = await response.Content.ReadAsStringAsync();
                    return retorno;
                }
                return null;
            }
        }
    }
}
