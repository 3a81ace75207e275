/*
 * Reconciles locally stored orders, their items and their items' add-ons with the copies a server
 * returns, and reports whether the server returned any order. Local items are loaded into each
 * order first, because the later cancellation and merge steps search those in-memory lists. Two
 * server queries follow: the full one drives the merge of order fields and items, and the id-only
 * one decides which local orders and items the server no longer has, which are deleted with raw
 * SQL. Every item matched, linked or inserted during the merge is collected, and that collection
 * alone decides which add-ons are fetched, inserted or removed in the last phase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;
using GardaRen.Core.Models;
using Sender.ApiPos;
using Acr.UserDialogs;
using GardaRen.Core;
using Newtonsoft.Json.Serialization;

namespace GardaRen.Core.Services
{
    public partial class FetchDataServiceExterno : IFetchDataService
    {
        public async Task<bool> SynchronizeData(string url, List<Pedido> listaPedidos, IDataService<Pedido> dsPedido, IDataService<ItemPedido> dsItensPedido, IDataService<ItemAcompanhamento> dsItemAcompanhamento, IDataService<Produto> dsProduto, Configuracao config, int idUnico = 0)
        {
            bool sincronizado = false;

            foreach (var pedLocal in listaPedidos)
            {
                // Replaces each order's item list with the rows stored under its internal id, so
                // items saved earlier are present before the server ids are compared.
                pedLocal.ItemPedidoList = new MvvmCross.ViewModels.MvxObservableCollection<ItemPedido>(await dsItensPedido.Get<ItemPedido>(p => p.CdPedido == pedLocal.CdPedidoInterno));
            }

            // Both queries filter on the same external order ids and on nr_comanda greater than 0;
            // they differ only in the select part, where the second asks for nothing but order and
            // item ids.
            string select = "?cd_pedido=in.";
            string selectnocomanda = "?cd_pedido=in.";
            string orderByParms = "&nr_comanda=gt.0&select=*,itens_pedido(*)";
            string orderByParmsNoComanda = "&nr_comanda=gt.0&select=cd_pedido,itens_pedido(cd_itens_pedido)";
            // Orders without an external id are left out of the id list. When no order has one,
            // the list after "in." is empty and the request is still sent.
            select = select + string.Join(",", listaPedidos.Where(w=>w.CdPedidoExterno>0).Select(s => s.CdPedidoExterno).ToList()) + orderByParms;
            selectnocomanda = selectnocomanda + string.Join(",", listaPedidos.Where(w => w.CdPedidoExterno>0).Select(s => s.CdPedidoExterno).ToList()) + orderByParmsNoComanda;
            List<PedidoRetornoSincronizacao> lista = await FetchData<PedidoRetornoSincronizacao>(url + "pedido" + select);

            List<PedidoRetornoSincronizacao> pedidosnocomanda = await FetchData<PedidoRetornoSincronizacao>(url + "pedido" + selectnocomanda);


            // An item counts as cancelled when it has an external id but no order in the id-only
            // response lists it. For example, local external items 10, 11 and 12 against server
            // items 10 and 12 yield 11. Except also drops duplicate ids.
            var itenscancelado = listaPedidos.SelectMany(s => s.ItemPedidoList).Where(w=>w.CdItemPedidoExterno>0).Select(s => s.CdItemPedidoExterno).ToList().Except(pedidosnocomanda.SelectMany(s => s.itens_pedido).Select(s => s.cd_itens_pedido));

            // An order counts as cancelled when its external id is missing from the id-only
            // response.
            var pedidoscancelado=listaPedidos.Where(w => w.CdPedidoExterno > 0).Select(s => s.CdPedidoExterno).Except(pedidosnocomanda.Select(s => s.cd_pedido));

            
            if (itenscancelado.Count() > 0)
            {
                // Besides the cancelled item ids, this statement also deletes every item that
                // belongs to a cancelled order.
                await dsItensPedido.Execute($"DELETE FROM ItemPedido WHERE CdItemPedidoExterno IN ({string.Join(",", itenscancelado)}) OR CdPedidoExterno IN ({string.Join(",", pedidoscancelado)})");
            }

            if (pedidoscancelado.Count() > 0)
            {
                // The order rows are deleted through the item service's Execute, since the
                // statement is plain SQL that names its own table.
                await dsItensPedido.Execute($"DELETE FROM Pedido WHERE CdPedidoExterno IN ({string.Join(",", pedidoscancelado)})");
            }

            List<ItemPedido> listaItensAlterados = new List<ItemPedido>();

            foreach (var pedidoServidor in lista)
            {
                // The result becomes true as soon as the full query returns at least one order,
                // even if nothing is changed or the order is skipped below.
                sincronizado = true;
                var pedidoAlterado = false;
                var pedidoAlterouData = false;
                // faz match entre os pedidos, pode vir mais que 1 pedido do servidor
                // é necessario fazer a pesquisa em memória pois pode haver itens ainda não salvos no banco por ser uma operação async
                var pedido = listaPedidos.FirstOrDefault(f => f.CdPedidoExterno == pedidoServidor.cd_pedido);
                if (pedido != null)
                {
                    // When idUnico is given, only the local order with that internal id is merged;
                    // every other order is left as it is.
                    if (idUnico > 0 && pedido.CdPedidoInterno != idUnico)
                    {
                        continue;
                    }

                    // The status is always taken from the server, whether or not the order has
                    // local edits.
                    if (pedido.Situacao != pedidoServidor.situacao)
                    {
                        pedido.Situacao = pedidoServidor.situacao;
                        pedidoAlterouData = true;
                    }

                    // validar data de alteração
                    if (!pedido.DadosAlterados)
                    {
                        // Header fields and the timestamp come from the server only when
                        // DadosAlterados is false, so local edits that are not yet sent are not
                        // overwritten.
                        if (pedido.Mesa != pedidoServidor.nr_mesa || pedido.QuantidadePratos != pedidoServidor.nr_pratos || pedido.QuantidadeCopos != pedidoServidor.nr_copos || pedido.NomeCliente != pedidoServidor.nome_pessoa || pedido.Observacao != pedidoServidor.observacao || pedido.CdAmbiente != pedidoServidor.cd_ambiente || pedido.DescricaoCopos != pedidoServidor.descricao_copos)
                        {
                            pedido.Mesa = pedidoServidor.nr_mesa;
                            pedido.QuantidadePratos = pedidoServidor.nr_pratos;
                            pedido.QuantidadeCopos = pedidoServidor.nr_copos;
                            pedido.NomeCliente = pedidoServidor.nome_pessoa;
                            pedido.Observacao = pedidoServidor.observacao;
                            pedido.CdAmbiente = pedidoServidor.cd_ambiente;
                            pedido.DescricaoCopos = pedidoServidor.descricao_copos;
                            pedidoAlterouData = true;
                        }

                        if (pedidoServidor.dh_ult_alteracao != null)
                        {
                            // The change timestamp only moves forward: a server value older than
                            // the local one is ignored.
                            if (pedido.DHUltAlteracao == null || pedido.DHUltAlteracao < pedidoServidor.dh_ult_alteracao)
                            {
                                pedido.DHUltAlteracao = pedidoServidor.dh_ult_alteracao;
                                pedidoAlterouData = true;
                            }
                        }
                    }

                    // A null item list from the server is treated as empty, so the order is still
                    // saved if its own fields changed.
                    foreach (var itemServidor in pedidoServidor.itens_pedido?.ToList() ?? new List<ItemPedidoRetornoSincronizacao>())
                    {
                        // Server items are matched to local items by external id, within this
                        // order only.
                        var itemPedido = pedido.ItemPedidoList?.FirstOrDefault(f => f.CdItemPedidoExterno == itemServidor.cd_itens_pedido);

                        if (itemPedido != null)
                        {
                            // item pedido já sincronizado
                            if (itemPedido.Quantidade != itemServidor.quantidade || itemPedido.Saldo != itemServidor.quantidade_saldo || itemPedido.PrUnitario != itemServidor.pr_unitario || itemPedido.ValorAcompanhamentos != itemServidor.vl_acompanhamentos || itemPedido.ValorTotal != (itemServidor.vl_produto - itemServidor.vl_acompanhamentos))
                            {
                                pedidoAlterado = true;
                                itemPedido.Quantidade = itemServidor.quantidade;
                                itemPedido.Saldo = itemServidor.quantidade_saldo;
                                // When PrecoAlterado is set, the local unit price, add-on value
                                // and total are kept, but quantity, balance and discount still
                                // come from the server. In that case the prices still differ at
                                // the next sync, so the item is written again each time.
                                if (!itemPedido.PrecoAlterado)
                                {
                                    itemPedido.PrUnitario = itemServidor.pr_unitario;
                                    itemPedido.ValorAcompanhamentos = itemServidor.vl_acompanhamentos;
                                    itemPedido.ValorTotal = (itemServidor.vl_produto - itemServidor.vl_acompanhamentos);
                                }
                                itemPedido.PercDesconto = itemServidor.perc_desc;
                                await dsItensPedido.Update(itemPedido);
                            }

                            // Matched items are collected whether or not they changed, so their
                            // add-ons are reconciled as well.
                            listaItensAlterados.Add(itemPedido);
                        }
                        else
                        {
                            // não existe o item no banco local, verificar se foi pedido do tablet
                            if (itemServidor.cd_movimento_tablet > 0 && itemServidor.cd_tablet == config.CdTablet)
                            {
                                var item = await dsItensPedido.Get(itemServidor.cd_movimento_tablet);
                                // If this tablet's local row no longer exists, nothing is inserted
                                // for that server item.
                                if (item != null)
                                {
                                    item.CdPedidoExterno = itemServidor.cd_pedido;
                                    item.CdItemPedidoExterno = itemServidor.cd_itens_pedido;
                                    await dsItensPedido.Update(item);
                                    listaItensAlterados.Add(item);
                                }
                            }
                            else
                            {
                                // é um item novo 
                                ItemPedido itemPedidoAdd = new ItemPedido()
                                {
                                    CdItemPedidoExterno = itemServidor.cd_itens_pedido,
                                    CdPedido = pedido.CdPedidoInterno,
                                    CdProduto = itemServidor.cd_produto,
                                    Observacao = itemServidor.observacao,
                                    ModoPreparo = itemServidor.modo_preparo,
                                    PercDesconto = itemServidor.perc_desc,
                                    PrUnitario = itemServidor.pr_unitario,
                                    Quantidade = itemServidor.quantidade,
                                    Saldo = itemServidor.quantidade_saldo,
                                    ValorAcompanhamentos = itemServidor.vl_acompanhamentos,
                                    ValorTotal = (itemServidor.vl_produto - itemServidor.vl_acompanhamentos),
                                    CdFuncionario = itemServidor.cd_funcionario
                                };
                                // Items created elsewhere are inserted under the local order's
                                // internal id and added to the in-memory list, so the served value
                                // below includes them.
                                await dsItensPedido.Insert(itemPedidoAdd);
                                pedido.ItemPedidoList?.Add(itemPedidoAdd);
                                pedidoAlterado = true;
                                listaItensAlterados.Add(itemPedidoAdd);
                            }
                        }
                    }

                    if (pedido.Situacao == 0 || pedido.Situacao == 1)
                    {
                        // The served value counts only the delivered quantity (quantity minus
                        // balance), net of the percentage discount, rounded to 2 places. For
                        // example, quantity 3, balance 1, price 10 and a 10% discount give 2 × 10
                        // × 0.9 = 18. A null item list gives 0.
                        pedido.ValorAtendido = Math.Round(pedido.ItemPedidoList?.Sum(s => (s.Quantidade - s.Saldo) * s.PrUnitario * (1 - s.PercDesconto / 100)) ?? 0, 2);

                        // Orders in status 0 or 1 are therefore always saved.
                        pedidoAlterouData = true;
                    }

                    // se algum dado ou item do pedido foi modificado atualizar a base local
                    if (idUnico > 0 || pedidoAlterado || pedidoAlterouData)
                    {
                        // A call with idUnico saves the target order even when nothing changed.
                        await dsPedido.Update(pedido);
                    }
                }
            }

            if (listaItensAlterados.Count > 0)
            {
                // buscar os dados do adicional
                List<ItemAcompanhamentoRetornoSincronizacao> listaItemAcompanhamento = await FetchData<ItemAcompanhamentoRetornoSincronizacao>(url + "itens_pedido_acompanhamento" + "?cd_itens_pedido=in." + string.Join(",", listaItensAlterados.Select(s => s.CdItemPedidoExterno)));
                if (listaItemAcompanhamento != null && listaItemAcompanhamento.Count > 0)
                {
                    foreach (var itemAcomp in listaItemAcompanhamento)
                    {
                        // SingleOrDefault throws if two collected items share the same external
                        // id.
                        var itemLocal = listaItensAlterados.Where(w => w.CdItemPedidoExterno == itemAcomp.cd_itens_pedido).SingleOrDefault();
                        // An add-on is inserted only when the local item does not already have one
                        // with the same add-on code, so repeated syncs do not create duplicates.
                        if (itemLocal!=null && !(await dsItemAcompanhamento.Get<ItemAcompanhamento>(g => g.CdItemPedidoInterno == itemLocal.CdItemPedidoInterno)).Any(g => g.CdAcompanhamento == itemAcomp.cd_comanda_acompanhamento))
                        {
                            await dsItemAcompanhamento.Insert(new ItemAcompanhamento {
                                CdAcompanhamento = itemAcomp.cd_comanda_acompanhamento,
                                CdItemPedidoExterno = itemAcomp.cd_itens_pedido,
                                CdItemPedidoInterno = itemLocal.CdItemPedidoInterno,
                                Descricao = itemAcomp.descricao,
                                Valor = itemAcomp.valor
                            });
                        }
                    }
                }

                // The whole local add-on table is loaded, and the loop below narrows it to the
                // collected items.
                List<ItemAcompanhamento> listaItemAcompanhamentoLocal = await dsItemAcompanhamento.Get<ItemAcompanhamento>();

                if (listaItemAcompanhamentoLocal != null && listaItemAcompanhamentoLocal.Count > 0)
                {
                    foreach (var acpLocal in listaItemAcompanhamentoLocal)
                    {
                        // Add-ons without an external item id, or belonging to items not handled
                        // in this run, are kept.
                        if (acpLocal.CdItemPedidoExterno == 0 || !listaItensAlterados.Any(a => a.CdItemPedidoExterno == acpLocal.CdItemPedidoExterno))
                        {
                            continue;
                        }

                        if (listaItemAcompanhamento == null)
                        {
                            // If the add-on request returned null, every local add-on of a
                            // collected item is deleted.
                            await dsItemAcompanhamento.Delete(acpLocal);
                        }
                        else if (!listaItemAcompanhamento.Any(a => a.cd_itens_pedido == acpLocal.CdItemPedidoExterno && a.cd_comanda_acompanhamento == acpLocal.CdAcompanhamento))
                        {
                            // Otherwise, an add-on is deleted when the server no longer lists that
                            // pair of item and add-on code.
                            await dsItemAcompanhamento.Delete(acpLocal);
                        }
                    }
                }
            }

            // False only when the full query returned no orders. It does not report whether any
            // data changed.
            return sincronizado;
        }
    }
}
