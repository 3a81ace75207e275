/*
 * Uploads two kinds of locally recorded orders that share situation 6: exchanges, sent to the
 * server as budgets, and purchase orders, sent as ordem_de_compra. Both methods insert a header,
 * then insert all items in one batch keyed by the header's returned code. When the item batch
 * returns no rows, the header is deleted from the server again. A local order changes to situation
 * 2 only after both steps succeed, so a failure keeps situation 6 and is selected again on a later
 * run. Errors are appended to _erros at most once per call, and the progress dialog is moved by
 * mapping the loop position onto an output range.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GardaRen.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using MvvmCross;
using System.Linq.Expressions;
using Acr.UserDialogs;
using MvvmCross.Logging;
using GardaRen.Core;

namespace GardaRen.Core.Services
{
    public partial class FetchDataServiceExterno: IFetchDataService
    {

        /// <summary>
        /// Selects orders in situation 6 with Troca set and OrdemCompra clear. The header carries
        /// no price table and no item-discount total, and items carry no vl_desconto.
        /// </summary>
        private async Task<Boolean> SincronizarTroca(string url, DateTime dhSincronizacaoAtual, Configuracao config, IDataService<Pedido> dsPedido, IDataService<ItemPedido> dsitensPedido, IDataService<Pessoa> dsPessoa, float output, float inputStart, float inputEnd, float outputStart, float outputEnd, IProgressDialog pDialog)
        {
            List<Pedido> listaPedidos = await dsPedido.Get<Pedido>(p => p.Situacao == 6 && p.Troca == true && p.OrdemCompra == false);

            Boolean houveErro = false;

            for (int pos = 0; pos < listaPedidos.Count; pos++)
            {
                Pedido pedido = listaPedidos[pos];
                // The customer record is loaded only when CdPessoa is above 0; otherwise cd_pessoa
                // is sent as 0.
                if (pedido.CdPessoa > 0) pedido.Pessoa = await dsPessoa.Get(pedido.CdPessoa);

                OrcamentoSincronizacao orcamentoSinc = new OrcamentoSincronizacao
                {
                    cd_condicao = pedido.CdCondicaoPagamento,
                    cd_empresa = config.CdEmpresa,
                    cd_funcionario = pedido.CdVendedor,
                    cd_pessoa = pedido.Pessoa?.CdPessoaExterno ?? 0,
                    data = pedido.DtPedido == DateTime.MinValue ? dhSincronizacaoAtual : pedido.DtPedido,
                    vl_desconto_geral = pedido.ValorDesconto,
                    vl_acrescimo = pedido.ValorAcrescimo,
                    observacao = pedido.Observacao
                };

                var listaItensPedidos = await dsitensPedido.Get<ItemPedido>(p => p.CdPedido == pedido.CdPedidoInterno);

                pedido.ItemPedidoList = new MvxObservableCollection<ItemPedido>(listaItensPedidos);

                orcamentoSinc.vl_orc = pedido.ValorPedido;
                orcamentoSinc.vl_produtos = pedido.ValorProdutos;

                // InsertData returns a list whose first entry is the created budget. An empty list
                // yields null below.
                var listaOrcamentoRetorno = await InsertData<OrcamentoSincronizacao, OrcamentoRetornoSincronizacao>(orcamentoSinc, url + "orcamento");
                OrcamentoRetornoSincronizacao orcamentoInserido = listaOrcamentoRetorno.FirstOrDefault();

                if (orcamentoInserido == null)
                {
                    if(!houveErro)
                    {
                        houveErro = true;
                        _erros += String.Format("\nHouve um erro ao sincronizar uma ou mais trocas do dia {0:d}", orcamentoSinc.data);
                    }
                    // continue still increments pos, so the loop moves on, but the progress dialog
                    // is not advanced for a failed order.
                    continue;
                }


                List<ItemOrcamentoSincronizacao> listaItemOrcamentoSincronizacao = new List<ItemOrcamentoSincronizacao>();
                foreach (ItemPedido itemPedido in listaItensPedidos)
                {
                    ItemOrcamentoSincronizacao item = new ItemOrcamentoSincronizacao()
                    {
                        cd_orcamento = orcamentoInserido.cd_orcamento,
                        cd_produto = itemPedido.CdProduto,
                        perc_desc = itemPedido.PercDesconto,
                        cd_tabela_preco_produto = itemPedido.CdTabelaPrecoProduto,
                        pr_unitario = itemPedido.PrUnitario,
                        quantidade = itemPedido.Quantidade,
                        vl_produto = itemPedido.ValorTotal,
                        observacao = itemPedido.Observacao,
                        descricao_produto = itemPedido.DescricaoProdutoAlterada
                    };
                    
                    listaItemOrcamentoSincronizacao.Add(item);
                }

                // The && short-circuits. With no items, the batch insert is skipped and the header
                // alone counts as success. With items, a batch that returns zero rows rolls back
                // the header.
                if (listaItensPedidos.Count > 0 && (await InsertData<List<ItemOrcamentoSincronizacao>, ItemOrcamentoSincronizacao>(listaItemOrcamentoSincronizacao, url + "itens_orc")).Count == 0)
                {
                    await DeleteData<OrcamentoRetornoSincronizacao>(orcamentoInserido, url + "orcamento?cd_orcamento=eq." + orcamentoInserido.cd_orcamento);
                    if (!houveErro)
                    {
                        houveErro = true;
                        _erros += String.Format("\nHouve um erro ao sincronizar uma ou mais trocas do dia {0:d}", orcamentoSinc.data);
                    }
                    continue;
                }

                // The local order takes the budget number nr_orcamento as its NumeroPedido only
                // when config.OrcamentoTablet is set.
                if (config.OrcamentoTablet)
                {
                    pedido.NumeroPedido = orcamentoInserido.nr_orcamento;
                }

                // Moving from 6 to 2 takes the order out of this method's selection, so it is not
                // sent again.
                pedido.Situacao = 2;

                await dsPedido.Update(pedido);

                // Example: inputStart 0, inputEnd 4, outputStart 50, outputEnd 70 and pos 2 give
                // 50 + 5 × 2 = 60. The cast to int drops any fractional percentage.
                output = outputStart + (((outputEnd - outputStart) / (inputEnd - inputStart)) * (pos - inputStart));
                if (pDialog != null && output != pDialog.PercentComplete) pDialog.PercentComplete = (int)output;
            }
            return true;
        }

        /// <summary>
        /// Selects orders in situation 6 with OrdemCompra set and Troca clear. The order's person
        /// is sent as cd_fornecedor and its seller as cd_comprador.
        /// </summary>
        private async Task<Boolean> SincronizarOrdemCompra(string url, DateTime dhSincronizacaoAtual, Configuracao config, IDataService<Pedido> dsPedido, IDataService<ItemPedido> dsitensPedido, IDataService<Pessoa> dsPessoa, float output, float inputStart, float inputEnd, float outputStart, float outputEnd, IProgressDialog pDialog)
        {
            List<Pedido> listaPedidos = await dsPedido.Get<Pedido>(p => p.Situacao == 6 && p.Troca == false && p.OrdemCompra == true);

            Boolean houveErro = false;

            for (int pos = 0; pos < listaPedidos.Count; pos++)
            {
                Pedido pedido = listaPedidos[pos];
                if (pedido.CdPessoa > 0) pedido.Pessoa = await dsPessoa.Get(pedido.CdPessoa);

                // Emission and delivery dates equal to DateTime.MinValue are replaced by
                // dhSincronizacaoAtual.
                OrdemCompraSincronizacao ordemCompraSinc = new OrdemCompraSincronizacao
                {
                    cd_condicao = pedido.CdCondicaoPagamento,
                    cd_empresa = config.CdEmpresa,
                    cd_comprador = pedido.CdVendedor,
                    cd_fornecedor = pedido.Pessoa?.CdPessoaExterno ?? 0,
                    dt_emissao = pedido.DtPedido == DateTime.MinValue ? dhSincronizacaoAtual : pedido.DtPedido,
                    dt_entrega = pedido.DtEntrega == DateTime.MinValue ? dhSincronizacaoAtual : pedido.DtEntrega,
                    vl_desconto = pedido.ValorDesconto,
                    observacao = pedido.Observacao
                };

                var listaItensPedidos = await dsitensPedido.Get<ItemPedido>(p => p.CdPedido == pedido.CdPedidoInterno);

                pedido.ItemPedidoList = new MvxObservableCollection<ItemPedido>(listaItensPedidos);

                ordemCompraSinc.vl_ordem = pedido.ValorPedido;
                // vl_ordem_ipi gets the same ValorPedido as vl_ordem, and situacao and frete are
                // sent as 0.
                ordemCompraSinc.vl_ordem_ipi = pedido.ValorPedido;
                ordemCompraSinc.vl_produtos = pedido.ValorProdutos;
                ordemCompraSinc.situacao = 0;
                ordemCompraSinc.frete = 0;

                var listaOrdemCompraRetorno = await InsertData<OrdemCompraSincronizacao, OrdemCompraRetornoSincronizacao>(ordemCompraSinc, url + "ordem_de_compra");
                OrdemCompraRetornoSincronizacao ordemCompraInserido = listaOrdemCompraRetorno.FirstOrDefault();

                if (ordemCompraInserido == null)
                {
                    if (!houveErro)
                    {
                        houveErro = true;
                        _erros += String.Format("\nHouve um erro ao sincronizar uma ou mais ordens de compra do dia {0:d}", ordemCompraSinc.dt_emissao);
                    }
                    continue;
                }

                // The external code and number are set on the in-memory order before the items are
                // sent. They reach storage only through the Update at the end, which is skipped
                // when the item batch fails.
                pedido.CdPedidoExterno = ordemCompraInserido.cd_ordem_de_compra;
                pedido.NumeroPedido = ordemCompraInserido.nr_ordem_de_compra;

                List<ItemOrdemCompraSincronizacao> listaItemOrdemCompraSincronizacao = new List<ItemOrdemCompraSincronizacao>();
                foreach (ItemPedido itemPedido in listaItensPedidos)
                {
                    // Items carry saldo and origem_tablet set to true. The per-item discount value
                    // comes from ValorDesconto rather than VlDescItemPed.
                    ItemOrdemCompraSincronizacao item = new ItemOrdemCompraSincronizacao()
                    {
                        cd_ordem_de_compra = ordemCompraInserido.cd_ordem_de_compra,
                        cd_produto = itemPedido.CdProduto,
                        perc_desc = itemPedido.PercDesconto,
                        vl_desc = itemPedido.ValorDesconto,
                        pr_unitario = itemPedido.PrUnitario,
                        quantidade = itemPedido.Quantidade,
                        saldo = itemPedido.Saldo,
                        vl_produto = itemPedido.ValorTotal,
                        observacao = itemPedido.Observacao,
                        origem_tablet = true
                    };

                    listaItemOrdemCompraSincronizacao.Add(item);
                }

                if (listaItensPedidos.Count > 0 && (await InsertData<List<ItemOrdemCompraSincronizacao>, ItemOrdemCompraSincronizacao>(listaItemOrdemCompraSincronizacao, url + "itens_oc")).Count == 0)
                {
                    // The rollback deletes the purchase order header from the server by its
                    // cd_ordem_de_compra. The local order stays in situation 6.
                    await DeleteData<OrdemCompraRetornoSincronizacao>(ordemCompraInserido, url + "ordem_de_compra?cd_ordem_de_compra=eq." + ordemCompraInserido.cd_ordem_de_compra);
                    if (!houveErro)
                    {
                        houveErro = true;
                        _erros += String.Format("\nHouve um erro ao sincronizar uma ou mais ordens de compra do dia {0:d}", ordemCompraSinc.dt_emissao);
                    }
                    continue;
                }

                // As with exchanges, situation 2 takes the order out of this selection on later
                // runs.
                pedido.Situacao = 2;

                await dsPedido.Update(pedido);

                output = outputStart + (((outputEnd - outputStart) / (inputEnd - inputStart)) * (pos - inputStart));
                if (pDialog != null && output != pDialog.PercentComplete) pDialog.PercentComplete = (int)output;

            }
            return true;
        }
    }
}
