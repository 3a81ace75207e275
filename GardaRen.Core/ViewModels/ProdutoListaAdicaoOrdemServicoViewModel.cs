/*
 * A product-picking screen for a service order: it loads and searches products from the local
 * database in pages of 50, wraps each row with the order context, and turns the chosen products
 * into order items. Typing into the filter raises a property change, which starts a debounced
 * background search; the search text travels through a shared field into BuscarDados, which
 * rebuilds or extends ProdutoList. Products already chosen are kept in ProdutoAdicionadoLista, so
 * their edits survive new searches. Confirming first enforces the seller's price limits, then
 * inserts one item per chosen product and navigates back to the order pager.
 */
using Acr.UserDialogs;
using MvvmCross.Navigation;
using MvvmCross.Commands;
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
using GardaRen.Core.ViewModels;

namespace GardaRen.Core.ViewModels
{
    public class ProdutoListaAdicaoOrdemServicoViewModel : BaseViewModel<OrdemServico>, IBuscaLista
    {
        private IDataService<Produto> _dataService;
        private IDataService<Pessoa> _dataServicePessoa;
        private IDataService<ItemOrdemServico> _dataServiceItemOrdemServico;
        private IDataService<Configuracao> _dataServiceConfiguracao;
        private IDialogService _dialogService;

        private OrdemServico _ordemServico;
        /// <summary>
        /// Token of the search that is in flight; FiltraProdutos cancels it when a newer keystroke
        /// arrives.
        /// </summary>
        private CancellationTokenSource _taskCancellationToken;
        private IUserDialogs _userDialogs;
        /// <summary>
        /// Background search started by FiltraProdutos; its status decides whether the previous
        /// token must be cancelled.
        /// </summary>
        private Task _taskPesquisa;
        private MvxObservableCollection<ProdutoOrdemServicoWrapper> _produtoList;
        /// <summary>
        /// Search text set by the debounced task and read by BuscarDados; null or empty means an
        /// unfiltered listing.
        /// </summary>
        private string _textoPesquisa;

        public bool _pesquisaAvancada;

        public bool PesquisaAvancada
        {
            get { return _pesquisaAvancada; }
            set { this.RaiseAndSetIfChanged(ref _pesquisaAvancada, value); }
        }

        public bool _exibeFornecedor;

        public bool ExibeFornecedor
        {
            get { return _exibeFornecedor; }
            set { this.RaiseAndSetIfChanged(ref _exibeFornecedor, value); }
        }

        public decimal TotalAtual
        {
            get
            {
                // Sums quantity × unit price × (1 − discount%) over the chosen products, using the
                // order price when set and the practised price otherwise. Example: quantity 2,
                // price 10.00 and 15% discount give 2 × 10 × 0.85 = 17.00, rounded to two places.
                return Math.Round(ProdutoAdicionadoLista.Sum(s => (s.QuantidadePedido * (s.PrVendaPedido ?? s.PrPraticado) * (1m - (s.PercDescPedido / 100m)))), 2);
            }
        }

        public decimal TotalSemAtual
        {
            get
            {
                // Same line sum over ProdutoAdicionadoListaOrdemServico, minus the order-level
                // discount when an order is loaded. Example: lines totalling 17.00 with
                // ValorDesconto 5 give 12.00.
                return Math.Round(ProdutoAdicionadoListaOrdemServico.Sum(s => (s.QuantidadePedido * (s.PrVendaPedido ?? s.PrPraticado) * (1m - (s.PercDescPedido / 100m)))) - (_ordemServico != null ? _ordemServico.ValorDesconto : 0), 2);
            }
        }

        public string TotalOrdemServico
        {
            get
            {
                // Formatted with N2, so the separators follow the current culture.
                string total = ProdutoAdicionadoLista != null ? ($"Total OS: R$ {TotalAtual:N2}") : ($"Total OS: R$ 0,00");

                // The order-level discount is appended only when it is positive.
                if (ProdutoAdicionadoLista != null && _ordemServico != null && _ordemServico.ValorDesconto > 0)
                {
                    total += $"(Desc: R$ {_ordemServico.ValorDesconto})";
                }

                return total;
            }
        }

