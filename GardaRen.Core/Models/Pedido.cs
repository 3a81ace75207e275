/*
 * Order record stored in the Pedido table and bound to the order screens. Its columns hold the
 * order's codes, dates, fiscal and payment data and saved totals. ValorAcompanhamentos,
 * ValorProdutos and ValorPedido are recomputed from ItemPedidoList whenever that list is not null,
 * and fall back to the saved values otherwise. The setters of Situacao and of the discount,
 * surcharge, freight and accompaniment fields raise notices for the texts and totals that depend
 * on them. Properties marked Ignore are not columns; those also marked JsonIgnore stay out of
 * JSON, while related records and lists marked only Ignore are still serialized. AdicionarItem and
 * ExcluirItem change only the in-memory item list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using GardaRen.Core.Helpers;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("Pedido")]
    public class Pedido : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// New orders start as Aberto (5); the setter's notices fire only on later changes.
        /// </summary>
        private int _situacao = (int)EnumPedidoSituacao.Aberto;
        private decimal _valorDesconto;
        private decimal _valorAcrescimo;
        private decimal _valorFrete;
        private decimal _percentualDesconto;
        private decimal _percentualAcrescimo;
        private decimal _valorAcompanhamentos;
        private decimal _valorProdutos;
        private decimal _valorPedido;

        /// <summary>
        /// Assigned by SQLite on insert; until then it is 0, and AdicionarItem copies that value
        /// into each item's CdPedido.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int CdPedidoInterno { get; set; }
        public int CdPedidoExterno { get; set; }
        public string IdPedidoExterno { get; set; }
        public int NumeroPedido { get; set; }
        /// <summary>
        /// Also shapes SituacaoExtenso: above 0 it turns code 6 into "Aberto".
        /// </summary>
        public int NumeroComanda { get; set; }
        public int Mesa { get; set; }
        public int QuantidadePratos { get; set; }
        public int QuantidadeCopos { get; set; }
        public string DescricaoCopos { get; set; }
        public string NomeCliente { get; set; }
        public DateTime DtPedido { get; set; }
        public DateTime? DHUltAlteracao { get; set; }
        public DateTime DtEntrega { get; set; }
        public DateTime? DtHrEntregaPed { get; set; }
        public DateTime DataHoraSaida { get; set; }
        public string Observacao { get; set; }
        public int CdEmpresa { get; set; }
        public int CdVendedor { get; set; }
        public int CdPessoa { get; set; }
        public int CdPessoaExterno { get; set; }
        public int CdTabelaPreco { get; set; }
        public int CdCondicaoPagamento { get; set; }
        public int CdFormaPagamento { get; set; }
        public int CdAmbiente { get; set; }
        public int CdTipoMovimento { get; set; }
        public int CdTransportadora { get; set; }
        public int CdTransportadoraExterno { get; set; }
        public int ModalidadeFrete { get; set; }
        public string InscricaoEstadualPedido { get; set; }
        public bool Troca { get; set; }
        public bool OrdemCompra { get; set; }
        public bool Nfe { get; set; }
        public bool PedidoAndroid { get; set; }
        public bool DadosAlterados { get; set; }
        public bool Excluir { get; set; }
        public int? CdFuncionarioExclusao { get; set; }
        public bool DeletarWeb { get; set; }
        public string GuidMovel { get; set; }
        public string DocumentoEmissao { get; set; }
        public string DescricaoEvento { get; set; }
        public byte[] Arquivo { get; set; }
        public string XmlEmissao { get; set; }
        public bool EmitidaPeloPos { get; set; }
        public string NumeroAutorizacao { get; set; }
        public string IdPagtoPosControle { get; set; }
        public string IdVendaPosControle { get; set; }
        public string EndToEndId { get; set; }
        public string IdPedidoPos { get; set; }
        public decimal ValorAtendido { get; set; }

        public int Situacao
        {
            get => _situacao;
            set
            {
                // SetProperty returns false for an unchanged value, so dependents are re-announced
                // only on a real change.
                if (!SetProperty(ref _situacao, value))
                    return;
                // Both texts are computed from Situacao, and SituacaoPedidoExtenso embeds
                // SituacaoExtenso, so both are raised.
                RaisePropertyChanged(() => SituacaoExtenso);
                RaisePropertyChanged(() => SituacaoPedidoExtenso);
            }
        }

        public decimal ValorDesconto
        {
            get => _valorDesconto;
            set
            {
                if (!SetProperty(ref _valorDesconto, value))
                    return;
                RaisePropertyChanged(() => ValorPedido);
            }
        }

        public decimal ValorAcrescimo
        {
            get => _valorAcrescimo;
            set
            {
                if (!SetProperty(ref _valorAcrescimo, value))
                    return;
                RaisePropertyChanged(() => ValorPedido);
            }
        }

        public decimal ValorFrete
        {
            get => _valorFrete;
            set
            {
                if (!SetProperty(ref _valorFrete, value))
                    return;
                RaisePropertyChanged(() => ValorPedido);
            }
        }

        public decimal PercentualDesconto
        {
            get => _percentualDesconto;
            set
            {
                if (!SetProperty(ref _percentualDesconto, value))
                    return;
                // Both percentages feed the single index used in ValorPedido, so changing either
                // one re-announces it.
                RaisePropertyChanged(() => ValorPedido);
            }
        }

        public decimal PercentualAcrescimo
        {
            get => _percentualAcrescimo;
            set
            {
                if (!SetProperty(ref _percentualAcrescimo, value))
                    return;
                RaisePropertyChanged(() => ValorPedido);
            }
        }

        // Com os itens carregados os valores vêm deles; senão, do que foi gravado
        public decimal ValorAcompanhamentos
        {
            // With items loaded, the getter sums each item's ValorAcompanhamentos and ignores the
            // stored value, although the setter still stores it and notifies.
            get => ItemPedidoList == null ? _valorAcompanhamentos : ItemPedidoList.Sum(s => s.ValorAcompanhamentos);
            set
            {
                if (!SetProperty(ref _valorAcompanhamentos, value))
                    return;
                // This setter announces ValorComanda, which equals ValorPedido; no separate
                // ValorPedido notice is raised here.
                RaisePropertyChanged(() => ValorComanda);
            }
        }

        public decimal ValorProdutos
        {
            // Quantity times unit price is summed over the items and rounded once to cents with
            // banker's rounding, so a sum of 10.125 gives 10.12 and 10.135 gives 10.14.
            get => ItemPedidoList == null ? _valorProdutos : Math.Round(ItemPedidoList.Sum(s => s.Quantidade * s.PrUnitario), 2);
            // Only stores; it raises no change, and the value is read back only while
            // ItemPedidoList is null.
            set => _valorProdutos = value;
        }

        public decimal ValorPedido
        {
            get
            {
                if (ItemPedidoList == null)
                {
                    return _valorPedido;
                }

                // Sums each item's ValorTotal, so this total follows ItemPedido.ValorTotal rather
                // than Quantidade × PrUnitario.
                decimal valorItens = ItemPedidoList.Sum(s => s.ValorTotal);
                // The percent surcharge and discount combine into one index: a 5% surcharge with a
                // 10% discount gives 1 + (5 − 10) / 100 = 0.95.
                decimal indice = 1 + (PercentualAcrescimo - PercentualDesconto) / 100;
                // Rounding comes before the fixed amounts: items 200.00 × 0.95 = 190.00, minus
                // ValorDesconto 3.00, plus ValorAcrescimo 1.00 and ValorFrete 12.00, gives 200.00.
                return Math.Round(valorItens * indice, 2) - ValorDesconto + ValorAcrescimo + ValorFrete;
            }
            // Stored value, returned only while ItemPedidoList is null.
            set => _valorPedido = value;
        }

        [Ignore, JsonIgnore]
        public decimal ValorComanda => ValorPedido;

        [Ignore, JsonIgnore]
        public string SituacaoExtenso
        {
            get
            {
                // One text per code whatever the order's origin, even though the Externo and Web
                // flows give some codes different meanings; any code outside 0 to 14 reads
                // "Indefinido".
                switch (Situacao)
                {
                    case 0:
                        return "Pendente";
                    case 1:
                        return "Finalizado";
                    case 2:
                        return "Enviado";
                    case 3:
                        return "Faturar";
                    case 4:
                        return "Cancelado";
                    case 5:
                        return "Aberto";
                    case 6:
                        // An order tied to a comanda (NumeroComanda above 0) shows "Aberto",
                        // otherwise "A Enviar"; changing NumeroComanda alone raises no notice for
                        // this text.
                        return NumeroComanda > 0 ? "Aberto" : "A Enviar";
                    case 7:
                        return "A Emitir";
                    case 8:
                        return "Emitido";
                    case 9:
                        return "Rejeitado";
                    case 10:
                        return "Cancelamento Fiscal";
                    case 11:
                        return "Faturado";
                    case 12:
                        return "Finalizado";
                    case 13:
                        return "Aberto";
                    case 14:
                        return "Imprimindo";
                    default:
                        return "Indefinido";
                }
            }
        }

        [Ignore, JsonIgnore]
        public string SituacaoPedidoExtenso
        {
            get
            {
                // OrdemCompra takes precedence over Troca, and Troca reads "Orçamento" while
                // Global.ExibeOrcamento is on; e.g. Troca true, Situacao 5 and ExibeOrcamento on
                // give "Orçamento Aberto", while both flags false with Situacao 6 and
                // NumeroComanda 0 give "Pedido A Enviar".
                string tipo = OrdemCompra ? "Ordem de Compra" : Troca ? (Global.ExibeOrcamento ? "Orçamento" : "Troca") : "Pedido";
                return $"{tipo} {SituacaoExtenso}";
            }
        }

        /// <summary>
        /// Marked Ignore only, so it is not a table column but is still written and read by
        /// Json.NET, as are the related records and lists down to DocumentoReferenciadoList.
        /// </summary>
        [Ignore]
        public Pessoa Pessoa { get; set; }
        [Ignore]
        public Pessoa Transportadora { get; set; }
        [Ignore]
        public TabelaPreco TabelaPreco { get; set; }
        [Ignore]
        public CondicaoPagamento CondicaoPagamento { get; set; }
        /// <summary>
        /// Null means the items were not loaded and the totals use the stored values; any non-null
        /// collection, even an empty one, makes them item-based, so an empty list gives a
        /// ValorPedido of just the fixed amounts.
        /// </summary>
        [Ignore]
        public MvxObservableCollection<ItemPedido> ItemPedidoList { get; set; }
        [Ignore]
        public MvxObservableCollection<Volume> VolumeList { get; set; }
        [Ignore]
        public MvxObservableCollection<DocumentoReferenciado> DocumentoReferenciadoList { get; set; }

        [Ignore, JsonIgnore]
        public List<ItemPedido> Itens => ItemPedidoList?.ToList() ?? new List<ItemPedido>();
        [Ignore, JsonIgnore]
        public FormaPagamento FormaPagamento { get; set; }
        [Ignore, JsonIgnore]
        public Ambiente Ambiente { get; set; }
        [Ignore, JsonIgnore]
        public TipoMovimento TipoMovimento { get; set; }
        [Ignore, JsonIgnore]
        public Funcionario Vendedor { get; set; }
        [Ignore, JsonIgnore]
        public OrdemServico OrdemServico { get; set; }
        [Ignore, JsonIgnore]
        public Veiculo Veiculo { get; set; }
        [Ignore, JsonIgnore]
        public Visita Visita { get; set; }
        [Ignore, JsonIgnore]
        public Produto ProdutoSelecionado { get; set; }
        [Ignore, JsonIgnore]
        public MvxObservableCollection<ItemPedido> ItemUltimoPedidoList { get; set; }
        [Ignore, JsonIgnore]
        public MvxObservableCollection<ItemProdutoSugeridoWrapper> ItemProdutoSugeridoList { get; set; }

        /// <summary>
        /// From here on the properties hold screen and search state only; they are neither columns
        /// nor serialized.
        /// </summary>
        [Ignore, JsonIgnore]
        public bool TrocaAtiva { get; set; }
        [Ignore, JsonIgnore]
        public bool OrdemCompraAtiva { get; set; }
        [Ignore, JsonIgnore]
        public bool AguardandoSairTela { get; set; }
        [Ignore, JsonIgnore]
        public bool ObsClienteJaInformada { get; set; }
        [Ignore, JsonIgnore]
        public bool ModuloRelPedidoTablet { get; set; }
        [Ignore, JsonIgnore]
        public string DataInicioString { get; set; }
        [Ignore, JsonIgnore]
        public string DataFimString { get; set; }
        [Ignore, JsonIgnore]
        public string DescricaoPesquisaPessoa { get; set; }
        [Ignore, JsonIgnore]
        public string ValorDescontoString { get; set; }
        [Ignore, JsonIgnore]
        public string CodigoProduto { get; set; }
        [Ignore, JsonIgnore]
        public decimal QuantidadeProduto { get; set; }
        [Ignore, JsonIgnore]
        public string TipoBusca { get; set; }
        [Ignore, JsonIgnore]
        public int TipoAgrupamentoFiltro { get; set; }
        [Ignore, JsonIgnore]
        public string SerializedProdutoList { get; set; }
        [Ignore, JsonIgnore]
        public string SerializedProdutoPedidoList { get; set; }
        [Ignore, JsonIgnore]
        public int CdCidadePesquisaPessoa { get; set; }
        [Ignore, JsonIgnore]
        public int CdFornecedorFiltro { get; set; }
        [Ignore, JsonIgnore]
        public int CdFuncionarioFiltro { get; set; }
        [Ignore, JsonIgnore]
        public int CdGrupoProdutoFiltro { get; set; }
        [Ignore, JsonIgnore]
        public int CdSubgrupoProdutoFiltro { get; set; }
        [Ignore, JsonIgnore]
        public int CdPessoaFiltro { get; set; }
        [Ignore, JsonIgnore]
        public int CdProdutoFiltro { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisa { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisaNfe { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisaComissao { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisaContas { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisaFornecedorOC { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisaOCAux { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisaOrdemServico { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisaRelProdutosPedido { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisaVeiculo { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisaVisita { get; set; }
        [Ignore, JsonIgnore]
        public bool ModoPesquisaVisitaLista { get; set; }

        /// <summary>
        /// Builds the item from the product alone: CdProduto takes produto.CdProdutoExterno and
        /// PrUnitario takes produto.PrVenda, together with the given quantity, observation and
        /// external item code, so produto must not be null. The item points back to this order and
        /// copies both order codes as they stand at the time of the call.
        /// </summary>
        public Task AdicionarItem(string motivoCancelamento, Produto produto, bool especial, decimal quantidade, string observacao, bool enviarProducao, ItemPedido itemPai, int cdItemPedidoExterno)
        {
            // Creating the list on the first add switches the totals from stored to item-based: an
            // order read without items and saved with ValorPedido 50.00 shows 10.00 after one
            // 10.00 item is added, when there are no percentages or fixed amounts.
            ItemPedidoList = ItemPedidoList ?? new MvxObservableCollection<ItemPedido>();
            // Adding raises the collection's own change event; no property notice for ValorPedido
            // or ValorProdutos is raised here.
            ItemPedidoList.Add(new ItemPedido
            {
                CdPedido = CdPedidoInterno,
                CdPedidoExterno = CdPedidoExterno,
                CdItemPedidoExterno = cdItemPedidoExterno,
                CdProduto = produto.CdProdutoExterno,
                Produto = produto,
                Quantidade = quantidade,
                PrUnitario = produto.PrVenda,
                Observacao = observacao,
                Pedido = this
            });
            // All the work is synchronous; the completed task only lets callers await it.
            return Task.CompletedTask;
        }

        public Task ExcluirItem(ItemPedido item)
        {
            // Does nothing when no list exists; otherwise it removes the first item equal to the
            // argument and ignores an item that is not in the list.
            ItemPedidoList?.Remove(item);
            return Task.CompletedTask;
        }
    }
}
