/*
 * Pushes locally changed restaurant orders, their items and the items' accompaniments to a remote
 * REST service, and writes the server-assigned ids back into the local stores. The method first
 * runs four helper steps in a fixed order: excluding deleted items, checking duplicated comandas,
 * SynchronizeData and BuscarPedidosServidorPorComanda. It then reloads the orders to send and
 * walks them one by one. For each order it inserts or updates the order header, then the items,
 * then the accompaniments, because each child row needs its parent's external id. It optionally
 * moves a progress dialog along the way.
 */
using MvvmValidation;
using Plugin.Settings;
using GardaRen.Core.Models;
using Sender.ApiPos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace GardaRen.Core.Services
{
    public partial class FetchDataServiceExterno : IFetchDataService
    {
        /// <summary>
        /// Faz a sincronização de informações do pedido com a nuvem.
        /// </summary>
        private async Task<bool> SincronizarPedidoInterno(string url, DateTime dhUltimaSincronizacao, DateTime dhSincronizacaoAtual, Configuracao config, IDataService<Pedido> dsPedido, IDataService<ItemPedido> dsItensPedido, IDataService<ItemAcompanhamento> dsItemAcompanhamento, IDataService<Acompanhamento> dsAcompanhamento, float? output = null, float? inputStart = null, float? inputEnd = null, float? outputStart = null, float? outputEnd = null, Acr.UserDialogs.IProgressDialog pDialog = null, int idUnico = 0)
        {
            // The window is yesterday 00:00 inclusive to tomorrow 00:00 exclusive. If today is the
            // 10th, orders dated any time on the 9th or 10th are loaded even when their Situacao
            // is 1 or 4.
            var dateCompare1 = DateTime.Today.AddDays(-1);
            var dateCompare2 = DateTime.Today.AddDays(1);
            // This list feeds the three helper calls below; it is replaced further down once those
            // calls have changed the local data.
            var listaPedidos = await dsPedido.Get<Pedido>(p => (p.Situacao != 1 && p.Situacao != 4) || ((p.DtPedido >= dateCompare1 && p.DtPedido < dateCompare2)));
            //1º Excluir itens excluídos primeiro
            await ExcluirItensServidor(url, dsItensPedido, dsItemAcompanhamento);
            //2° Verificar Comandas Duplicadas
            await BuscarComandaDuplicada(url, listaPedidos, dsPedido, dsItensPedido);
            //3º Buscar pedidos que tem alguma alteração no servidor
            await SynchronizeData(url, listaPedidos, dsPedido, dsItensPedido, dsItemAcompanhamento, null, config, idUnico);
            //4º Buscar Pedidos do servidor referente ao tablet, retorna pedidos com situação diferente de 1 e 2
            await BuscarPedidosServidorPorComanda(url, dhUltimaSincronizacao, listaPedidos, dsPedido, dsItensPedido, dsItemAcompanhamento, config);
            //5º Atualizar Pedidos do servidor que estão locais
            if (idUnico > 0)
                listaPedidos = await dsPedido.Get<Pedido>(p => p.Situacao != 1 && p.Situacao != 4 && p.CdPedidoInterno == idUnico);
            else
                listaPedidos = await dsPedido.Get<Pedido>(p => p.Situacao != 1 && p.Situacao != 4 && (p.DadosAlterados || p.Excluir));
            // An index is used instead of foreach because the loop skips ahead with continue and
            // stops with break, and because pos also drives the progress value at the end.
            int pos = 0;
            string query;
            while (pos < listaPedidos.Count)
            {
                var pedido = listaPedidos[pos];
                var precisaSalvar = false;
                //Obtém os itens do pedido que é não excluídos.
                var listaItensPedidos = await dsItensPedido.Get<ItemPedido>(p => p.CdPedido == pedido.CdPedidoInterno);
                pedido.ItemPedidoList = new MvvmCross.ViewModels.MvxObservableCollection<ItemPedido>(listaItensPedidos);
                // An order with no external id may already exist on the server under the same
                // comanda number, for example when an earlier insert reached the server but its
                // reply was lost. This block looks for it before anything new is inserted.
                if (pedido.CdPedidoExterno == 0)
                {
                    // Filters use the column=op.value form, and select=*,itens_pedido(*) embeds
                    // each order's items in the reply. For comanda 12 the string ends in
                    // "&nr_comanda=eq.12&select=*,itens_pedido(*)". GetHashCode on an enum yields
                    // its underlying number.
                    query = "?situacao=in." + StatusPedido.AbertoTablet.GetHashCode() + "," + StatusPedido.AbertoAndroid.GetHashCode() + "," + StatusPedido.Imprimindo.GetHashCode() +
                                                "&nr_comanda=eq." + pedido.NumeroComanda + "&select=*,itens_pedido(*)";
                    var retPedidos = await FetchData<PedidoRetornoSincronizacao>(url + "pedido" + query);
                    if (retPedidos != null && retPedidos.Count > 0)
                    {
                        // Only the first matching server order is adopted, even when several open
                        // orders share the comanda.
                        pedido.CdPedidoExterno = retPedidos.First().cd_pedido;
                        pedido.NumeroPedido = retPedidos.First().nr_pedido;
                        foreach (var it in retPedidos.First().itens_pedido)
                        {
                            var newItem = new ItemPedido()
                            {
                                CdFuncionario = it.cd_funcionario,
                                CdItemPedidoExterno = (int)it.cd_itens_pedido,
                                CdPedidoExterno = (int)it.cd_pedido,
                                CdProduto = it.cd_produto,
                                Observacao = it.observacao,
                                PrUnitario = it.pr_unitario,
                                PercDesconto = it.perc_desc,
                                Quantidade = it.quantidade,
                                Saldo = it.quantidade_saldo,
                                ValorTotal = it.vl_produto
                            };
                            //Fiz dessa maneira para evitar que chame o salvar do dados alterado.
                            pedido.ItemPedidoList.Add(newItem);
                        }
                        // verifica se tem algum pedido aberto com a mesma comanda
                        var auxId = retPedidos.First().cd_pedido;
                        // Another local order may already point to the same server order. That
                        // copy and its items are removed so that only one local order maps to each
                        // external id.
                        var duplicado = await dsPedido.Get<Pedido>(p => p.CdPedidoExterno == auxId && p.CdPedidoInterno != pedido.CdPedidoInterno);
                        if (duplicado != null && duplicado.Count > 0)
                        {
                            foreach (var itPed in duplicado.First().ItemPedidoList)
                            {
                                await dsItensPedido.Delete(itPed);
                            }
                            await dsPedido.Delete(duplicado.First());
                        }
                        //Verificar se o pedido pai foi atualizado com algum dado.
                        precisaSalvar = true;
                    }
                }
                // This check is repeated because the block above may have just filled
                // CdPedidoExterno. An order matched on the server then takes the update branch and
                // is not inserted a second time.
                if (pedido.CdPedidoExterno == 0)
                {
                    // cd_pessoa is always sent as 1. cd_movimento_tablet carries the local order
                    // id only when a tablet code is configured; otherwise it is 0.
                    var pedidoSinc = new PedidoSincronizacao
                    {
                        cd_empresa = config.CdEmpresa,
                        cd_funcionario = pedido.CdVendedor,
                        cd_pessoa = 1,
                        nr_comanda = pedido.NumeroComanda,
                        nr_mesa = pedido.Mesa,
                        nr_pratos = pedido.QuantidadePratos,
                        nr_copos = pedido.QuantidadeCopos,
                        nome_pessoa = pedido.NomeCliente,
                        dt_emissao = pedido.DtPedido == DateTime.MinValue ? dhSincronizacaoAtual : pedido.DtPedido,
                        situacao = config.SalvarPedidoPendente ? StatusPedido.AbertoTablet.GetHashCode() : StatusPedido.Imprimindo.GetHashCode(),
                        observacao = pedido.Observacao,
                        vl_desconto = pedido.ValorDesconto,
                        vl_acrescimo = pedido.ValorAcrescimo,
                        cd_condicao = pedido.CdCondicaoPagamento,
                        cd_tablet = config.CdTablet,
                        cd_movimento_tablet = config.CdTablet > 0 ? pedido.CdPedidoInterno : 0,
                        pedido_android = false,
                        cd_ambiente = pedido.CdAmbiente,
                        descricao_copos = pedido.DescricaoCopos,
                        dh_ult_alteracao = pedido.DHUltAlteracao,
                        vl_pedido = pedido.ValorPedido,
                        vl_produtos = pedido.ValorProdutos,
                        vl_acompanhamentos = pedido.ValorAcompanhamentos
                    };
                    // The order never reached the server, so deleting it locally is enough and no
                    // request is made. pos must be advanced before continue, or the loop would
                    // repeat this order.
                    if (pedido.Excluir)
                    {
                        await DeletarPedido(pedido, dsPedido, dsItensPedido);
                        pos += 1;
                        continue;
                    }
                    else
                    {
                        // When the insert returns no row, break ends the whole loop. The remaining
                        // orders are not sent in this run, and the method still returns true.
                        var retInsertPedido = await InsertData<PedidoSincronizacao, PedidoRetornoSincronizacao>(pedidoSinc, url + "pedido");
                        var retPedido = retInsertPedido.FirstOrDefault();
                        if (retPedido == null)
                            break;
                        // The server's id, order number and status replace the local ones, so the
                        // next run takes the update branch. DescricaoCopos is cleared once it has
                        // been sent.
                        pedido.CdPedidoExterno = retPedido.cd_pedido;
                        pedido.NumeroPedido = retPedido.nr_pedido;
                        pedido.Situacao = retPedido.situacao;
                        pedido.DescricaoCopos = string.Empty;
                        await dsPedido.Update(pedido);
                    }
                }
                else
                {
                    // The update carries the company code stored on the order; the check below
                    // falls back to the configured company when that code is 0. A null
                    // CdFuncionarioExclusao is sent as 0.
                    var pedidoSincUp = new PedidoUpdateSincronizacao
                    {
                        cd_pedido = pedido.CdPedidoExterno,
                        cd_empresa = pedido.CdEmpresa,
                        cd_funcionario = pedido.CdVendedor,
                        cd_pessoa = 1,
                        nr_pedido = pedido.NumeroPedido,
                        nr_comanda = pedido.NumeroComanda,
                        nr_mesa = pedido.Mesa,
                        nr_pratos = pedido.QuantidadePratos,
                        nr_copos = pedido.QuantidadeCopos,
                        nome_pessoa = pedido.NomeCliente,
                        dt_emissao = pedido.DtPedido == DateTime.MinValue ? dhSincronizacaoAtual : pedido.DtPedido,
                        dh_ult_alteracao = pedido.DHUltAlteracao,
                        observacao = pedido.Observacao,
                        vl_desconto = pedido.ValorDesconto,
                        cd_ambiente = pedido.CdAmbiente,
                        descricao_copos = pedido.DescricaoCopos,
                        vl_pedido = pedido.ValorPedido,
                        vl_produtos = pedido.ValorProdutos,
                        vl_acompanhamentos = pedido.ValorAcompanhamentos,
                        cd_funcionario_exclusao = pedido.CdFuncionarioExclusao ?? 0
                    };
                    if (pedidoSincUp.cd_empresa == 0)
                    {
                        pedidoSincUp.cd_empresa = config.CdEmpresa;
                    }
                    // A deleted order is removed locally first. The server row is then updated
                    // with exclusao_tablet set, so it is flagged rather than removed.
                    if (pedido.Excluir)
                    {
                        await DeletarPedido(pedido, dsPedido, dsItensPedido);
                        await UpdateData<PedidoDeleteSincronizacao, PedidoRetornoSincronizacao>(new PedidoDeleteSincronizacao
                        {
                            cd_pedido = pedidoSincUp.cd_pedido,
                            exclusao_tablet = true,
                            cd_funcionario_exclusao = pedidoSincUp.cd_funcionario_exclusao,
                        }, url + string.Format("pedido?cd_pedido=eq.{0}", pedidoSincUp.cd_pedido));
                    }
                    else
                    {
                        // The filter cd_pedido=eq.N makes the update touch only the server row
                        // with that external id.
                        await UpdateData<PedidoUpdateSincronizacao, PedidoRetornoSincronizacao>(pedidoSincUp, url + string.Format("pedido?cd_pedido=eq.{0}", pedidoSincUp.cd_pedido));
                    }
                    // The local row is saved only if something changed: copy text still pending,
                    // edited data, or a server match adopted above. Clearing DadosAlterados keeps
                    // the order out of the next run's reload unless it is edited again.
                    if (!string.IsNullOrEmpty(pedido.DescricaoCopos) || pedido.DadosAlterados || precisaSalvar)
                    {
                        pedido.DescricaoCopos = string.Empty;
                        pedido.DadosAlterados = false;
                        await dsPedido.Update(pedido);
                    }
                    // A deleted order has no items to send, so the item stage is skipped.
                    if (pedido.Excluir)
                    {
                        pos += 1;
                        continue;
                    }
                }

                // Per-order buffers: new items to insert, existing items that may need an update,
                // accompaniments to insert, and their outgoing payloads.
                List<ItemPedidoSincronizacao> listaItensPedidoInsertSincronizacao = new List<ItemPedidoSincronizacao>();
                List<ItemPedidoRetornoSincronizacao> listaItensPedidoUpdateSincronizacao = new List<ItemPedidoRetornoSincronizacao>();
                List<ItemAcompanhamento> listaItensAcompanhamentos = new List<ItemAcompanhamento>();
                List<ItemAcompanhamentoSincronizacao> listaItensAcompanhamentoInsertSicronizacao = new List<ItemAcompanhamentoSincronizacao>();
                // Each item falls into one of three cases. With no external id it is sent as new.
                // With an external id but no internal id it exists only on the server and is
                // stored locally. With both ids it is prepared as an update.
                foreach (var item in listaItensPedidos)
                {
                    if (item.CdItemPedidoExterno == 0)
                    {
                        ItemPedidoSincronizacao itemPedidoSinc = new ItemPedidoSincronizacao()
                        {
                            cd_pedido = pedido.CdPedidoExterno,
                            cd_produto = item.CdProduto,
                            perc_desc = item.PercDesconto,
                            vl_acompanhamentos = item.ValorAcompanhamentos,
                            vl_desconto = System.Math.Round(item.Quantidade * item.PrUnitario - (item.ValorTotal - (item.ValorAcompanhamentos)), 2),
                            pr_unitario = item.PrUnitario,
                            quantidade = item.Quantidade,
                            vl_produto = item.ValorTotal,
                            observacao = item.Observacao,
                            modo_preparo = item.ModoPreparo,
                            cd_tabela_preco_produto = item.CdTabelaPrecoProduto,
                            cd_tablet = config.CdTablet,
                            cd_movimento_tablet = config.CdTablet > 0 ? item.CdItemPedidoInterno : 0,
                            cd_funcionario = item.CdFuncionario
                        };
                        var acomps = string.Empty;
                        // Every accompaniment of a new item is queued, because none of them can
                        // exist on the server before their item does.
                        var listaAcompanhamento = await dsItemAcompanhamento.Get<ItemAcompanhamento>(p => p.CdItemPedidoInterno == item.CdItemPedidoInterno);
                        if (listaAcompanhamento != null && listaAcompanhamento.Count > 0)
                        {
                            foreach (var itemAcomp in listaAcompanhamento)
                            {
                                listaItensAcompanhamentos.Add(itemAcomp);
                            }
                            // The descriptions are joined with a newline and dash between them and
                            // no dash before the first. "A" and "B" become "A\n - B"; an item
                            // without accompaniments sends an empty string.
                            acomps = string.Join("\n - ", listaAcompanhamento.Select(s => s.Descricao));
                        }
                        itemPedidoSinc.texto_acompanhamentos = acomps;
                        listaItensPedidoInsertSincronizacao.Add(itemPedidoSinc);
                    }
                    else if (item.CdItemPedidoInterno == 0)
                    {
                        // The item is written to the local store only; it is not added to either
                        // outgoing list.
                        await dsItensPedido.Insert(item);
                    }
                    else
                    {
                        ItemPedidoRetornoSincronizacao itemPedidoSinc = new ItemPedidoRetornoSincronizacao()
                        {
                            cd_itens_pedido = item.CdItemPedidoExterno,
                            cd_pedido = pedido.CdPedidoExterno,
                            cd_produto = item.CdProduto,
                            perc_desc = item.PercDesconto,
                            vl_desconto = System.Math.Round(item.Quantidade * item.PrUnitario - (item.ValorTotal - (item.ValorAcompanhamentos)), 2),
                            pr_unitario = item.PrUnitario,
                            quantidade = item.Quantidade,
                            quantidade_saldo = item.Saldo,
                            vl_produto = item.ValorTotal,
                            vl_acompanhamentos = item.ValorAcompanhamentos,
                            observacao = item.Observacao,
                            modo_preparo = item.ModoPreparo,
                            cd_funcionario = item.CdFuncionario,
                        };
                        // Only items whose price changed are flagged to be sent. The local flag is
                        // cleared and saved before the server call, so a failed update is not
                        // retried from this flag.
                        if (item.PrecoAlterado)
                        {
                            itemPedidoSinc.Alterado = true;
                            item.PrecoAlterado = false;
                            await dsItensPedido.Update(item);
                        }
                        var acomps = string.Empty;
                        var listaAcompanhamento = await dsItemAcompanhamento.Get<ItemAcompanhamento>(p => p.CdItemPedidoInterno == item.CdItemPedidoInterno);
                        if (listaAcompanhamento != null && listaAcompanhamento.Count > 0)
                        {
                            // For an existing item, only accompaniments not yet linked to an
                            // external item are queued. The summary text below still lists all of
                            // them.
                            foreach (var itemAcomp in listaAcompanhamento.Where(w => w.CdItemPedidoExterno == 0))
                            {
                                listaItensAcompanhamentos.Add(itemAcomp);
                            }
                            acomps = string.Join("\n - ", listaAcompanhamento.Select(s => s.Descricao));
                        }
                        itemPedidoSinc.texto_acompanhamentos = acomps;
                        listaItensPedidoUpdateSincronizacao.Add(itemPedidoSinc);
                    }
                }
                List<ItemPedidoRetornoSincronizacao> itensInsert = null;
                if (listaItensPedidoInsertSincronizacao.Count > 0)
                {
                    // All new items of the order go to the server in one request.
                    itensInsert = await InsertData<List<ItemPedidoSincronizacao>, ItemPedidoRetornoSincronizacao>(listaItensPedidoInsertSincronizacao, url + "itens_pedido");
                    if (itensInsert != null && itensInsert.Count > 0)
                    {
                        foreach (var it in listaItensPedidos.Where(w => w.CdItemPedidoExterno == 0))
                        {
                            // The reply rows are matched back to local items by product, price,
                            // quantity and discount. Alocado marks a row once it is used, so two
                            // identical items, such as two equal drinks, each receive a different
                            // server row. An item with no match keeps external id 0.
                            var aux = itensInsert.FirstOrDefault(f => f.cd_produto == it.CdProduto && f.pr_unitario == it.PrUnitario && f.quantidade == it.Quantidade && f.perc_desc == it.PercDesconto && !f.Alocado);
                            if (aux != null)
                            {
                                aux.Alocado = true;
                                it.CdItemPedidoExterno = aux.cd_itens_pedido;
                                it.CdPedidoExterno = aux.cd_pedido;
                                await dsItensPedido.Update(it);
                            }
                        }
                    }
                }
                if (listaItensAcompanhamentos != null && listaItensAcompanhamentos.Count > 0)
                {
                    // The whole accompaniment catalog is loaded once per order to fill description
                    // and value.
                    var acomps = await dsAcompanhamento.Get<Acompanhamento>();
                    foreach (var itemAcomp in listaItensAcompanhamentos)
                    {
                        var itemPedido = listaItensPedidos.Where(w => w.CdItemPedidoInterno == itemAcomp.CdItemPedidoInterno).SingleOrDefault();
                        // An accompaniment is sent only when its item now has an external id.
                        // Accompaniments of items whose insert failed or found no match are left
                        // out.
                        if (itemPedido != null && itemPedido.CdItemPedidoExterno > 0)
                        {
                            // SingleOrDefault throws if the catalog holds more than one entry with
                            // the same code. A missing entry sends a null description and a value
                            // of 0.
                            var aux = acomps.Where(w => w.CdAcompanhamento == itemAcomp.CdAcompanhamento).SingleOrDefault();
                            listaItensAcompanhamentoInsertSicronizacao.Add(new ItemAcompanhamentoSincronizacao()
                            {
                                cd_itens_pedido = itemPedido.CdItemPedidoExterno,
                                cd_comanda_acompanhamento = itemAcomp.CdAcompanhamento,
                                descricao = aux?.Descricao,
                                valor = aux?.Valor ?? 0M
                            });
                        }
                    }

                    if (listaItensAcompanhamentoInsertSicronizacao != null && listaItensAcompanhamentoInsertSicronizacao.Count > 0)
                    {
                        // All accompaniments of the order are posted in a single request.
                        var itensAcompInsert = await InsertData<List<ItemAcompanhamentoSincronizacao>, ItemAcompanhamentoRetornoSincronizacao>(listaItensAcompanhamentoInsertSicronizacao, url + "itens_pedido_acompanhamento");
                        if (itensAcompInsert != null && itensAcompInsert.Count > 0)
                        {
                            foreach (var itemInsertAcomp in listaItensAcompanhamentos)
                            {
                                // Only accompaniments still unlinked are stamped with their item's
                                // external id and saved. This stops them from being queued again
                                // as new in later runs.
                                if (itemInsertAcomp.CdItemPedidoExterno == 0)
                                {
                                    itemInsertAcomp.CdItemPedidoExterno = listaItensPedidos.First(f => f.CdItemPedidoInterno == itemInsertAcomp.CdItemPedidoInterno).CdItemPedidoExterno;
                                    await dsItemAcompanhamento.Update(itemInsertAcomp);
                                }
                            }
                        }
                    }
                }
                if (listaItensPedidoUpdateSincronizacao.Count > 0)
                {
                    // Existing items are sent one request each, and only those flagged above as
                    // price-changed.
                    foreach (var itemPedidoSinc in listaItensPedidoUpdateSincronizacao.Where(w => w.Alterado))
                    {
                        await UpdateData<ItemPedidoRetornoSincronizacao, ItemPedidoRetornoSincronizacao>(itemPedidoSinc, url + string.Format("itens_pedido?cd_itens_pedido=eq.{0}", itemPedidoSinc.cd_itens_pedido));
                    }
                }
                if (pDialog != null)
                {
                    // pos is mapped linearly from the input range to the output range. With input
                    // 0 to 10, output 50 to 100 and pos 4, the result is 50 + (50 / 10) × 4 = 70.
                    output = outputStart + (outputEnd - outputStart) / (inputEnd - inputStart) * ((float)pos - inputStart);
                    // The dialog is written only when the value changes, and the percentage is
                    // truncated to an integer.
                    if (output != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)output;
                    }
                }
                itensInsert = null;
                pos += 1;
            }
            // True is returned whenever the loop ends, whether every order was processed or it
            // stopped early at the break.
            return true;
        }
    }
}
