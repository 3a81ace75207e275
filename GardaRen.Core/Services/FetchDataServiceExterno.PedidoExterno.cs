/*
 * Sends the device's open orders to a remote service and brings back what the service assigns or
 * changes. SincronizarPedidoExterno walks local open orders and does one of three things with
 * each: marks orders with no customer as Faturar, links orders whose external id already exists
 * remotely, or posts the order header and then its items. A shared _erros string collects at most
 * one failure message per call. Afterwards it can prune old local orders, and
 * BuscarPedidosSituacaoAlterada copies remote situation changes onto local orders matched by
 * external code.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using GardaRen.Core.Models;
using GardaRen.Core.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace GardaRen.Core.Services
{
    public partial class FetchDataServiceExterno : IFetchDataService
    {
        public Task<string> SincronizarEstorno(Pedido pedido, IDataServiceFactory dataServiceFactory, IFileService fileService)
        {
            throw new NotImplementedException("Sincronização de estornos não foi implementada neste módulo");
        }

        /// <summary>
        /// Progress maps pos linearly from [inputStart, inputEnd] onto [outputStart, outputEnd],
        /// and the incoming output value is overwritten each time. The method returns true once the
        /// loop, pruning and situation refresh finish, and per-order failures are reported only
        /// through _erros.
        /// </summary>
        async Task<bool> SincronizarPedidoExterno(string url,
            DateTime dhUltimaSincronizacao,
            DateTime dhSincronizacaoAtual,
            Configuracao config,
            IDataService<Pedido> dsPedido,
            IDataService<ItemPedido> dsitensPedido,
            IDataService<Pessoa> dsPessoa,
            IDataService<TabelaPreco> dsTabelaPreco,
            float output,
            float inputStart,
            float inputEnd,
            float outputStart,
            float outputEnd,
            IProgressDialog pDialog,
            TabletSincronizacao tabletAtual)
        {
            // Only orders still Aberto that are neither exchanges (Troca) nor purchase orders
            // (OrdemCompra) are candidates for sending.
            List<Pedido> listaPedidos = await dsPedido.Get<Pedido>(p => p.Situacao == (int)SituacaoPedido.Aberto &&
            p.Troca == false &&
            p.OrdemCompra == false
            );

            // Sorting by internal code fixes the order in which orders are sent, and pos in the
            // progress formula follows this sorted position.
            listaPedidos = listaPedidos.OrderBy(o => o.CdPedidoInterno).ToList();
            // Guards the error message so it is appended once per call, carrying the emission date
            // of the first order that failed.
            bool houveErro = false;

            for (var pos = 0; pos < listaPedidos.Count; pos++)
            {
                var pedido = listaPedidos[pos];

                //PREENCHE OS DADOS DA PESSOA E DA TABELA, SE HOUVER
                if (pedido.CdPessoa > 0)
                    pedido.Pessoa = await dsPessoa.Get(pedido.CdPessoa);
                if (pedido.CdTabelaPreco > 0)
                    pedido.TabelaPreco = await dsTabelaPreco.Get(pedido.CdTabelaPreco);

                // The payload below reads Pessoa.CdPessoaExterno, so an order without a customer
                // cannot be sent. It is moved to Faturar locally instead, which also stops it from
                // being picked up as Aberto again.
                if (pedido.Pessoa == null)
                {
                    pedido.Situacao = (int)SituacaoPedido.Faturar;
                    await dsPedido.Update(pedido);
                    continue;
                }

                // If the remote side already holds an order with this external id, only its code
                // and number are copied back, so a re-run does not post a duplicate.
                if (!string.IsNullOrEmpty(pedido.IdPedidoExterno))
                {
                    var options = "?id_pedido_externo=eq." + pedido.IdPedidoExterno
                                    + "&select=*,itens_pedido(*)";

                    var listaPedidosExterno = await FetchData<PedidoRetornoSincronizacao>(url + "pedido" + options);
                    if (listaPedidosExterno != null && listaPedidosExterno.Count > 0)
                    {
                        pedido.CdPedidoExterno = listaPedidosExterno.First().cd_pedido;
                        pedido.NumeroPedido = listaPedidosExterno.First().nr_pedido;
                        await dsPedido.Update(pedido);
                        // Example: with inputStart 0, inputEnd 10, outputStart 20, outputEnd 40
                        // and pos 5, output is 20 + (20 / 10) * 5 = 30.
                        output = outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart)) * (pos - inputStart);
                        // The dialog is updated only when the value differs, and the fraction is
                        // truncated by the int cast.
                        if (pDialog != null && output != pDialog.PercentComplete)
                            pDialog.PercentComplete = (int)output;
                        continue;
                    }
                }

                var pedidoSinc = new PedidoSincronizacao()
                {
                    cd_condicao = pedido.CdCondicaoPagamento,
                    cd_forma_pagto = pedido.CdFormaPagamento,
                    cd_empresa = config.CdEmpresa,
                    cd_funcionario = pedido.CdVendedor,
                };
                // A zero price table code is sent when the order has no table loaded.
                pedidoSinc.cd_tabela_preco = pedido.TabelaPreco == null ? 0 : pedido.TabelaPreco.CdTabelaPreco;
                pedidoSinc.cd_pessoa = pedido.Pessoa.CdPessoaExterno;
                // An unset order date (DateTime.MinValue) is replaced by the current
                // synchronization time.
                pedidoSinc.dt_emissao = pedido.DtPedido == DateTime.MinValue ? dhSincronizacaoAtual : pedido.DtPedido;
                pedidoSinc.situacao = config.SalvarPedidoPendente ? (int)SituacaoPedidoExterno.Pendente : (int)SituacaoPedidoExterno.Faturar;
                pedidoSinc.observacao = pedido.Observacao;
                pedidoSinc.vl_desconto = pedido.ValorDesconto;
                pedidoSinc.vl_acrescimo = pedido.ValorAcrescimo;
                pedidoSinc.vl_frete = pedido.ValorFrete;
                // An unset delivery date, null or MinValue, is sent as a null date with an empty
                // hour. Otherwise the hour goes separately as "HH:mm", for example "14:05".
                pedidoSinc.dt_entrega = pedido.DtHrEntregaPed == null || pedido.DtHrEntregaPed == DateTime.MinValue ? null : pedido.DtHrEntregaPed;
                pedidoSinc.hora_entrega = pedido.DtHrEntregaPed == null || pedido.DtHrEntregaPed == DateTime.MinValue ? "" : pedido.DtHrEntregaPed.Value.ToString("HH:mm");
                pedidoSinc.pedido_android = true;
                pedidoSinc.id_pedido_externo = pedido.IdPedidoExterno;

                // Items are loaded by the order's internal code and also attached to the order so
                // the discount sum below can be taken from them.
                var listaItensPedidos = await dsitensPedido.Get<ItemPedido>(p => p.CdPedido == pedido.CdPedidoInterno);
                pedido.ItemPedidoList = new MvvmCross.ViewModels.MvxObservableCollection<ItemPedido>(listaItensPedidos);

                pedidoSinc.vl_desconto_itens = pedido.ItemPedidoList == null ? 0 : pedido.ItemPedidoList.Sum(s => s.VlDescItemPed);
                pedidoSinc.vl_pedido = pedido.ValorPedido;
                pedidoSinc.vl_produtos = pedido.ValorProdutos;
                pedidoSinc.vl_acompanhamentos = pedido.ValorAcompanhamentos;

                // The header is posted first because each item needs the cd_pedido the remote side
                // assigns to it.
                var listaPedidoInseridos = await InsertData<PedidoSincronizacao, PedidoRetornoSincronizacao>(
                    pedidoSinc,
                    url + "pedido");
                // An empty response means the header was not created. No local update happens, so
                // the order stays Aberto and is retried on the next synchronization.
                var pedidoInserido = listaPedidoInseridos.FirstOrDefault();
                if (pedidoInserido == null)
                {
                    if (!houveErro)
                    {
                        houveErro = true;
                        _erros += string.Format("\nHouve um erro ao sincronizar um ou mais pedidos do dia {0:d}", pedidoSinc.dt_emissao);
                    }
                    continue;
                }

                // This change is kept only in memory until the items succeed. If the item step
                // fails, the order is not saved and remains Aberto locally.
                pedido.Situacao = config.SalvarPedidoPendente ? (int)SituacaoPedidoExterno.Pendente : (int)SituacaoPedidoExterno.Faturar;

                var itemPedido = new List<ItemPedidoSincronizacao>();
                foreach (var item in listaItensPedidos)
                {
                    var it = new ItemPedidoSincronizacao()
                    {
                        cd_pedido = pedidoInserido.cd_pedido,
                        cd_produto = item.CdProduto,
                        perc_desc = item.PercDesconto,
                        vl_desconto = Math.Round(item.Quantidade * item.PrUnitario - item.ValorTotal, 2),
                        pr_unitario = item.PrUnitario,
                        cd_tabela_preco_produto = item.CdTabelaPrecoProduto,
                        quantidade = item.Quantidade,
                        vl_produto = item.ValorTotal,
                        vl_acompanhamentos = item.ValorAcompanhamentos,
                        observacao = item.Observacao,
                        modo_preparo = item.ModoPreparo,
                        cd_funcionario = item.CdFuncionario,
                        descricao_produto_alterada = item.DescricaoProdutoAlterada
                    };
                    itemPedido.Add(it);
                }

                // An order with no items is left with just its header and is then linked below.
                if (listaItensPedidos.Count > 0)
                {
                    var listaItens = await InsertData<List<ItemPedidoSincronizacao>, ItemPedidoSincronizacao>(
                        itemPedido,
                        url + "itens_pedido");
                    // Any shortfall in returned items counts as failure. The remote header is then
                    // flagged as excluded by the tablet through an update, not removed, and the
                    // local order is left open.
                    if (listaItens == null || listaItens.Count == 0
                        || listaItens.Count != listaItensPedidos.Count)
                    {
                        await UpdateData<PedidoDeleteSincronizacao, PedidoRetornoSincronizacao>(
                            new PedidoDeleteSincronizacao
                            {
                                cd_pedido = pedidoInserido.cd_pedido,
                                exclusao_tablet = true,
                                cd_funcionario_exclusao = pedidoInserido.cd_funcionario
                            },
                             url + string.Format("pedido?cd_pedido=eq.{0}", pedidoInserido.cd_pedido));
                        if (!houveErro)
                        {
                            houveErro = true;
                            _erros += string.Format("\nHouve um erro ao sincronizar um ou mais pedidos do dia {0:d}", pedidoSinc.dt_emissao);
                        }
                        continue;
                    }
                }

                // Storing the remote code and number and saving the new situation takes the order
                // out of the Aberto set, so it is not sent again.
                pedido.CdPedidoExterno = pedidoInserido.cd_pedido;
                pedido.NumeroPedido = pedidoInserido.nr_pedido;
                await dsPedido.Update(pedido);

                output = outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart)) * (pos - inputStart);
                if (pDialog != null && output != pDialog.PercentComplete)
                    pDialog.PercentComplete = (int)output;

            }

            // Pruning runs only when enabled in the configuration and the tablet keeps a positive
            // number of months.
            if (config.DeletarPedidoTablet && tabletAtual != null && tabletAtual.meses_manter_pedido != null && tabletAtual.meses_manter_pedido > 0)
            {
                // With 3 months kept, the cut-off is today's date moved back three months, and
                // only orders dated strictly before it qualify.
                DateTime dataLimite = DateTime.Today.AddMonths((int)tabletAtual.meses_manter_pedido * -1);
                // Orders still Faturado, Aberto or Pendente are never pruned, nor are exchanges or
                // purchase orders.
                var listaPedidoApagar = await dsPedido.Get<Pedido>(p => p.Situacao != (int)SituacaoPedido.Faturado &&
                                        p.Situacao != (int)SituacaoPedido.Aberto &&
                                        p.Situacao != (int)SituacaoPedido.Pendente &&
                                        p.Troca == false &&
                                        p.OrdemCompra == false &&
                                        p.DtPedido < dataLimite);
                if (listaPedidoApagar != null && listaPedidoApagar.Count > 0)
                {
                    foreach (var item in listaPedidoApagar)
                    {
                        // Each order's items are deleted before the order itself.
                        foreach (var itemPedido in await dsitensPedido.Get<ItemPedido>(i => i.CdPedido == item.CdPedidoInterno))
                            await dsitensPedido.Delete(itemPedido);
                        // Orders whose internal code is not positive have their items removed but
                        // the order row itself is kept.
                        if (item.CdPedidoInterno > 0)
                            await dsPedido.Delete(item);
                    }
                }
            }

            //Valida se possui pedidos com situação alterada
            await BuscarPedidosSituacaoAlterada(url, dhUltimaSincronizacao, dsPedido, config);

            return true;
        }

        /// <summary>
        /// Asks the remote side for this company's and vendor's orders whose situation changed
        /// after the last synchronization. It then copies each changed situation onto the local
        /// order holding the same external code.
        /// </summary>
        private async Task BuscarPedidosSituacaoAlterada(string url,
            DateTime dhUltimaSincronizacao,
            IDataService<Pedido> dsPedido,
            Models.Configuracao config)
        {
            try
            {
                // With no current vendor there is no filter to query by, so nothing is refreshed.
                if (Helpers.Global.CdVendedor == 0)
                    return;
                var dataSincAux = dhUltimaSincronizacao.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                // On a first synchronization (MinValue), changes from the last year are requested
                // instead.
                if (dhUltimaSincronizacao == DateTime.MinValue)
                    dataSincAux = DateTime.Now.AddYears(-1).ToString("yyyy-MM-ddTHH:mm:ss.fff");

                // Only the external codes are read here. They serve solely to filter the remote
                // result.
                var listaPedidos = await dsPedido.Query<Pedido>("SELECT CdPedidoExterno FROM Pedido");
                var options = "?cd_empresa=eq." + config.CdEmpresa +
                            "&cd_funcionario=eq." + Helpers.Global.CdVendedor +
                            "&dt_alteracao_situacao=gt." + dataSincAux +
                            "&select=*,itens_pedido(*)";

                var pedidosPortalExterno = await FetchData<PedidoRetornoSincronizacao>(url + "pedido" + options);
                // Remote orders are kept only when their code matches a local order already
                // linked, and unlinked local codes of 0 are ignored.
                pedidosPortalExterno = pedidosPortalExterno.Where(w => listaPedidos.Where(w2 => w2.CdPedidoExterno > 0).Select(s => s.CdPedidoExterno).Contains(w.cd_pedido)).ToList();
                foreach (var pedidoServidor in pedidosPortalExterno)
                {
                    // The full local row is read again because the earlier query loaded only the
                    // external code column.
                    var lpedido = await dsPedido.Get<Pedido>(p => p.CdPedidoExterno == pedidoServidor.cd_pedido);
                    if (lpedido == null || lpedido.Count == 0)
                        continue;
                    var pedidoPortalInterno = lpedido.FirstOrDefault();
                    if (pedidoPortalInterno == null)
                        continue;
                    // A write happens only when the remote situation differs, so unchanged orders
                    // are not rewritten.
                    if (pedidoPortalInterno.Situacao != pedidoServidor.situacao)
                    {
                        pedidoPortalInterno.Situacao = pedidoServidor.situacao;
                        await dsPedido.Update(pedidoPortalInterno);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
