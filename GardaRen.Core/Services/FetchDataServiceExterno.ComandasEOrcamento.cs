/*
 * Reconciles comanda orders between the local data services and the server, and uploads local
 * budgets. Local rows whose parent link is 0 are sent to the server as deletions and removed
 * locally only after the server call succeeds. Server comandas are matched to local orders by
 * comanda number or external code, which links, imports or deletes orders. Local budgets go up as
 * a header plus one batch of items, and the header is deleted from the server again when the items
 * fail. Requests use a base url plus a table name and filters of the form column=eq.value, and
 * failures are appended as text to _erros.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Enums;


namespace GardaRen.Core.Services

{
    public partial class FetchDataServiceExterno : IFetchDataService
    {
        /// <summary>
        /// Items with CdPedido 0 are sent as deletions by updating the server row with
        /// exclusao_tablet set. Accompaniments with CdItemPedidoInterno 0 are deleted on the server
        /// outright. Each local row is deleted only after its server call succeeds, so a failed row
        /// stays and is selected again on a later run.
        /// </summary>
        private async Task ExcluirItensServidor(string url, IDataService<Models.ItemPedido> dsitensPedido, IDataService<Models.ItemAcompanhamento> dsItemAcompanhamento)
        {
            //vai buscar os itens pedidos no local e o acompanhamentos desses itens com o id igual a 0
            var listaItensPedidos = await dsitensPedido.Get<Models.ItemPedido>(g => g.CdPedido == 0);
            foreach (var itemLocal in listaItensPedidos)
            {
                //realiza o update de delete no servidor
                var itemSinc = new ItemPedidoDeleteSincronizacao
                {
                    cd_itens_pedido = itemLocal.CdItemPedidoExterno,
                    exclusao_tablet = true,
                    cd_funcionario_exclusao = itemLocal.CdFuncionarioExclusao ?? 0
                };


                // A null CdFuncionarioExclusao is sent as 0. Success means the update returned at
                // least one row; with none, the local item is kept.
                var atualizadoSinc = await UpdateData<ItemPedidoDeleteSincronizacao, ItemPedidoRetornoSincronizacao>(itemSinc, url + $"itens_pedido?cd_itens_pedido=eq.{itemSinc.cd_itens_pedido}");

                //deleta o registro local
                if (atualizadoSinc.Count > 0)
                    await dsitensPedido.Delete(itemLocal);
            }

            // The server filter uses both the item's external code and CdAcompanhamento, so only
            // that one pairing is removed.
            var itensAcompanhamentos = await dsItemAcompanhamento.Get<Models.ItemAcompanhamento>(g => g.CdItemPedidoInterno == 0);
            foreach (var itemAcompLocal in itensAcompanhamentos)
            {

                //realiza o update de delete no servidor
                var InserirSinc = await this.DeleteData<Models.ItemAcompanhamento>(itemAcompLocal, url + $"itens_pedido_acompanhamento?cd_itens_pedido=eq.{itemAcompLocal.CdItemPedidoExterno}&cd_comanda_acompanhamento=eq.{itemAcompLocal.CdAcompanhamento}");

                if (InserirSinc)
                {
                    //deleta o registro local
                    await dsItemAcompanhamento.Delete(itemAcompLocal);
                }
            }
        }

        /// <summary>
        /// Works in three passes over server data. First it links local orders that have no
        /// external code to server orders with the same comanda number. Next it deletes local open
        /// orders that a recently closed server order supersedes. Last it deletes server orders
        /// that duplicate another, both locally and on the server.
        /// </summary>
        private async Task BuscarComandaDuplicada(string url, List<Models.Pedido> listaPedidos, IDataService<Models.Pedido> dsPedido, IDataService<Models.ItemPedido> dsItensPedido)
        {
            // Fetches server orders in Atendida, Cancelada or Aberta with a comanda number above
            // 0, each with its items embedded through select=*,itens_pedido(*).
            var param = "?situacao=in." + Convert.ToInt32(ComandaSituacao.Atendida) + "," + Convert.ToInt32(ComandaSituacao.Cancelada) + "," + (int)ComandaSituacao.Aberta + "&nr_comanda=gt.0&select=*,itens_pedido(*)";
            var listaPedidosServidor = await this.FetchData<PedidoRetornoSincronizacao>(url + "pedido" + param);

            foreach (var pedidoServidor in listaPedidosServidor)
            {
                // Only local orders still without an external code are linked, and never to a
                // server order whose cd_pedido is 0. The Where is evaluated anew for each server
                // order. Once a local order is linked, its CdPedidoExterno is no longer 0, so a
                // second server order with the same comanda number does not relink it.
                var listaPedidoAtualizar = listaPedidos.Where(w => w.CdPedidoExterno == 0 && pedidoServidor.cd_pedido != 0 && w.NumeroComanda == pedidoServidor.nr_comanda);
                foreach (var ped in listaPedidoAtualizar)
                {
                    ped.CdPedidoExterno = pedidoServidor.cd_pedido;
                    ped.NumeroPedido = pedidoServidor.nr_pedido;
                    await dsPedido.Update(ped);
                }
            }

            // The cutoff is DateTime.Today minus five days, so it is a midnight regardless of the
            // current time, written with milliseconds. Only cd_pedido, situacao and vl_pedido are
            // requested.
            DateTime dtAtual = DateTime.Today.AddDays(-5);
            string data = dtAtual.ToString("yyyy-MM-ddTHH:mm:ss.fff");
            var param2 = "?situacao=in." + Convert.ToInt32(ComandaSituacao.Fechada) + "&dt_emissao=gt." + data + "&nr_comanda=gt.0&select=cd_pedido, situacao, vl_pedido";
            var listaPedidosFechados = await this.FetchData<PedidoRetornoSincronizacao>(url + "pedido" + param2);
            //busca na lista de pedidos no banco de dados os pedidos com a situação diferente de fechado ou cancelado (atendida / aberta)
            var listaPedidosAbertos = await dsPedido.Get<Models.Pedido>(p => p.Situacao == (int)ComandaSituacao.Atendida
                                                                           || p.Situacao == (int)ComandaSituacao.Aberta);
            //percorre a lista de pedidos abertos e compara com a lista de pedidos fechados no servidor
            foreach (var pedidoAberto in listaPedidosAbertos)
            {
                //localiza na lista de pedidos do servidor algum pedido que possua aquneles dados
                if (listaPedidosFechados.Any(a => a.cd_pedido == pedidoAberto.CdPedidoExterno
                                                  && (a.situacao == (int)ComandaSituacao.Fechada || a.situacao == (int)ComandaSituacao.Cancelada)
                                                  && (a.vl_pedido != pedidoAberto.ValorPedido && pedidoAberto.ValorPedido == 0)))
                {
                    //se existir em outro cd_pedido_interno no banco, então faz o apagar do pedido aberto e dos itens do mesmo
                    var pedidosMesmaComanda = await dsPedido.Get<Models.Pedido>(w => w.CdPedidoExterno == pedidoAberto.CdPedidoExterno && w.CdPedidoInterno != pedidoAberto.CdPedidoInterno && w.Situacao != pedidoAberto.Situacao);
                    // A local open order is deleted only when all of these hold: it matches a
                    // closed or cancelled server order by external code, its ValorPedido is 0
                    // while the server value differs, and another local order exists with the same
                    // external code, a different internal code and a different situation. Only
                    // dsPedido.Delete is called here, so item rows are not touched by this pass.
                    if (pedidosMesmaComanda != null && pedidosMesmaComanda.Count > 0)
                    {
                        await dsPedido.Delete(pedidoAberto);
                    }
                }
            }

            //verifica se existe pedidos no servidor que não estão no local (pode acontecer caso o aplicativo de o reset geral do tablet)
            var listaPedidosServidorAgrupado = listaPedidosServidor.GroupBy(g => new { nr_comanda = g.nr_comanda, nr_pedido = g.nr_pedido, vl_pedido = g.vl_pedido, vl_produtos = g.vl_produtos, dt_emissao = g.dt_emissao, observacao = g.observacao }).Select(s => s.FirstOrDefault().cd_pedido).ToList();
            var listaPedidosServidorNaoLocal = new List<PedidoRetornoSincronizacao>();

            if (listaPedidosServidorAgrupado != null && listaPedidosServidorAgrupado.Count > 0)
            {
                foreach (var itemServidor in listaPedidosServidor)
                {
                    if (!listaPedidosServidorAgrupado.Any(a => a == itemServidor.cd_pedido))
                    {
                        listaPedidosServidorNaoLocal.Add(itemServidor);
                    }
                }
            }

            //percorre a lista de pedidos que não estão no tablet e realiza a exclusão
            if (listaPedidosServidorNaoLocal.Count > 0)
            {
                foreach (var pedServidor in listaPedidosServidorNaoLocal)
                {
                    //busca dentro da lista de pedidos recebida pela ui se contém algum pedido com o mesmo cd_pedido que foi excluido no servidor, caso contenha, exclui o pedido local
                    var pedidoLocalExcluir = listaPedidos.FirstOrDefault(f => f.CdPedidoExterno == pedServidor.cd_pedido);
                    // A duplicate that exists in the passed list, matched by external code, is
                    // removed locally with its items before the server row is marked.
                    if (pedidoLocalExcluir != null)
                    {
                        await DeletarPedido(pedidoLocalExcluir, dsPedido, dsItensPedido);
                    }

                    //faz a atualização no servidor de exclusão
                    var sincExcluirPedido = new PedidoDeleteSincronizacao
                    {
                        cd_pedido = pedServidor.cd_pedido,
                        exclusao_tablet = true,
                        cd_funcionario_exclusao = Global.CdVendedor
                    };

                    // The server row is not deleted; it is marked with exclusao_tablet and
                    // Global.CdVendedor. The returned rows are not checked.
                    await this.UpdateData<PedidoDeleteSincronizacao, PedidoRetornoSincronizacao>(sincExcluirPedido, url + $"pedido?cd_pedido=eq.{pedServidor.cd_pedido}");
                }
            }
        }

        /// <summary>
        /// Imports server orders that the passed list does not hold by external code. Some server
        /// rows record this tablet (cd_tablet equal to config.CdTablet) and a cd_movimento_tablet
        /// above 0. For those, that value is used as a local key and only the external code is
        /// written back, which links the existing local order instead of importing a second copy.
        /// Every other missing order is copied in full, with its items and accompaniments.
        /// </summary>
        private async Task<bool> BuscarPedidosServidorPorComanda(string url, DateTime dhUltimaSincronizacao, List<Models.Pedido> listaPedidos, IDataService<Models.Pedido> dsPedido, IDataService<Models.ItemPedido> dsItensPedido, IDataService<Models.ItemAcompanhamento> dsItemAcompanhamento, Models.Configuracao config)
        {
            var param = "?situacao=in." + Convert.ToInt32(ComandaSituacao.Atendida) + "," + Convert.ToInt32(ComandaSituacao.Cancelada) + "," + (int)ComandaSituacao.Aberta + "&nr_comanda=gt.0&select=*,itens_pedido(*)";
            var listaPedidosServidor = await this.FetchData<PedidoRetornoSincronizacao>(url + "pedido" + param);

            foreach (var pedidoServidor in listaPedidosServidor)
            {
                if (!listaPedidos.Any(a => a.CdPedidoExterno == pedidoServidor.cd_pedido))
                {
                    //primeiro vai buscar pedidos que foram salvos no servidor pelo mesmo tablet (dados retornaram com erro)
                    if (pedidoServidor.cd_movimento_tablet > 0 && pedidoServidor.cd_tablet == config.CdTablet)
                    {
                        // cd_movimento_tablet is read as a local internal key. If no local order
                        // has that key, nothing is done for this server order.
                        var pedidoSinc = await dsPedido.Get(pedidoServidor.cd_movimento_tablet);//busca no banco interno e insere no externo
                        if (pedidoSinc != null)
                        {
                            pedidoSinc.CdPedidoExterno = pedidoServidor.cd_pedido;
                            await dsPedido.Update(pedidoSinc);
                        }
                    }
                    else
                    {
                        Models.Pedido pedidoLocal = new Models.Pedido
                        {
                            CdCondicaoPagamento = pedidoServidor.cd_condicao,
                            CdEmpresa = pedidoServidor.cd_empresa,
                            CdPedidoExterno = pedidoServidor.cd_pedido,
                            CdPessoa = pedidoServidor.cd_pessoa,
                            CdVendedor = pedidoServidor.cd_funcionario,
                            DtPedido = pedidoServidor.dt_emissao,
                            DHUltAlteracao = pedidoServidor.dh_ult_alteracao,
                            Mesa = pedidoServidor.nr_mesa,
                            NumeroComanda = pedidoServidor.nr_comanda,
                            NumeroPedido = pedidoServidor.nr_pedido,
                            Observacao = pedidoServidor.observacao,
                            QuantidadeCopos = pedidoServidor.nr_copos,
                            QuantidadePratos = pedidoServidor.nr_pratos,
                            Situacao = pedidoServidor.situacao,
                            ValorDesconto = pedidoServidor.vl_desconto,
                            NomeCliente = pedidoServidor.nome_pessoa,
                            DescricaoCopos = pedidoServidor.descricao_copos
                        };
                        // Items are gathered in memory first. Nothing is stored until the order
                        // itself has been inserted below.
                        pedidoLocal.ItemPedidoList = new MvxObservableCollection<Models.ItemPedido>();

                        List<ItemPedidoRetornoSincronizacao> itensAlteradosServidor = pedidoServidor.itens_pedido;

                        List<ItemAcompanhamentoRetornoSincronizacao> itensAcompanhamentoServidor = null;
                        // All accompaniments of the order are fetched in one request with an in.
                        // filter. For example, items 10 and 11 give ?cd_itens_pedido=in.10,11. An
                        // order without items makes no request and leaves
                        // itensAcompanhamentoServidor null.
                        if (itensAlteradosServidor.Count > 0)
                        {
                            String filtroItensPedido = String.Join(",", itensAlteradosServidor.Select(s => s.cd_itens_pedido));
                            var parametroAcompanhamento = "?cd_itens_pedido=in." + filtroItensPedido;
                            itensAcompanhamentoServidor = await this.FetchData<ItemAcompanhamentoRetornoSincronizacao>(url + "itens_pedido_acompanhamento" + parametroAcompanhamento);
                        }

                        foreach (var itemServidor in itensAlteradosServidor)
                        {
                            Models.ItemPedido itemLocal = new Models.ItemPedido
                            {
                                CdItemPedidoExterno = itemServidor.cd_itens_pedido,
                                CdProduto = itemServidor.cd_produto,
                                Observacao = itemServidor.observacao,
                                ModoPreparo = itemServidor.modo_preparo,
                                PercDesconto = itemServidor.perc_desc,
                                PrUnitario = itemServidor.pr_unitario,
                                Quantidade = itemServidor.quantidade,
                                Saldo = itemServidor.quantidade_saldo,
                                ValorAcompanhamentos = itemServidor.vl_acompanhamentos,
                                CdFuncionario = itemServidor.cd_funcionario
                            };
                            pedidoLocal.ItemPedidoList.Add(itemLocal);

                            // ItemAcompanhamentos is assigned only when the order has any
                            // accompaniments. Each item then receives just the rows whose
                            // cd_itens_pedido matches its own external code, which may leave it an
                            // empty collection.
                            if (itensAcompanhamentoServidor != null && itensAcompanhamentoServidor.Count > 0)
                            {
                                itemLocal.ItemAcompanhamentos = new MvxObservableCollection<Models.ItemAcompanhamento>();
                                foreach (var itemAcompanhamentoServidor in itensAcompanhamentoServidor.Where(w => w.cd_itens_pedido == itemLocal.CdItemPedidoExterno))
                                {
                                    Models.ItemAcompanhamento itemAcompLocal = new Models.ItemAcompanhamento
                                    {
                                        CdAcompanhamento = itemAcompanhamentoServidor.cd_comanda_acompanhamento,
                                        CdItemPedidoExterno = itemLocal.CdItemPedidoExterno,
                                        Descricao = itemAcompanhamentoServidor.descricao,
                                        Valor = itemAcompanhamentoServidor.valor
                                    };

                                    itemLocal.ItemAcompanhamentos.Add(itemAcompLocal);
                                }
                            }
                        }

                        if (pedidoLocal.Situacao == (int)ComandaSituacao.Cancelada || pedidoLocal.Situacao == (int)ComandaSituacao.Fechada)
                        {
                            // The served value sums served quantity times discounted price,
                            // rounded to 2 places. Example: Quantidade 3, Saldo 1, PrUnitario 10
                            // and PercDesconto 10 give 2 × 10 × 0.9 = 18.00.
                            pedidoLocal.ValorAtendido = Math.Round(pedidoLocal.ItemPedidoList.Sum(s => (s.Quantidade - s.Saldo) * s.PrUnitario * (1 - (s.PercDesconto / 100))), 2);
                        }

                        // The order is inserted before its items because each item copies
                        // pedidoLocal.CdPedidoInterno as read after this insert. Each
                        // accompaniment likewise copies its item's CdItemPedidoInterno after that
                        // item's insert.
                        await dsPedido.Insert(pedidoLocal);
                        foreach (var itemLocalAdd in pedidoLocal.ItemPedidoList)
                        {
                            itemLocalAdd.CdPedido = pedidoLocal.CdPedidoInterno;
                            await dsItensPedido.Insert(itemLocalAdd);

                            if (itemLocalAdd.ItemAcompanhamentos != null && itemLocalAdd.ItemAcompanhamentos.Count > 0)
                            {
                                foreach (var itemAcompInterno in itemLocalAdd.ItemAcompanhamentos)
                                {
                                    if (itemAcompInterno.CdItemPedidoExterno == itemLocalAdd.CdItemPedidoExterno)
                                    {
                                        itemAcompInterno.CdItemPedidoInterno = itemLocalAdd.CdItemPedidoInterno;
                                        await dsItemAcompanhamento.Insert(itemAcompInterno);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Returns true whenever the loop completes; skipped or unmatched server orders are not
            // reported.
            return true;
        }

        /// <summary>
        /// Deletes each item row in ItemPedidoList and then the order row, children before parent.
        /// Accompaniments are not deleted here.
        /// </summary>
        private async Task DeletarPedido(Models.Pedido pedido, IDataService<Models.Pedido> dsPedido, IDataService<Models.ItemPedido> dsItensPedido)
        {
            //exclui os itens
            foreach (var itemPedido in pedido.ItemPedidoList)
            {
                await dsItensPedido.Delete(itemPedido);
            }

            //exclui o pedido
            await dsPedido.Delete(pedido);
        }

        /// <summary>
        /// Uploads local budgets (Situacao Orcamento with OrdemCompra false) one at a time. The
        /// header goes to orcamento and its items go as one batch to itens_orc. Only when both
        /// succeed does the local order move to Aberta, so a failed budget keeps Orcamento and is
        /// selected again on the next run.
        /// </summary>
        private async Task<bool> SincronizarOrcamento(string url, DateTime dhSincronizacaoAtual, Models.Configuracao config, IDataService<Models.Pedido> dsPedido, IDataService<Models.ItemPedido> dsitensPedido, 
                                                        IDataService<Models.Pessoa> dsPessoa, IDataService<Models.TabelaPreco> dsTabelaPreco,
                                                        float output, float inputStart, float inputEnd, float outputStart, float outputEnd, IProgressDialog pDialog)
        {
            var listaPedidos = await dsPedido.Get<Models.Pedido>(p => p.Situacao == (int)ComandaSituacao.Orcamento && p.OrdemCompra == false);
            // houveErro makes the error text go into _erros at most once per call, carrying the
            // date of the first failing budget.
            bool houveErro = false;
            int pos = 0;
            while (pos < listaPedidos.Count)
            {
                var pedido = listaPedidos[pos];

                if (pedido.CdPessoa > 0)
                {
                    pedido.Pessoa = await dsPessoa.Get(pedido.CdPessoa);
                }

                if (pedido.CdTabelaPreco > 0)
                {
                    pedido.TabelaPreco = await dsTabelaPreco.Get(pedido.CdTabelaPreco);
                }

                // The customer is sent by its external code, or 0 when there is none. A DtPedido
                // of DateTime.MinValue is replaced by dhSincronizacaoAtual.
                var orcamentoSinc = new OrcamentoSincronizacao
                {
                    cd_condicao = pedido.CdCondicaoPagamento,
                    cd_empresa = config.CdEmpresa,
                    cd_funcionario = pedido.CdVendedor,
                    cd_pessoa = pedido.Pessoa?.CdPessoaExterno ?? 0, //pessoa consumidor no caso de comanda consumo
                    cd_tabela_preco = pedido?.TabelaPreco?.CdTabelaPreco ?? 0,
                    data = pedido.DtPedido == DateTime.MinValue ? dhSincronizacaoAtual : pedido.DtPedido,
                    vl_desconto_geral = pedido.ValorDesconto,
                    vl_acrescimo = pedido.ValorAcrescimo,
                    observacao = pedido.Observacao
                };

                var listaItensPedidos = await dsitensPedido.Get<Models.ItemPedido>(p => p.CdPedido == pedido.CdPedidoInterno);
                pedido.ItemPedidoList = new MvxObservableCollection<Models.ItemPedido>(listaItensPedidos);

                // The header discount is the sum of the items' VlDescItemPed. The order-wide
                // discount is sent separately as vl_desconto_geral.
                orcamentoSinc.vl_desconto = pedido.ItemPedidoList != null ? pedido.ItemPedidoList.Sum(s => s.VlDescItemPed) : 0;

                orcamentoSinc.vl_orc = pedido.ValorPedido;
                orcamentoSinc.vl_produtos = pedido.ValorProdutos;

                //realiza o insert no servidor
                var InserirSinc = (await this.InsertData<OrcamentoSincronizacao, OrcamentoRetornoSincronizacao>(orcamentoSinc, url + "orcamento")).FirstOrDefault();

                //atualiza o número do pedido local e adiciona os itens de pedido como sincronizados
                if (InserirSinc == null)
                {
                    // An empty insert result counts as failure. The order is left unchanged and
                    // pos still advances, so the loop moves on.
                    if (!houveErro)
                    {
                        houveErro = true;
                        _erros += $"\nHouve um erro ao sincronizar um ou mais pedidos do dia {orcamentoSinc.data:d}";
                    }
                    pos++;
                    continue;
                }

                //cria uma lista de itens pedido para inserir no servidor
                var itensPedidoListSince = new List<ItemOrcamentoSincronizacao>();
                foreach (var item in listaItensPedidos)
                {
                    var itemPedSinc = new ItemOrcamentoSincronizacao
                    {
                        cd_orcamento = InserirSinc.cd_orcamento,
                        cd_produto = item.CdProduto,
                        cd_tabela_preco_produto = item.CdTabelaPrecoProduto,
                        perc_desc = item.PercDesconto,
                        vl_desconto = item.VlDescItemPed,
                        pr_unitario = item.PrUnitario,
                        quantidade = item.Quantidade,
                        vl_produto = item.ValorTotal,
                        observacao = item.Observacao,
                        descricao_produto = item.DescricaoProdutoAlterada
                    };

                    itensPedidoListSince.Add(itemPedSinc);
                }

                //realiza o insert no servidor
                var itensPedidoSinc = listaItensPedidos.Count > 0 ? await this.InsertData<List<ItemOrcamentoSincronizacao>, ItemOrcamentoSincronizacao>(itensPedidoListSince, url + "itens_orc") : null;

                // Success means either the order had no items, so no batch was sent, or the batch
                // insert returned at least one row.
                if (listaItensPedidos.Count <= 0 || itensPedidoSinc.Count > 0)
                {
                    pedido.Situacao = (int)ComandaSituacao.Aberta;
                    await dsPedido.Update(pedido);

                    // Maps the position linearly from the input range onto the output range.
                    // Example: inputStart 0, inputEnd 10, outputStart 20, outputEnd 40 and pos 5
                    // give 20 + 2 × 5 = 30. output is a by-value parameter, so the caller's
                    // variable does not change.
                    output = outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart)) * (pos - inputStart);
                    if (pDialog != null && output != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)output;
                    }
                }
                else
                {
                    // The header inserted above is deleted from the server again, leaving no
                    // half-sent budget there. The local order stays Orcamento for a later run.
                    await this.DeleteData<OrcamentoRetornoSincronizacao>(InserirSinc, url + $"orcamento?cd_orcamento=eq.{InserirSinc.cd_orcamento}");
                    if (!houveErro)
                    {
                        houveErro = true;
                        _erros += $"\nHouve um erro ao sincronizar um ou mais pedidos do dia {orcamentoSinc.data:d}";
                    }
                }
                pos++;
            }
            return true;
        }
    }
}
