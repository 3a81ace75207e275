/*
 * Drives a product-picking screen that adds products to an order (Pedido) received through
 * Prepare. Prepare loads display settings, restores the active filters and the lists of products
 * already chosen, then loads the first page through BuscarDados. Typing in DescricaoProdutoFiltro
 * goes through the PropertyChanged handler into FiltraProdutos, which waits 600 ms and cancels
 * older searches before querying. Picker commands store state on the shared Pedido before
 * navigating away, and Prepare reads that state back on return. DoAdicionaItens checks prices,
 * turns ProdutoAdicionadoLista into ItemPedido rows in one of two modes chosen by
 * Global.AdicaoSeparadaTablet, and navigates back to the order pager.
 */
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GardaRen.Core.ViewModels
{
    public class ProdutoListaAdicaoViewModel : BaseViewModel<Pedido>, IBuscaLista
    {
        #region Atributos

        /// <summary>
        /// Data services are created once in the constructor; _dataService runs the raw SQL queries
        /// against Produto and the derived group, subgroup, supplier and price-table rows.
        /// </summary>
        private readonly IDataService<Produto> _dataService;
        private readonly IDataService<Pessoa> _dataServicePessoa;
        private readonly IDataService<ItemPedido> _dataServiceItemPedido;
        private readonly IDataService<Configuracao> _dataServiceConfiguracao;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// The order being edited, set by Prepare. Most members dereference it, so Prepare must run
        /// before any command or search.
        /// </summary>
        private Pedido _pedido;

        /// <summary>
        /// Token source of the latest search started by FiltraProdutos; a newer search cancels it
        /// while that search is still running.
        /// </summary>
        private CancellationTokenSource _taskCancellationToken;
        private IUserDialogs _userDialogs;
        /// <summary>
        /// Latest debounced search task, checked by FiltraProdutos to decide whether a cancel is
        /// needed.
        /// </summary>
        private Task _taskPesquisa;

        #endregion

        #region Propriedades

        private MvxObservableCollection<ProdutoWrapper> _produtoList;
        /// <summary>
        /// Search text actually used by BuscarDados. Only the debounced task in FiltraProdutos sets
        /// it, so it lags DescricaoProdutoFiltro by at least 600 ms.
        /// </summary>
        private string _textoPesquisa;
        private GrupoProduto _grupoProduto;
        private SubgrupoProduto _subgrupoProduto;
        private Pessoa _fornecedor;
        private string _descricaoProduto;

        /// <summary>
        /// Value of the products being added now: quantity times price (PrVendaPedido, or
        /// PrPraticado when that is null) times (1 minus discount percent / 100), rounded to 2
        /// places. Example: quantity 3, price 10, discount 10 gives 3 * 10 * 0.9 = 27.00.
        /// </summary>
        public decimal TotalAtual => Math.Round(ProdutoAdicionadoLista.Sum(s => s.QuantidadePedido * (s.PrVendaPedido ?? s.PrPraticado) * (1 - s.PercDescPedido / 100)), 2);

        /// <summary>
        /// Same sum over the items already on the order (filled only in separate-addition mode),
        /// minus the order-level discount. Example: items worth 100.00 and ValorDesconto 5 give
        /// 95.00.
        /// </summary>
        public decimal TotalSemAtual => Math.Round(ProdutoAdicionadoListaPedido.Sum(s => s.QuantidadePedido * (s.PrVendaPedido ?? s.PrPraticado) * (1 - s.PercDescPedido / 100)) - (_pedido?.ValorDesconto ?? 0), 2);

        /// <summary>
        /// Footer text for the running total, raised again at the end of each BuscarDados.
        /// </summary>
        public string TotalPedido
        {
            get
            {
                string total = String.Empty;
                // In separate-addition mode the footer shows both the current batch and the grand
                // total (batch plus existing items). Otherwise it shows only the batch, labelled
                // "Orçamento" or "Pedido".
                if (_pedido is object && Global.AdicaoSeparadaTablet)
                {
                    total = ProdutoAdicionadoLista != null ? "Atual: R$ " + TotalAtual + " - Total: R$ " + (TotalSemAtual + TotalAtual) : "Atual: R$ 0 - Total: R$ " + TotalSemAtual;

                    if (ProdutoAdicionadoLista != null && _pedido is object && _pedido.ValorDesconto > 0)
                    {
                        total += "(Desc: R$ " + _pedido.ValorDesconto + ")";
                    }
                }
                else
                {
                    string txtPedido = _pedido.TrocaAtiva && Global.ExibeOrcamento ? "Orçamento" : "Pedido";

                    total = ProdutoAdicionadoLista != null ? $"Total {txtPedido}: R$ {TotalAtual:N2}" : "Total " + txtPedido + ": R$ 0,00";

                    if (ProdutoAdicionadoLista != null && _pedido is object && _pedido.ValorDesconto > 0)
                    {
                        total += "(Desc: R$ " + _pedido.ValorDesconto + ")";
                    }
                }

                return total;
            }
        }

        public GrupoProduto GrupoProdutoFiltro
        {
            get => _grupoProduto;
            set => this.RaiseAndSetIfChanged(ref _grupoProduto, value);
        }

        public SubgrupoProduto SubgrupoProdutoFiltro
        {
            get => _subgrupoProduto;
            set => this.RaiseAndSetIfChanged(ref _subgrupoProduto, value);
        }

        public Pessoa FornecedorFiltro
        {
            get => _fornecedor;
            set => this.RaiseAndSetIfChanged(ref _fornecedor, value);
        }

        public string DescricaoProdutoFiltro
        {
            get { return _descricaoProduto; }
            set { this.RaiseAndSetIfChanged(ref _descricaoProduto, value); }
        }

        /// <summary>
        /// These flags are set from configuration and order data in Prepare and only drive what the
        /// view shows.
        /// </summary>
        public bool _possuiSubgrupo;
        /// <summary>
        /// True when any listed product has a non-zero subgroup.
        /// </summary>
        public bool PossuiSubgrupo
        {
            get => _possuiSubgrupo;
            set => this.RaiseAndSetIfChanged(ref _possuiSubgrupo, value);
        }

        public bool _possuiGrupo;
        /// <summary>
        /// True only when there are at least two distinct listed groups, unlike PossuiSubgrupo,
        /// which needs one.
        /// </summary>
        public bool PossuiGrupo
        {
            get => _possuiGrupo;
            set => this.RaiseAndSetIfChanged(ref _possuiGrupo, value);
        }

        public bool _exibeFornecedor;
        public bool ExibeFornecedor
        {
            get => _exibeFornecedor;
            set => this.RaiseAndSetIfChanged(ref _exibeFornecedor, value);
        }

        public bool _exibeCustoProduto;
        public bool ExibeCustoProduto
        {
            get => _exibeCustoProduto;
            set => this.RaiseAndSetIfChanged(ref _exibeCustoProduto, value);
        }

        public bool _exibeEanTrib;
        public bool ExibeEantrib
        {
            get => _exibeEanTrib;
            set => this.RaiseAndSetIfChanged(ref _exibeEanTrib, value);
        }

        public bool _pesquisaAvancada;
        public bool PesquisaAvancada
        {
            get => _pesquisaAvancada;
            set => this.RaiseAndSetIfChanged(ref _pesquisaAvancada, value);
        }

        public MvxObservableCollection<ProdutoWrapper> ProdutoList
        {
            get => _produtoList;
            set => this.RaiseAndSetIfChanged(ref _produtoList, value);
        }

        /// <summary>
        /// Products chosen on this screen, with their quantities, prices and discounts. BuscarDados
        /// reuses these instances in place of freshly loaded rows, so entered values survive paging
        /// and new searches.
        /// </summary>
        public List<Produto> ProdutoAdicionadoLista { get; set; }

        /// <summary>
        /// Items already on the order in separate-addition mode. They are only counted in
        /// TotalSemAtual and are not converted again by DoAdicionaItens.
        /// </summary>
        public List<Produto> ProdutoAdicionadoListaPedido { get; set; }

        #endregion

        #region Construtores

        /// <summary>
        /// Resolves one data service per entity from the factory and subscribes to its own property
        /// changes so the description filter can start searches.
        /// </summary>
        public ProdutoListaAdicaoViewModel(IDataServiceFactory dataServiceFactory,
                                           IDialogService dialogService,
                                           IUserDialogs userDialogs, 
                                           IMvxNavigationService navigationService) : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Produto>();
            _dataServiceItemPedido = dataServiceFactory.CreateFactory<ItemPedido>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
            _dataServiceConfiguracao = dataServiceFactory.CreateFactory<Configuracao>();
            _dialogService = dialogService;
            _userDialogs = userDialogs;

            PropertyChanged += ProdutoListaAdicaoViewModel_PropertyChanged;
        }

        #endregion

        /// <summary>
        /// Only DescricaoProdutoFiltro starts a search; a null filter is searched as empty text,
        /// which lists everything.
        /// </summary>
        private void ProdutoListaAdicaoViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("DescricaoProdutoFiltro".Equals(e.PropertyName))
            {
                FiltraProdutos((DescricaoProdutoFiltro ?? string.Empty).ToCharArray());
            }
        }

        /// <summary>
        /// async void, so the navigation framework does not wait for it. The list and totals fill
        /// in once the queries and the first BuscarDados finish, and base.Prepare runs last.
        /// </summary>
        public async override void Prepare(Pedido pedido)
        {
            _pedido = pedido;

            // Settings come from the first Configuracao row only; with no rows the three display
            // flags keep their defaults.
            List<Configuracao> configList = (await _dataServiceConfiguracao.Query<Configuracao>("SELECT * FROM Configuracao")).ToList();
            if (configList != null && configList.Count > 0)
            {
                // Product cost is shown only when configuration allows it and the logged-in
                // seller's TipoAcesso is 1.
                ExibeCustoProduto = configList.First().ExibirCustoProdutoAndroid && Global.Vendedor.TipoAcesso == 1;
                ExibeEantrib = configList.First().ExibirEanTribAndroid;
                PesquisaAvancada = configList.First().PesquisaProdutoAvancada;
            }

            // Group and subgroup lists here only count distinct non-zero codes of listed products
            // to decide which filters to offer.
            List<GrupoProduto> grupoList = (await _dataService.Query<GrupoProduto>("SELECT DISTINCT CdGrupo AS CdGrupoProduto FROM Produto WHERE (NaoListado = 0 OR NaoListado IS NULL) AND CdGrupo <> 0")).ToList();
            PossuiGrupo = grupoList.Count > 1;

            List<SubgrupoProduto> subgrupoList = (await _dataService.Query<SubgrupoProduto>("SELECT DISTINCT CdSubGrupo AS CdSubgrupoProduto FROM Produto WHERE (NaoListado = 0 OR NaoListado IS NULL) AND CdSubgrupo <> 0")).ToList();
            PossuiSubgrupo = subgrupoList.Count > 0;

            ExibeFornecedor = pedido.OrdemCompra;

            // The discount arrives as text and is parsed with Convert.ToDecimal, which uses the
            // current culture and throws on text it cannot parse.
            if (!string.IsNullOrWhiteSpace(pedido.ValorDescontoString))
            {
                pedido.ValorDesconto = Convert.ToDecimal(pedido.ValorDescontoString);
            }

            // For a purchase order opened normally (not returning from the supplier picker or a
            // group/subgroup picker), the supplier filter defaults to the order's own person, if
            // it has an external code.
            if (pedido.OrdemCompra && !pedido.ModoPesquisaFornecedorOC && !pedido.ModoPesquisaOCAux && pedido.Pessoa is object && pedido.Pessoa.CdPessoaExterno > 0)
            {
                pedido.CdFornecedorFiltro = pedido.Pessoa.CdPessoaExterno;
            }

            // A stored supplier, group or subgroup code is turned back into a filter object. A
            // code with no matching row leaves the filter null.
            if (pedido.CdFornecedorFiltro != 0)
            {
                var fornecedorList = await _dataService.Query<Pessoa>("SELECT * FROM Pessoa WHERE CdPessoaExterno = ?", pedido.CdFornecedorFiltro);

                FornecedorFiltro = fornecedorList.FirstOrDefault();
            }

            if (pedido.CdGrupoProdutoFiltro != 0)
            {
                var grupoFiltroList = await _dataService.Query<GrupoProduto>("SELECT DISTINCT CdGrupo AS CdGrupoProduto, DescricaoGrupo AS Descricao FROM Produto WHERE CdGrupo = ? AND (NaoListado = 0 OR NaoListado IS NULL)",
                    pedido.CdGrupoProdutoFiltro);

                GrupoProdutoFiltro = grupoFiltroList.FirstOrDefault();
            }

            if (pedido.CdSubgrupoProdutoFiltro != 0)
            {
                var subgrupoFiltroList = await _dataService.Query<SubgrupoProduto>("SELECT DISTINCT CdSubGrupo AS CdSubgrupoProduto, DescricaoSubGrupo AS Descricao FROM Produto WHERE CdSubGrupo = ? AND (NaoListado = 0 OR NaoListado IS NULL)",
                    pedido.CdSubgrupoProdutoFiltro);

                SubgrupoProdutoFiltro = subgrupoFiltroList.FirstOrDefault();
            }

            // A serialized list is present only when returning from the group or subgroup picker.
            // The lists are restored from it and then cleared so a later entry to this screen does
            // not restore stale data.
            if (!string.IsNullOrWhiteSpace(_pedido.SerializedProdutoList))
            {
                ProdutoAdicionadoLista = Mvx.Resolve<IMvxJsonConverter>().DeserializeObject<List<Produto>>(_pedido.SerializedProdutoList);
                // Both lists are serialized together by the picker commands, so the second one is
                // deserialized without its own check.
                ProdutoAdicionadoListaPedido = Mvx.Resolve<IMvxJsonConverter>().DeserializeObject<List<Produto>>(_pedido.SerializedProdutoPedidoList);

                _pedido.SerializedProdutoList = null;
                _pedido.SerializedProdutoPedidoList = null;
            }
            else
            {
                ProdutoAdicionadoLista = new List<Produto>();
                ProdutoAdicionadoListaPedido = new List<Produto>();

                // Without serialized state, the lists are rebuilt from the order items kept in
                // Global.ItensPedido. The Produto objects of those items are modified in place
                // with the item's quantity, price and discount.
                if (Global.ItensPedido != null)
                {
                    // Separate mode keeps existing items apart (only counted in totals) and starts
                    // the new batch empty. Grouped mode loads them as the editable batch,
                    // including note and changed description.
                    if (Global.AdicaoSeparadaTablet)
                    {
                        foreach (var itemPedido in Global.ItensPedido)
                        {
                            var prod = itemPedido.Produto;
                            prod.QuantidadePedido = itemPedido.Quantidade;
                            prod.PrVendaPedido = itemPedido.PrUnitario;
                            prod.PercDescPedido = itemPedido.PercDesconto;

                            ProdutoAdicionadoListaPedido.Add(prod);
                        }
                    }
                    else
                    {
                        foreach (var itemPedido in Global.ItensPedido)
                        {
                            var prod = itemPedido.Produto;
                            prod.QuantidadePedido = itemPedido.Quantidade;
                            prod.PrVendaPedido = itemPedido.PrUnitario;
                            prod.PercDescPedido = itemPedido.PercDesconto;
                            prod.ObservacaoItemAdicao = itemPedido.Observacao;
                            prod.DescricaoProdutoAlterada = itemPedido.DescricaoProdutoAlterada;

                            ProdutoAdicionadoLista.Add(prod);
                        }
                    }
                }
            }

            // Both one-shot flags are reset once used, so the next entry to this screen applies
            // the supplier default again.
            pedido.ModoPesquisaFornecedorOC = false;
            pedido.ModoPesquisaOCAux = false;

            await BuscarDados(0);

            base.Prepare(pedido);
        }

        #region MetodosAuxiliares

        /// <summary>
        /// Debounced search. A running earlier search is cancelled, and a new task waits 600 ms,
        /// polling its token the whole time. Only if no newer keystroke cancelled it does it copy
        /// the text and query. Example: typing "ab" quickly cancels the "a" task during its wait,
        /// so only "ab" is queried.
        /// </summary>
        public void FiltraProdutos(IEnumerable<char> text)
        {
            if (_taskPesquisa != null && _taskPesquisa.Status == TaskStatus.Running)
            {
                _taskCancellationToken.Cancel();
            }

            // A captured local token source is used, so the task checks its own cancellation even
            // after _taskCancellationToken is replaced by a newer search.
            var cts = new CancellationTokenSource();
            _taskCancellationToken = cts;

            _taskPesquisa = new Task(t =>
            {
                var ct = (CancellationToken)t;

                DateTime start = DateTime.Now;

                // Busy-waits on a pool thread instead of sleeping, checking for cancellation on
                // every pass.
                while (start.AddMilliseconds(600) > DateTime.Now)
                {
                    ct.ThrowIfCancellationRequested();
                }

                // The char sequence is materialized only here, after the wait, so a text built
                // lazily is read when the search actually starts.
                _textoPesquisa = new string(text.ToArray());

                // BuscarDados receives the token, so a cancelled search skips its final AddRange.
                // The task blocks until the query finishes.
                Task.Run(async () =>
                {
                    await BuscarDados(0, ct);
                }).Wait();

                cts.Token.ThrowIfCancellationRequested();

            }, cts.Token, TaskCreationOptions.PreferFairness);

            _taskPesquisa.Start();
        }

        /// <summary>
        /// Adições dos itens ao pedido
        /// </summary>
        public MvxCommand AdicionaItens => new MvxCommand(DoAdicionaItens);

        /// <summary>
        /// Checks prices, writes the order items in the chosen mode, snapshots them into
        /// Global.ItensPedido and returns to the order pager.
        /// </summary>
        private async void DoAdicionaItens()
        {
            var precoMaiorQueTabela = false;
            foreach (Produto produto in ProdutoAdicionadoLista)
            {
                // Each entered price is compared with the price set when the product was loaded
                // (PrVendaPedidoDefinido), or with PrPraticado when none was set.
                var precoMaiorQueCusto = produto.PrVendaPedidoAdicao > (produto.PrVendaPedidoDefinido ?? produto.PrPraticado);
                var precoMenorQueCusto = produto.PrVendaPedidoAdicao < (produto.PrVendaPedidoDefinido ?? produto.PrPraticado);

                if (precoMaiorQueCusto)
                {
                    if (Global.Vendedor?.BloqueiaPrecoMaior ?? false)
                    {
                        // When the seller may not raise or lower the price, the entered price is
                        // reset to PrPraticado and one shared flag records that an adjustment
                        // happened.
                        produto.PrVendaPedidoAdicao = produto.PrPraticado;
                        precoMaiorQueTabela = true;
                    }
                }

                if (precoMenorQueCusto)
                {
                    if (Global.Vendedor?.BloqueiaPrecoMenor ?? false)
                    {
                        produto.PrVendaPedidoAdicao = produto.PrPraticado;
                        precoMaiorQueTabela = true;
                    }
                }
            }

            // After any adjustment the addition stops with an alert, so the user sees the
            // corrected prices and must confirm again. When both blocking settings are on, the
            // message for the higher-price case is the one shown.
            if (precoMaiorQueTabela && (Global.Vendedor?.BloqueiaPrecoMaior ?? false))
            {
                _dialogService.Alert("Não é possível aplicar um preço unitário maior que o praticado. Um ou mais itens tiveram os seus preços ajustados, verifique.", "Não permitido", "OK");

                return;
            }

            if (precoMaiorQueTabela && (Global.Vendedor?.BloqueiaPrecoMenor ?? false))
            {
                _dialogService.Alert("Não é possível aplicar um preço unitário menor que o praticado. Um ou mais itens tiveram os seus preços ajustados, verifique.", "Não permitido", "OK");

                return;
            }

            if (Global.AdicaoSeparadaTablet)
            {
                await AdicionaSeparado();
            }
            else
            {
                await AdicionaAgrupado();
            }

            // Global.ItensPedido is refreshed from the rebuilt item list, so a later Prepare
            // starts from the saved state.
            Global.ItensPedido = _pedido.ItemPedidoList.ToList();
            _pedido.ModoPesquisa = true;
            _pedido.SerializedProdutoList = null;
            _pedido.SerializedProdutoPedidoList = null;

            await Navegar(_pedido);
        }

        /// <summary>
        /// Picks the order pager by Global.TipoPedido; web orders go to the NFe pager or the PDV
        /// pager depending on ModoPesquisaNfe.
        /// </summary>
        private async Task Navegar(Pedido pedido)
        {
            switch (Global.TipoPedido)
            {
                case TipoPedido.PedidoInterno:
                    await NavigationService.Navigate<PedidoInternoPagerViewModel, Pedido>(pedido);
                    break;
                case TipoPedido.Web:
                    if (pedido.ModoPesquisaNfe)
                    {
                        await NavigationService.Navigate<PedidoPagerNfeViewModel, Pedido>(pedido);
                    }
                    else
                    {
                        await NavigationService.Navigate<PedidoPagerPdvViewModel, Pedido>(pedido);
                    }
                    break;
                default:
                    await NavigationService.Navigate<PedidoPagerViewModel, Pedido>(pedido);
                    break;
            }
        }

        /// <summary>
        /// Separate mode: starts from the existing items and appends one ItemPedido per new
        /// product, inserting each into storage right away. The unit price is PrVendaPedido, or
        /// PrPraticado when that is null, and the price-table code is 0 when the product has no
        /// table.
        /// </summary>
        private async Task AdicionaSeparado()
        {
            var itemPedidoList = Global.ItensPedido ?? new List<ItemPedido>();

            _pedido.ItemPedidoList = new MvxObservableCollection<ItemPedido>(itemPedidoList);

            foreach (Produto prod in ProdutoAdicionadoLista)
            {
                var itemPedido = new ItemPedido
                {
                    CdPedido = _pedido.CdPedidoInterno,
                    CdProduto = prod.CdProdutoExterno,
                    Produto = prod,
                    PercDesconto = prod.PercDescPedido,
                    PrUnitario = prod.PrVendaPedido ?? prod.PrPraticado,
                    CdTabelaPrecoProduto = prod?.TabelaPreco?.CdTabelaPrecoProduto ?? 0,
                    Quantidade = prod.QuantidadePedido,
                    Saldo = prod.QuantidadePedido,
                    Observacao = prod.ObservacaoItemAdicao,
                    CdFuncionario = Global.Vendedor.CdFuncionario
                };
                _pedido.ItemPedidoList.Add(itemPedido);

                await _dataServiceItemPedido.Insert(itemPedido);
            }
        }

        /// <summary>
        /// Grouped mode: stored items whose product is no longer in the batch are deleted. The item
        /// list is then rebuilt from the batch without inserting anything here.
        /// </summary>
        private async Task AdicionaAgrupado()
        {
            if (Global.ItensPedido != null)
            {
                foreach (var item in Global.ItensPedido)
                {
                    if (!ProdutoAdicionadoLista.Any(a => a.CdProdutoExterno == item.CdProduto))
                    {
                        await _dataServiceItemPedido.Delete(item);
                    }
                }
            }
            // Clear and re-add instead of merging, so the list matches the batch exactly, in batch
            // order.
            _pedido.ItemPedidoList.Clear();

            foreach (Produto prod in ProdutoAdicionadoLista)
            {
                var itemPedido = new ItemPedido
                {
                    CdPedido = _pedido.CdPedidoInterno,
                    CdProduto = prod.CdProdutoExterno,
                    Produto = prod,
                    CdTabelaPrecoProduto = prod?.TabelaPreco?.CdTabelaPrecoProduto ?? 0,
                    PercDesconto = prod.PercDescPedido,
                    PrUnitario = prod.PrVendaPedido ?? prod.PrPraticado,
                    Quantidade = prod.QuantidadePedido,
                    Saldo = prod.QuantidadePedido,
                    Observacao = prod.ObservacaoItemAdicao,
                    CdFuncionario = Global.Vendedor.CdFuncionario,
                    DescricaoProdutoAlterada = prod.DescricaoProdutoAlterada
                };

                // A product already on the order takes over its old internal and external item
                // ids, so the rebuilt item stands for the same stored row. SingleOrDefault throws
                // if Global.ItensPedido holds two items for one product.
                if (Global.ItensPedido != null && Global.ItensPedido.Count > 0)
                {
                    var ip = Global.ItensPedido.SingleOrDefault(s => s.CdProduto == prod.CdProdutoExterno);
                    if (ip is object)
                    {
                        itemPedido.CdItemPedidoInterno = ip.CdItemPedidoInterno;
                        itemPedido.CdItemPedidoExterno = ip.CdItemPedidoExterno;
                    }
                }

                _pedido.ItemPedidoList.Add(itemPedido);
            }
        }

        /// <summary>
        /// Loads one page of 50 products at the given offset, filtered by group, subgroup, supplier
        /// and the current search text. It builds wrappers and appends them to ProdutoList, or
        /// replaces the list when offset is 0. It returns false on any exception, including
        /// cancellation.
        /// </summary>
        public async Task<bool> BuscarDados(int offset, CancellationToken cancellationToken = default)
        {
            try
            {
                var paramSql = "";
                var paramSqlJoinExcluiOC = " AND pe.OrdemCompra = 0 ";
                var paramSqlJoinExcluiExcluiOC = "";

                // When Global.OrdernarComprados is set, products this customer bought before come
                // first, then the usual order.
                var ordenaProdutoComprado = "q.CdProduto IS NOT NULL OR q2.CdProduto IS NOT NULL DESC,";
                if (!Global.OrdernarComprados) 
                    ordenaProdutoComprado = string.Empty;

                if (GrupoProdutoFiltro != null)
                {
                    paramSql += " AND p.CdGrupo = " + GrupoProdutoFiltro.CdGrupoProduto + " ";
                }

                if (SubgrupoProdutoFiltro != null)
                {
                    paramSql += " AND p.CdSubGrupo = " + SubgrupoProdutoFiltro.CdSubgrupoProduto + " ";
                }

                // For a purchase order, "bought before" counts only earlier purchase orders of
                // this person, and the report table join is disabled with 1 = 0. For sales orders,
                // purchase orders are excluded.
                if (_pedido.OrdemCompra)
                {
                    paramSqlJoinExcluiOC = " AND pe.OrdemCompra ";
                    paramSqlJoinExcluiExcluiOC = " AND 1 = 0 ";
                }

                var paramSqlCorBarras = "";
                // Barcode matching adds a placeholder, so one extra parameter is added later when
                // it is enabled.
                if (Global.LiberaCodigoBarras)
                {
                    paramSqlCorBarras = " OR UPPER(p.CodigoBarras) = UPPER(?) ";
                }

                var paramProdutoFornecedor = string.Empty;
                // For purchase orders with a supplier filter, only products linked to that
                // supplier in FornecProd are listed.
                if (_pedido.OrdemCompra && _pedido.CdFornecedorFiltro > 0)
                {
                    paramProdutoFornecedor = $" AND p.CdProdutoExterno IN (SELECT CdProduto FROM FornecProd WHERE CdPessoa = {_pedido.CdFornecedorFiltro}) ";
                }

                List<Produto> pList;

                // Without search text the query takes three parameters in placeholder order: the
                // order's CdPessoa, the person's external code and the offset.
                if (string.IsNullOrEmpty(_textoPesquisa))
                {
                    pList = await _dataService.Query<Produto>(
                            "SELECT p.*, q.CdProduto IS NOT NULL OR q2.CdProduto IS NOT NULL AS ProdutoCompradoAnteriormente, q3.CdProdutoExterno IS NOT NULL AS ExibeTabelaPreco" +
                            "\r\n                            FROM Produto p" +
                            "\r\n                            LEFT JOIN (" +
                            "\r\n                                    SELECT DISTINCT it.CdProduto FROM Pedido pe " +
                            "\r\n                                    INNER JOIN ItemPedido it ON pe.CdPessoa = ? AND pe.CdPedidoInterno = it.CdPedido " + paramSqlJoinExcluiOC +
                            "\r\n                            ) q ON q.CdProduto = p.CdProdutoExterno" +
                            "\r\n                            LEFT JOIN (" +
                            "\r\n                                SELECT DISTINCT it.CdProduto FROM RelatorioProdutoPedido it " +
                            "\r\n                                WHERE it.CdPessoa = ? " + paramSqlJoinExcluiExcluiOC +
                            "\r\n                            ) q2 ON q2.CdProduto = p.CdProdutoExterno" +
                            "\r\n                            LEFT JOIN (" +
                            "\r\n                                SELECT DISTINCT tpp.CdProdutoExterno FROM TabelaPrecoProduto tpp" +
                            "\r\n                            ) q3 ON q3.CdProdutoExterno = p.CdProdutoExterno" +
                            "\r\n                            WHERE (p.NaoListado = 0 OR p.NaoListado IS NULL) AND p.Situacao > 0 " + paramSql + " " + paramProdutoFornecedor +
                            "\r\n                            ORDER BY " + ordenaProdutoComprado + " UPPER(p.Descricao)" +
                            "\r\n                            LIMIT 50" +
                            "\r\n                            OFFSET ?;", (_pedido?.CdPessoa ?? 0), (_pedido?.Pessoa?.CdPessoaExterno ?? 0), offset
                        );
                }
                else
                {
                    var paramSqlDescricao = "";
                    // The parameters must follow placeholder order: the two person codes, the
                    // description pairs, the exact code, the code LIKE, EanTrib, the optional
                    // barcode, the code used in ORDER BY and the offset.
                    var parametros = new List<object> { (_pedido?.CdPessoa ?? 0), (_pedido?.Pessoa?.CdPessoaExterno ?? 0) };

                    // Line breaks are removed only for the word split; the code, EanTrib and
                    // barcode comparisons below use the raw text.
                    var pesquisaSeparada = _textoPesquisa.Replace("\n", "").Replace("\r", "");

                    // Advanced search requires every word in the description, in any order.
                    // Example: "cabo  azul" splits into "cabo", "" and "azul"; the empty piece is
                    // skipped, giving two ANDed LIKE groups with parameters "%cabo%" twice and
                    // "%azul%" twice.
                    if (PesquisaAvancada)
                    {
                        if (!string.IsNullOrWhiteSpace(pesquisaSeparada))
                        {
                            var textoConcat = "";

                            var separado = pesquisaSeparada.Split(' ');

                            var contLoop = false;

                            foreach (var item in separado)
                            {
                                if (!string.IsNullOrWhiteSpace(item))
                                {
                                    var itemSeparado = "%" + item + "%";

                                    if (!contLoop)
                                    {
                                        textoConcat += "(UPPER(p.Descricao) LIKE UPPER(?) OR LOWER(p.Descricao) LIKE LOWER(?))";
                                    }
                                    else
                                    {
                                        textoConcat += " AND (UPPER(p.Descricao) LIKE UPPER(?) OR LOWER(p.Descricao) LIKE LOWER(?))";
                                    }

                                    parametros.Add(itemSeparado);
                                    parametros.Add(itemSeparado);

                                    contLoop = true;
                                }
                            }

                            paramSqlDescricao += textoConcat;
                        }

                    }
                    else
                    {
                        // Simple search matches the whole text as one substring, passed once
                        // upper-cased and once lower-cased.
                        paramSqlDescricao = "UPPER(p.Descricao) LIKE UPPER(?) OR LOWER(p.Descricao) LIKE LOWER(?)";
                        parametros.Add("%" + _textoPesquisa.ToUpper() + "%");
                        parametros.Add("%" + _textoPesquisa.ToLower() + "%");
                    }

                    parametros.Add(_textoPesquisa.ToUpper());
                    parametros.Add("%" + _textoPesquisa.ToUpper() + "%");
                    parametros.Add(_textoPesquisa);
                    if (!string.IsNullOrEmpty(paramSqlCorBarras))
                    {
                        parametros.Add(_textoPesquisa);
                    }
                    parametros.Add(_textoPesquisa.ToUpper());
                    parametros.Add(offset);

                    pList = await _dataService.Query<Produto>(
                                    "SELECT p.*, q.CdProduto IS NOT NULL OR q2.CdProduto IS NOT NULL AS ProdutoCompradoAnteriormente, q3.CdProdutoExterno IS NOT NULL AS ExibeTabelaPreco"
                                    + "\r\n                                FROM Produto p"
                                    + "\r\n                                LEFT JOIN ("
                                    + "\r\n                                        SELECT DISTINCT it.CdProduto FROM Pedido pe "
                                    + "\r\n                                        INNER JOIN ItemPedido it ON pe.CdPessoa = ? AND pe.CdPedidoInterno = it.CdPedido " + paramSqlJoinExcluiOC
                                    + "\r\n                                ) q ON q.CdProduto = p.CdProdutoExterno"
                                    + "\r\n                                LEFT JOIN ("
                                    + "\r\n                                    SELECT DISTINCT it.CdProduto FROM RelatorioProdutoPedido it "
                                    + "\r\n                                    WHERE it.CdPessoa = ? " + paramSqlJoinExcluiExcluiOC
                                    + "\r\n                                ) q2 ON q2.CdProduto = p.CdProdutoExterno"
                                    + "\r\n                                LEFT JOIN ("
                                    + "\r\n                                    SELECT DISTINCT tpp.CdProdutoExterno FROM TabelaPrecoProduto tpp"
                                    + "\r\n                                ) q3 ON q3.CdProdutoExterno = p.CdProdutoExterno"
                                    + "\r\n                                WHERE (p.NaoListado = 0 OR p.NaoListado IS NULL) AND p.Situacao > 0 " + paramSql + " " + paramProdutoFornecedor + " AND (" + paramSqlDescricao + " "
                                    + "\r\n                                    OR (UPPER(p.Codigo) = ? OR UPPER(p.codigo) LIKE UPPER(?)) OR (NOT p.EanTrib IS NULL AND UPPER(p.EanTrib) = UPPER(?)) " + paramSqlCorBarras + ")"
                                    + "\r\n                                ORDER BY " + ordenaProdutoComprado + " CASE WHEN UPPER(p.codigo) = UPPER(?) THEN '0' ELSE '1' END, UPPER(p.Descricao)"
                                    + "\r\n                                LIMIT 50"
                                    + "\r\n                                OFFSET ?;",
                                    parametros.ToArray()
                                );
                }

                Pessoa pessoa = null;
                // The customer is loaded only for a non-zero CdPessoa; its TipoVenda decides below
                // whether special or promotional prices apply.
                if (_pedido is object && _pedido.CdPessoa != 0)
                {
                    pessoa = await _dataServicePessoa.Get(_pedido.CdPessoa);
                }

                var tempProdutoList = new MvxObservableCollection<ProdutoWrapper>();
                // Offset 0 starts a new list, and any other offset appends a page to the current
                // list.
                if (offset == 0)
                {
                    ProdutoList = new MvxObservableCollection<ProdutoWrapper>();
                }

                foreach (var prod in pList)
                {
                    prod.ExibirPrecoCusto = ExibeCustoProduto;
                    prod.ExibirEanTrib = ExibeEantrib;
                    // The loaded row's order price is cleared so a price from an earlier use of
                    // the same product does not carry over.
                    prod.PrVendaPedido = null;
                    prod.OrdemCompra = _pedido.OrdemCompra;

                    // A product already in the batch is shown through the batch instance, so its
                    // entered quantity and price stay. SingleOrDefault throws on a duplicate
                    // product in the batch, and the catch then turns that into a false result.
                    var prodAux = ProdutoAdicionadoLista.SingleOrDefault(s => s.CdProdutoExterno == prod.CdProdutoExterno);

                    // Sums the quantity of this product on other orders with Situacao above 4; the
                    // result goes to the wrapper, and 0 is used when there is none.
                    const string query = "SELECT SUM(ip.Quantidade) AS ColDecimal " +
                        "\r\n                                FROM ItemPedido ip " +
                        "\r\n                                INNER JOIN pedido p ON p.CdPedidoInterno = ip.CdPedido AND p.Situacao > 4 AND p.CdPedidoInterno <> ?" +
                        "\r\n                                WHERE ip.CdProduto = ?";

                    if (prodAux is object)
                    {
                        prodAux.OrdemCompra = prod.OrdemCompra;
                        prodAux.TabelaPreco = prod.TabelaPreco;
                        prodAux.ExibeTabelaPreco = prod.ExibeTabelaPreco;

                        // Price order: the price-table value first, then the special price for
                        // TipoVenda 2 or the promotional price for TipoVenda 5, each only when
                        // non-zero. The later rule overwrites the earlier.
                        if (_pedido.TabelaPreco != null)
                        {
                            prodAux.PrVendaPedidoAdicao = await DefinePrecoTabela(_pedido.TabelaPreco, prodAux);
                        }

                        if (pessoa != null && pessoa.TipoVenda == 2 && prod.PrEspecial != 0)
                        {
                            prodAux.PrVendaPedidoAdicao = prod.PrEspecial;
                        }

                        if (pessoa != null && pessoa.TipoVenda == 5 && prod.PrPromocao != 0)
                        {
                            prodAux.PrVendaPedidoAdicao = prod.PrPromocao;
                        }

                        // The chosen price is kept as the reference DoAdicionaItens compares
                        // against when enforcing the seller's price limits.
                        prodAux.PrVendaPedidoDefinido = prodAux.PrVendaPedidoAdicao;
                        prodAux.ProdutoCompradoAnteriormente = true;

                        var q = await _dataService.Query<Scalar>(query, _pedido.CdPedidoInterno, prodAux.CdProdutoExterno);
                        var qtde = q.FirstOrDefault();

                        prodAux.CdPessoaFiltro = _pedido?.CdPessoa ?? 0;

                        tempProdutoList.Add(new ProdutoWrapper(prodAux, _pedido, this, _dialogService, qtde?.ColDecimal ?? 0, NavigationService));
                    }
                    else
                    {
                        if (_pedido.TabelaPreco != null)
                        {
                            prod.PrVendaPedidoAdicao = await DefinePrecoTabela(_pedido.TabelaPreco, prod);
                        }

                        if (pessoa != null && pessoa.TipoVenda == 2 && prod.PrEspecial != 0)
                        {
                            prod.PrVendaPedidoAdicao = prod.PrEspecial;
                        }

                        if (pessoa != null && pessoa.TipoVenda == 5 && prod.PrPromocao != 0)
                        {
                            prod.PrVendaPedidoAdicao = prod.PrPromocao;
                        }

                        prod.PrVendaPedidoDefinido = prod.PrVendaPedidoAdicao;

                        var q = await _dataService.Query<Scalar>(query, _pedido.CdPedidoInterno, prod.CdProdutoExterno);
                        var qtde = q.FirstOrDefault();

                        prod.CdPessoaFiltro = _pedido?.CdPessoa ?? 0;

                        tempProdutoList.Add(new ProdutoWrapper(prod, _pedido, this, _dialogService, qtde?.ColDecimal ?? 0, NavigationService));
                    }
                }

                // Checked only after all queries, so a cancelled search does its work but never
                // touches the visible list.
                cancellationToken.ThrowIfCancellationRequested();
                ProdutoList.AddRange(tempProdutoList);

                RaisePropertyChanged(() => TotalPedido);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// Uses the index of the table row for this product's group, or falls back to the order's
        /// table. The index multiplies cost when AplicarIndiceLucro is set and the sale price
        /// otherwise, rounding half to even. Example: sale price 5.00 with index 1.125 gives 5.625,
        /// which rounds to 5.62.
        /// </summary>
        private async Task<decimal> DefinePrecoTabela(TabelaPreco tabelaPreco, Produto produto)
        {
            var tabelaPrecoProdutoList = await _dataService.Query<TabelaPreco>(string.Format(@"SELECT IndicePrecoProduto, AplicarIndiceLucro FROM TabelaPreco 
                WHERE CdTabelaPreco = {0} AND CdGrupoProduto = {1}", tabelaPreco.CdTabelaPreco, produto.CdGrupo));

            var tabelaPrecoProduto = tabelaPrecoProdutoList?.FirstOrDefault();
            if (tabelaPrecoProduto == null)
            {
                tabelaPrecoProduto = tabelaPreco;
            }

            var preco = Math.Round((tabelaPrecoProduto.AplicarIndiceLucro ? produto.PrCusto : produto.PrVenda) * tabelaPrecoProduto.IndicePrecoProduto, 2, MidpointRounding.ToEven);

            return preco;
        }

        /// <summary>
        /// Asks before leaving; the result is true only when the user confirms with "Sim".
        /// </summary>
        public override async Task<bool> PermiteSair() => await _userDialogs.ConfirmAsync(new ConfirmConfig
        {
            CancelText = "Não",
            OkText = "Sim",
            Message = "Quaisquer alterações não salvas serão perdidas.",
            Title = "Deseja sair da inclusão de produtos?"
        });

        /// <summary>
        /// The question names the document being edited: budget, exchange or order, with purchase
        /// order overriding all three. The dialog gets VoltarParaPedido as its callback.
        /// </summary>
        public override void VoltarPressionado()
        {
            var altText = _pedido.TrocaAtiva && Global.ExibeOrcamento ? "Deseja voltar para o orçamento?" : "Deseja voltar para o pedido?";

            if (_pedido.TrocaAtiva && !Global.ExibeOrcamento)
            {
                altText = "Deseja voltar para a troca?";
            }

            if (_pedido.OrdemCompraAtiva)
            {
                altText = "Deseja voltar para a ordem de compra?";
            }

            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas."
                , altText, "Sim", "Não"
                , new Action<object>(VoltarParaPedido));
        }

        /// <summary>
        /// Drops any serialized lists so they are not restored later, then navigates without
        /// waiting for the navigation to finish.
        /// </summary>
        private void VoltarParaPedido(object obj)
        {
            _pedido.SerializedProdutoList = null;
            _pedido.SerializedProdutoPedidoList = null;

            Navegar(_pedido);
        }

        public IMvxCommand BuscaFornecedor => new MvxCommand<EventArgs>(DoBuscaFornecedor);

        /// <summary>
        /// Acts only on touch-down. It marks the return as coming from the supplier picker, so
        /// Prepare keeps the chosen supplier instead of the order's own person.
        /// </summary>
        public void DoBuscaFornecedor(EventArgs e)
        {
            if (e.TouchDown)
            {
                // Unlike the group pickers, the batch is not serialized here, so on return Prepare
                // rebuilds it from Global.ItensPedido.
                _pedido.ModoPesquisa = false;
                _pedido.ModoPesquisaFornecedorOC = true;

                NavigationService.Navigate<PessoaListViewModel, Pedido>(_pedido);
            }
        }

        public IMvxCommand BuscaGrupoProduto => new MvxCommand<EventArgs>(DoBuscaGrupoProduto);

        /// <summary>
        /// Before opening the group picker, both product lists are serialized into the order so
        /// Prepare can restore the current batch on return. ModoPesquisaOCAux stops the supplier
        /// default from being applied again.
        /// </summary>
        public void DoBuscaGrupoProduto(EventArgs e)
        {
            if (e.TouchDown)
            {
                _pedido.ModoPesquisa = false;
                _pedido.ModoPesquisaOCAux = true;
                _pedido.SerializedProdutoList = Mvx.Resolve<IMvxJsonConverter>().SerializeObject(ProdutoAdicionadoLista);
                _pedido.SerializedProdutoPedidoList = Mvx.Resolve<IMvxJsonConverter>().SerializeObject(ProdutoAdicionadoListaPedido);

                NavigationService.Navigate<GrupoProdutoListViewModel, Pedido>(_pedido);
            }
        }

        public IMvxCommand BuscaSubgrupoProduto => new MvxCommand<EventArgs>(DoBuscaSubgrupoProduto);

        /// <summary>
        /// Same state handoff as the group picker, for the subgroup picker.
        /// </summary>
        public void DoBuscaSubgrupoProduto(EventArgs e)
        {
            if (e.TouchDown)
            {
                _pedido.ModoPesquisa = false;
                _pedido.ModoPesquisaOCAux = true;
                _pedido.SerializedProdutoList = Mvx.Resolve<IMvxJsonConverter>().SerializeObject(ProdutoAdicionadoLista);
                _pedido.SerializedProdutoPedidoList = Mvx.Resolve<IMvxJsonConverter>().SerializeObject(ProdutoAdicionadoListaPedido);

                NavigationService.Navigate<SubgrupoProdutoListViewModel, Pedido>(_pedido);
            }
        }

        public IMvxCommand LimpaDescricaoProduto => new MvxCommand<System.EventArgs>(DoLimpaDescricaoProduto);

        /// <summary>
        /// Clearing the text raises PropertyChanged, which runs a debounced search with empty text
        /// and lists everything again.
        /// </summary>
        public void DoLimpaDescricaoProduto(System.EventArgs e)
        {
            DescricaoProdutoFiltro = string.Empty;
        }

        public IMvxCommand LimpaFornecedor => new MvxCommand<System.EventArgs>(DoLimpaFornecedor);

        /// <summary>
        /// Clears the supplier on both the screen and the order, so the next Prepare does not
        /// restore it, then reloads the first page. It blocks the calling thread until the reload
        /// finishes.
        /// </summary>
        public void DoLimpaFornecedor(System.EventArgs e) 
        {
            if (FornecedorFiltro != null)
            {
                FornecedorFiltro = null;

                if (_pedido is object)
                {
                    _pedido.CdFornecedorFiltro = 0;
                }

                Task.Run(async () =>
                {
                    return await BuscarDados(0);
                }).Wait();
            }

        }

        public IMvxCommand LimpaGrupoProduto => new MvxCommand<System.EventArgs>(DoLimpaGrupoProduto);

        /// <summary>
        /// Clears the group filter on the screen and the order, then reloads page 0 and waits for
        /// it.
        /// </summary>
        public void DoLimpaGrupoProduto(System.EventArgs e)
        {
            if (GrupoProdutoFiltro != null)
            {
                GrupoProdutoFiltro = null;
                if (_pedido is object)
                {
                    _pedido.CdGrupoProdutoFiltro = 0;
                }

                Task.Run(async () =>
                {
                    return await BuscarDados(0);
                }).Wait();
            }
        }

        public IMvxCommand LimpaSubgrupoProduto => new MvxCommand<System.EventArgs>(DoLimpaSubgrupoProduto);

        /// <summary>
        /// Clears the subgroup filter on the screen and the order, then reloads page 0 and waits
        /// for it.
        /// </summary>
        public void DoLimpaSubgrupoProduto(System.EventArgs e)
        {
            if (SubgrupoProdutoFiltro != null)
            {
                SubgrupoProdutoFiltro = null;
                if (_pedido is object)
                {
                    _pedido.CdSubgrupoProdutoFiltro = 0;
                }

                Task.Run(async () =>
                {
                    return await BuscarDados(0);
                }).Wait();
            }
        }

        public IMvxCommand LeitorBarrasProduto => new MvxCommand(async () => await DoLeitorBarrasProduto());

        /// <summary>
        /// Opens the barcode reader with a search-mode Produto that carries the callback to run
        /// once a product is found.
        /// </summary>
        public async Task DoLeitorBarrasProduto()
        {
            await NavigationService.Navigate<LeitorBarrasViewModel, Produto>(new Produto
            {
                CallbackLeitorBarras = new Action<Produto>(DoCallbackLeitorBarras),
                ModoPesquisa = true
            });
        }

        /// <summary>
        /// Putting the read product's code into the description filter starts the normal debounced
        /// search; a null product clears the filter.
        /// </summary>
        private void DoCallbackLeitorBarras(Produto p)
        {
            DescricaoProdutoFiltro = p?.Codigo;
        }
        #endregion

    }
}