        public MvxObservableCollection<ProdutoOrdemServicoWrapper> ProdutoList
        {
            get { return _produtoList; }
            set { this.RaiseAndSetIfChanged(ref _produtoList, value); }
        }

        public List<Produto> ProdutoAdicionadoLista { get; set; }

        public List<Produto> ProdutoAdicionadoListaOrdemServico { get; set; }

        public ProdutoListaAdicaoOrdemServicoViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IUserDialogs userDialogs, IMvxNavigationService navigationService)
          : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Produto>();
            _dataServiceItemOrdemServico = dataServiceFactory.CreateFactory<ItemOrdemServico>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
            _dataServiceConfiguracao = dataServiceFactory.CreateFactory<Configuracao>();
            _dialogService = dialogService;
            _userDialogs = userDialogs;

            // Subscribing to its own notifications means any assignment to DescricaoProdutoFiltro,
            // whether typed, cleared or set by the scanner callback, starts a new filter run.
            PropertyChanged += ProdutoListaAdicaoOrdemServicoViewModel_PropertyChanged;
        }

        private void ProdutoListaAdicaoOrdemServicoViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (nameof(DescricaoProdutoFiltro).Equals(e.PropertyName))
            {
                FiltraProdutos(((DescricaoProdutoFiltro ?? string.Empty)).ToCharArray());
            }
        }

        /// <summary>
        /// Declared async void, so the caller cannot await it. It reads the settings row, prepares
        /// the order and loads the first page before handing over to the base class.
        /// </summary>
        public override async void Prepare(OrdemServico ordemServico)
        {
            var configuracao = (await _dataServiceConfiguracao.Query<Configuracao>("SELECT * FROM Configuracao")).ToList();
            // With no settings row, PesquisaAvancada keeps its current value, false by default.
            if (configuracao != null && configuracao.Count > 0)
            {
                PesquisaAvancada = configuracao.First().PesquisaProdutoAvancada;
            }

            _ordemServico = ordemServico;


            ExibeFornecedor = false;

            if (!string.IsNullOrWhiteSpace(ordemServico.ValorDescontoString))
            {
                // Convert.ToDecimal parses using the current culture, so the discount text must be
                // in that format.
                ordemServico.ValorDesconto = Convert.ToDecimal(ordemServico.ValorDescontoString);
            }

            // Both lists must exist before BuscarDados runs, because it looks up each product in
            // ProdutoAdicionadoLista and the totals sum over them.
            ProdutoAdicionadoLista = new List<Produto>();
            ProdutoAdicionadoListaOrdemServico = new List<Produto>();

            // Offset 0 with no search text yet loads the first 50 listed products.
            await BuscarDados(0);
            
            base.Prepare(ordemServico);
        }

        /// <summary>
        /// Debounces typing. Each call cancels the running search, then starts a task that waits
        /// 600 ms before querying. A keystroke within that window cancels the wait, so only the
        /// last text in a burst reaches the database.
        /// </summary>
        public void FiltraProdutos(IEnumerable<char> text)
        {
            if (_taskPesquisa != null)
            {
                // Cancellation happens only while the earlier task is in Running state; the token
                // is also handed to BuscarDados, which checks it before publishing results.
                if (_taskPesquisa.Status == TaskStatus.Running)
                {
                    _taskCancellationToken.Cancel();
                }
            }

            var taskCancellationToken = new CancellationTokenSource();
            _taskCancellationToken = taskCancellationToken;
            _taskPesquisa = new Task(delegate (object t)
            {
                var cancellationToken = (CancellationToken)t;
                DateTime startTime = DateTime.Now;

                // Busy-waits for 600 ms and checks the token on each pass, so a newer call stops
                // this task with an OperationCanceledException.
                while (startTime.AddMilliseconds(600) > DateTime.Now)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }
                // The text is copied into the shared field only after the delay, so a superseded
                // keystroke never overwrites the text of a newer search.
                _textoPesquisa = new string(text.ToArray());
                // The query runs on another task and is blocked on with Wait, which keeps this
                // background task alive until the page has been published or dropped.
                Task.Run(async () =>
                {
                    await BuscarDados(0, cancellationToken);
                }).Wait();
                
                taskCancellationToken.Token.ThrowIfCancellationRequested();
            }, taskCancellationToken.Token, TaskCreationOptions.PreferFairness);
            _taskPesquisa.Start();

        }

        public MvxCommand AdicionaItens
        {
            get
            {
                return new MvxCommand(DoAdicionaItens);
            }
        }

        /// <summary>
        /// Checks every chosen product against the seller's price limits, then persists the items
        /// and returns to the order. Any price outside an enabled limit is reset to the practised
        /// price, and the user is told to review before anything is saved.
        /// </summary>
        private async void DoAdicionaItens()
        {
            var produtoQuePrecisaSerRetornadoParaPreco = false;

            foreach (var prod in ProdutoAdicionadoLista)
            {
                // The reference price is the one fixed when the product was loaded (special or
                // promotional); without one, the practised price is used.
                bool precoMaior = prod.PrVendaPedidoAdicao > (prod.PrVendaPedidoDefinido ?? prod.PrPraticado);
                bool precoMenor = prod.PrVendaPedidoAdicao < (prod.PrVendaPedidoDefinido ?? prod.PrPraticado);

                if (precoMaior)
                {
                    if (Global.Vendedor?.BloqueiaPrecoMaior ?? false)
                    {
                        prod.PrVendaPedidoAdicao = prod.PrPraticado;
                        produtoQuePrecisaSerRetornadoParaPreco = true;
                    }


                }

                if (precoMenor)
                {
                    if (Global.Vendedor?.BloqueiaPrecoMenor ?? false)
                    {
                        prod.PrVendaPedidoAdicao = prod.PrPraticado;
                        produtoQuePrecisaSerRetornadoParaPreco = true;
                    }

                }

            }


            // When both blocking flags are set, the higher-price message is shown first and the
            // method returns, so the lower-price message is not reached.
            if (produtoQuePrecisaSerRetornadoParaPreco)
            {
                if (Global.Vendedor?.BloqueiaPrecoMaior ?? false)
                {
                    _dialogService.Alert("Não é possível aplicar um preço unitário maior que o praticado. Um ou mais itens tiveram os seus preços ajustados, verifique.", "Não permitido", "OK");
                    return;

                }
            }

            if (produtoQuePrecisaSerRetornadoParaPreco)
            {
                if (Global.Vendedor?.BloqueiaPrecoMenor ?? false)
                {
                    _dialogService.Alert("Não é possível aplicar um preço unitário menor que o praticado. Um ou mais itens tiveram os seus preços ajustados, verifique.", "Não permitido", "OK");
                    return;
  
                }
            }

            // Items are inserted before ModoPesquisa is set and navigation starts, so the pager
            // receives the order with the new items already in ItemOSList.
            await AdicionaSeparado();
            _ordemServico.ModoPesquisa = true;
            await Navegar(_ordemServico);
        }

        private async Task Navegar(OrdemServico ordemServico)
        {
            await NavigationService.Navigate<OrdemServicoPagerViewModel, OrdemServico>(ordemServico);
        }

        private async Task AdicionaAgrupado()
        {
            if (_ordemServico.ItemOSList != null)
            {
                foreach (var item in _ordemServico.ItemOSList)
                {
                    if (!ProdutoAdicionadoLista.Any(a => a.CdProdutoExterno == item.CdProduto))
                    {
                        await _dataServiceItemOrdemServico.Delete(item);
                    }
                }
            }

            var itensExistentes = new List<ItemOrdemServico>(_ordemServico.ItemOSList);

            _ordemServico.ItemOSList.Clear();
            foreach (var p in ProdutoAdicionadoLista)
            {
                var itemOS = new ItemOrdemServico
                {
                    CdOrdemServico = _ordemServico.CdOrdemServicoInterno,
                    CdProduto = p.CdProdutoExterno,
                    Produto = p,
                    PrUnitario = p.PrVendaPedido ?? p.PrPraticado,
                    Quantidade = p.QuantidadePedido,
                    PercDesconto = p.PercDescPedido,
                    Observacao = p.ObservacaoItemAdicao,
                    CdFuncionario = Global.Vendedor.CdFuncionario
                };

                var itemExistente = itensExistentes.SingleOrDefault(s => s.CdProduto == p.CdProdutoExterno);

                if (itemExistente != null)
                {
                    itemOS.CdItemOrdemServicoInterno = itemExistente.CdItemOrdemServicoInterno;
                    itemOS.CdItemOrdemServicoExterno = itemExistente.CdItemOrdemServicoExterno;
                }

                _ordemServico.ItemOSList.Add(itemOS);
            }
        }

        /// <summary>
        /// Appends one new item per chosen product to the in-memory order and inserts each one into
        /// the database. The item price is the order price when set, otherwise the practised price.
        /// Global.Vendedor is dereferenced directly here.
        /// </summary>
        private async Task AdicionaSeparado()
        {
            foreach (var p in ProdutoAdicionadoLista)
            {
                var itemOSAdicionado = new ItemOrdemServico
                {
                    CdOrdemServico = _ordemServico.CdOrdemServicoInterno,
                    CdProduto = p.CdProdutoExterno,
                    Produto = p,
                    PrUnitario = p.PrVendaPedido ?? p.PrPraticado,
                    Quantidade = p.QuantidadePedido,
                    PercDesconto = p.PercDescPedido,
                    Observacao = p.ObservacaoItemAdicao,
                    CdFuncionario = Global.Vendedor.CdFuncionario
                };
                _ordemServico.ItemOSList.Add(itemOSAdicionado);

                await _dataServiceItemOrdemServico.Insert(itemOSAdicionado);
            }



        }

        /// <summary>
        /// Loads one page of 50 products at the given offset, wraps each with its pricing and
        /// purchase history, and publishes it into ProdutoList. It returns true when the page is
        /// added. Any exception, including cancellation, is swallowed and yields false.
        /// </summary>
        public async Task<bool> BuscarDados(int offset, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                Pessoa pessoa = null;
                string condicoesBase = "";

                // When barcode lookup is enabled, an exact, case-insensitive barcode match is
                // added as a further alternative, and that needs one more parameter.
                if (Global.LiberaCodigoBarras)
                {
                    condicoesBase = " OR UPPER(p.CodigoBarras) = UPPER(?) ";
                }

                List<Produto> pList = null;

                if (string.IsNullOrEmpty(_textoPesquisa))
                {
                    // Without search text, only listed, active products are returned, ordered by
                    // description and paged by OFFSET.
                    pList = await _dataService.Query<Produto>($@"
                            SELECT p.*
                            FROM Produto p                            
                            WHERE (p.NaoListado = 0 OR p.NaoListado IS NULL) AND p.Situacao > 0
                            ORDER BY UPPER(p.Descricao)
                            LIMIT 50
                            OFFSET ?;", offset);
                }
                else
                {
                    string condicoesPesquisa = "";
                    string textoPesquisaNaoAcentuado = _textoPesquisa.Replace("\n", "").Replace("\r", "");
                    var parametros = new List<object>();

                    // Advanced mode requires every space-separated word to occur in the
                    // description. Example: "parafuso 10" becomes two LIKE clauses joined by AND.
                    // The words are written into the SQL itself, so single quotes are doubled.
                    if (PesquisaAvancada)
                    {
                        if (!string.IsNullOrWhiteSpace(textoPesquisaNaoAcentuado))
                        {
                            var condicoesAdicionais = string.Empty;

                            bool opAnd = false;

                            foreach (var txt in textoPesquisaNaoAcentuado.Split(' '))
                            {
                                if (!string.IsNullOrWhiteSpace(txt))
                                {
                                    var txtComAdd = txt.Replace("'", "''");

                                    if (!opAnd)
                                    {
                                        condicoesAdicionais += $@"(UPPER(p.Descricao) LIKE UPPER('%{txtComAdd}%') OR LOWER(p.Descricao) LIKE LOWER('%{txtComAdd}%'))";
                                    }
                                    else
                                    {
                                        condicoesAdicionais += $@" AND (UPPER(p.Descricao) LIKE UPPER('%{txtComAdd}%') OR LOWER(p.Descricao) LIKE LOWER('%{txtComAdd}%'))";
                                    }
                                    opAnd = true;

                                }
                            }

                            condicoesPesquisa += condicoesAdicionais;
                        }
                    }
                    else
                    {
                        // Simple mode matches the whole text as one substring of the description,
                        // through two bound parameters.
                        condicoesPesquisa = "UPPER(p.Descricao) LIKE UPPER(?) OR LOWER(p.Descricao) LIKE LOWER(?)";
                        parametros.Add($"%{_textoPesquisa.ToUpper()}%");
                        parametros.Add($"%{_textoPesquisa.ToLower()}%");
                    }

                    // These parameters must follow the placeholder order of the query below: exact
                    // code, code LIKE, EAN, optional barcode, the ORDER BY code and the offset.
                    // Adding or removing a condition means changing this list in step.
                    parametros.Add(_textoPesquisa.ToUpper());
                    parametros.Add($"%{_textoPesquisa.ToUpper()}%");
                    parametros.Add(_textoPesquisa);
                    if (Global.LiberaCodigoBarras)
                    {
                        parametros.Add(_textoPesquisa);
                    }
                    parametros.Add(_textoPesquisa.ToUpper());
                    parametros.Add(offset);

                    pList = await _dataService.Query<Produto>($@"
                            SELECT p.*
                            FROM Produto p                            
                            WHERE (p.NaoListado = 0 OR p.NaoListado IS NULL) AND p.Situacao > 0 AND ({condicoesPesquisa} 
                                OR (UPPER(p.Codigo) = ? OR UPPER(p.codigo) LIKE UPPER(?)) OR (NOT p.EanTrib IS NULL AND UPPER(p.EanTrib) = UPPER(?)) {condicoesBase})
                            ORDER BY CASE WHEN UPPER(p.codigo) = UPPER(?) THEN '0' ELSE '1' END, UPPER(p.Descricao)
                            LIMIT 50
                            OFFSET ?;", parametros.ToArray());
                }

                if (_ordemServico?.CdPessoa != 0)
                    pessoa = await _dataServicePessoa.Get(_ordemServico.CdPessoa);

                var tempProdutoList = new MvxObservableCollection<ProdutoOrdemServicoWrapper>();

                // Offset 0 starts a new list; any other offset appends to the current one, as for
                // infinite scrolling.
                if (offset == 0)
                {
                    ProdutoList = new MvxObservableCollection<ProdutoOrdemServicoWrapper>();
                }

                foreach (var prod in pList)
                {
                    // The order price is cleared on every fetched row, so it only takes effect
                    // through the chosen instances.
                    prod.PrVendaPedido = null;
                    // A product chosen earlier is shown through its existing instance, so
                    // quantity, price and discount edited before this search are kept.
                    var prodAux = ProdutoAdicionadoLista.SingleOrDefault(s => s.CdProdutoExterno == prod.CdProdutoExterno);

                    // Sums the quantity of this product on all other service orders, because the
                    // current order is excluded. The wrapper receives it, with 0 when there is no
                    // row.
                    const string condicoesQtdCompradoAntes = @"SELECT SUM(io.Quantidade) AS ColDecimal 
                                FROM ItemOrdemServico io 
                                INNER JOIN OrdemServico o ON o.CdOrdemServicoInterno = io.CdOrdemServico AND o.CdOrdemServicoInterno <> ?
                                WHERE io.CdProduto = ?";

                    if (prodAux != null)
                    {
                        // Sale type 2 uses the special price and sale type 5 the promotional
                        // price, each only when nonzero. The result becomes the reference price
                        // that DoAdicionaItens compares against.
                        if (pessoa != null && pessoa.TipoVenda == 2 && prod.PrEspecial != 0)
                        {
                            prodAux.PrVendaPedidoAdicao = prod.PrEspecial;
                        }

                        if (pessoa != null && pessoa.TipoVenda == 5 && prod.PrPromocao != 0)
                        {
                            prodAux.PrVendaPedidoAdicao = prod.PrPromocao;
                        }

                        prodAux.PrVendaPedidoDefinido = prodAux.PrVendaPedidoAdicao;
                        prodAux.ProdutoCompradoAnteriormente = false;
                        
                        var prodCompradoAntes = (await _dataService.Query<Scalar>(condicoesQtdCompradoAntes,
                                                _ordemServico.CdOrdemServicoInterno, prodAux.CdProdutoExterno)).FirstOrDefault();

                        prodAux.CdPessoaFiltro = _ordemServico?.CdPessoa ?? 0;
                        tempProdutoList.Add(
                            new ProdutoOrdemServicoWrapper(prodAux, _ordemServico, this, _dialogService, prodCompradoAntes?.ColDecimal ?? 0, NavigationService)
                        );
                    }
                    else
                    {
                        if (pessoa != null && pessoa.TipoVenda == 2 && prod.PrEspecial != 0)
                        {
                            prod.PrVendaPedidoAdicao = prod.PrEspecial;
                        }

                        if (pessoa != null && pessoa.TipoVenda == 5 && prod.PrPromocao != 0)
                        {
                            prod.PrVendaPedidoAdicao = prod.PrPromocao;
                        }

                        prod.PrVendaPedidoDefinido = prod.PrVendaPedidoAdicao;

                        var prodCompradoAntes = (await _dataService.Query<Scalar>(condicoesQtdCompradoAntes,
                                                    _ordemServico.CdOrdemServicoInterno, prod.CdProdutoExterno)).FirstOrDefault();

                        prod.CdPessoaFiltro = _ordemServico?.CdPessoa ?? 0;
                        tempProdutoList.Add(
                            new ProdutoOrdemServicoWrapper(prod, _ordemServico, this, _dialogService, prodCompradoAntes?.ColDecimal ?? 0, NavigationService)
                        );
                    }
                }

                // Checked after all per-row queries, so a superseded search drops its page instead
                // of mixing it into the current list.
                cancellationToken.ThrowIfCancellationRequested();

                ProdutoList.AddRange(tempProdutoList);
                // The total label is refreshed after each page because wrapped rows may share
                // chosen instances.
                RaisePropertyChanged(() => TotalOrdemServico);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Runs after every search, whether it succeeds or fails.
                GC.Collect();
            }
        }

        /// <summary>
        /// Returns true only when the user confirms leaving; unsaved choices are discarded.
        /// </summary>
        public override async Task<bool> PermiteSair()
        {
            var result = await _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                CancelText = "Não",
                OkText = "Sim",
                Message = "Quaisquer alterações não salvas serão perdidas.",
                Title = "Deseja sair da inclusão de produtos?"
            });

            return result;
        }

        /// <summary>
        /// Confirmation goes through the dialog service; only the positive answer's callback
        /// navigates back, without adding anything.
        /// </summary>
        public override void VoltarPressionado()
        {
            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", "Deseja voltar para a ordem de serviço?", 
                "Sim", "Não", VoltarParaPedido);
        }

        private async void VoltarParaPedido(object obj)
        {
            await Navegar(_ordemServico);
        }

        public IMvxCommand LimpaDescricaoProduto
        {
            get { return new MvxCommand<EventArgs>(DoLimpaDescricaoProduto); }
        }

        /// <summary>
        /// An empty filter goes through the same debounced path and reloads the unfiltered first
        /// page.
        /// </summary>
        public void DoLimpaDescricaoProduto(EventArgs e)
        {
            DescricaoProdutoFiltro = string.Empty;
        }

        public IMvxCommand LeitorBarrasProduto
        {
            get { return new MvxCommand(async () => { await DoLeitorBarrasProduto(); }); }
        }

        /// <summary>
        /// Opens the scanner in search mode and hands it a callback that puts the scanned product's
        /// code into the filter.
        /// </summary>
        public async Task DoLeitorBarrasProduto()
        {
            await NavigationService.Navigate<LeitorBarrasViewModel, Produto>(new Produto()
            {
                CallbackLeitorBarras = DoCallbackLeitorBarras,
                ModoPesquisa = true,
            }); ;
        }

        private void DoCallbackLeitorBarras(Produto p)
        {
            // A null product clears the filter; otherwise the code search matches it exactly and
            // lists it first.
            DescricaoProdutoFiltro = p?.Codigo;
        }

        private string _descricaoProduto;
        /// <summary>
        /// Bound to the search box. Because changes are raised only when the value differs, setting
        /// the same text again does not start a new search.
        /// </summary>
        public string DescricaoProdutoFiltro
        {
            get { return _descricaoProduto; }
            set { this.RaiseAndSetIfChanged(ref _descricaoProduto, value); }
        }
    }
}
