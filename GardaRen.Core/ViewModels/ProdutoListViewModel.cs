/*
 * Drives a product search screen. Prepare reads display flags from the first Configuracao row and
 * checks whether listed products carry groups and subgroups. It then resolves any group or
 * subgroup filter passed in, marks the screen ready and loads the first page. Typing into
 * DescricaoProdutoFiltro raises PropertyChanged, which starts a 600 ms cancellable wait in
 * FiltraProdutos; only a wait that is not cancelled copies the text into _textoPesquisa and
 * reloads. BuscarDados builds one SQL string from the text, group, subgroup and offset, fetching
 * 50 rows and replacing ProdutoList at offset 0 or appending otherwise. Commands open the barcode
 * reader and group or subgroup pickers, and the Produto given to Prepare decides where back and
 * selection navigate.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GardaRen.Core.ViewModels
{
    public class ProdutoListViewModel : BaseViewModel<Produto>,
        GardaRen.Core.Helpers.IBuscaLista
    {
        private IDataService<Produto> _dataService;
        private IDataService<Configuracao> _dataServiceConfiguracao;
        private IDialogService _dialogService;
        /// <summary>
        /// Holds the text actually searched, set only when a debounce wait in FiltraProdutos
        /// completes; DescricaoProdutoFiltro holds what is typed.
        /// </summary>
        private string _textoPesquisa;

        /// <summary>
        /// Refers to the most recent debounce wait and its token, so a newer keystroke can cancel
        /// it while it is still running.
        /// </summary>
        private System.Threading.CancellationTokenSource _taskCancellationToken;
        private System.Threading.Tasks.Task _taskPesquisa;
        /// <summary>
        /// Stays false until Prepare has loaded configuration and filters; until then BuscarDados
        /// returns false without querying, so text typed earlier finds nothing.
        /// </summary>
        private bool _iniciado;

        /// <summary>
        /// Set in Prepare and copied onto each loaded Produto as ExibirPrecoCusto.
        /// </summary>
        public bool _exibeCustoProduto;
        public bool ExibeCustoProduto
        {
            get { return _exibeCustoProduto; }
            set { RaiseAndSetIfChanged(ref _exibeCustoProduto, value); }
        }

        /// <summary>
        /// Set in Prepare and copied onto each loaded Produto as ExibirEanTrib.
        /// </summary>
        public bool _exibeEanTrib;
        public bool ExibeEanTrib
        {
            get { return _exibeEanTrib; }
            set { RaiseAndSetIfChanged(ref _exibeEanTrib, value); }
        }

        /// <summary>
        /// When true, BuscarDados splits the search text on spaces and requires every word to
        /// appear in the description; when false the whole text is matched as one substring.
        /// </summary>
        public bool _pesquisaAvancada;
        public bool PesquisaAvancada
        {
            get { return _pesquisaAvancada; }
            set { RaiseAndSetIfChanged(ref _pesquisaAvancada, value); }
        }

        public bool _exibeFornecedor;
        public bool ExibeFornecedor
        {
            get { return _exibeFornecedor; }
            set { RaiseAndSetIfChanged(ref _exibeFornecedor, value); }
        }

        /// <summary>
        /// Replaced by a new collection when BuscarDados runs with offset 0, appended to for any
        /// other offset.
        /// </summary>
        private MvxObservableCollection<ProdutoNormalWrapper> _produtoList;
        public MvxObservableCollection<ProdutoNormalWrapper> ProdutoList
        {
            get { return _produtoList; }
            set { RaiseAndSetIfChanged(ref _produtoList, value); }
        }

        public bool _possuiSubgrupo;
        public bool _possuiGrupo;

        private string _descricaoProduto;
        private GrupoProduto _grupoProduto;
        private SubgrupoProduto _subgrupoProduto;

        private Produto _objetoTela;

        public ProdutoListViewModel(IDataServiceFactory dataServiceFactory,
            IDialogService dialogService, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Produto>();
            _dataServiceConfiguracao = dataServiceFactory.CreateFactory<Configuracao>();
            _dialogService = dialogService;

            // Listening to its own PropertyChanged lets any change of DescricaoProdutoFiltro,
            // whether from binding, the barcode callback or the clear command, start a debounced
            // search.
            this.PropertyChanged += ProdutoListViewModel_PropertyChanged;
        }

        private void ProdutoListViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only this property triggers filtering; a null value is searched as empty text, which
            // lists all products.
            if ("DescricaoProdutoFiltro".Equals(e.PropertyName))
            {
                FiltraProdutos((this.DescricaoProdutoFiltro ?? string.Empty).ToCharArray());
            }
        }

        /// <summary>
        /// Being async void, callers cannot await it; base.Prepare runs only after every query and
        /// the first page load have finished.
        /// </summary>
        public override async void Prepare(Produto produto)
        {
            _objetoTela = produto;

            var listaConfiguracao = (await _dataServiceConfiguracao.Query<Configuracao>("SELECT * FROM Configuracao")).ToList();
            // Only the first Configuracao row is used; with no rows the four display flags keep
            // their default false.
            if (listaConfiguracao != null && listaConfiguracao.Count > 0)
            {
                // Cost is shown only when configuration allows it and the current seller's
                // TipoAcesso is 1.
                this.ExibeCustoProduto = listaConfiguracao.First().ExibirCustoProdutoAndroid && Helpers.Global.Vendedor.TipoAcesso == 1;
                this.ExibeFornecedor = listaConfiguracao.First().OrdemCompraTablet;
                this.ExibeEanTrib = listaConfiguracao.First().ExibirEanTribAndroid;
                this.PesquisaAvancada = listaConfiguracao.First().PesquisaProdutoAvancada;
            }

            var list = await _dataService.Query<GrupoProduto>("SELECT DISTINCT CdGrupo AS CdGrupoProduto FROM Produto WHERE (NaoListado = 0 OR NaoListado IS NULL) AND CdGrupo <> 0");
            // Needs more than one distinct non-zero group among listed products, so a single group
            // gives false, while PossuiSubgrupo below needs just one subgroup.
            this.PossuiGrupo = list.ToList().Count > 1 ? true : false;
            var list2 = await _dataService.Query<SubgrupoProduto>("SELECT DISTINCT CdSubGrupo AS CdSubgrupoProduto FROM Produto WHERE (NaoListado = 0 OR NaoListado IS NULL) AND CdSubgrupo <> 0");
            this.PossuiSubgrupo = list2.ToList().Count > 0 ? true : false;

            // A non-zero code is resolved to a GrupoProduto with its description; if no listed
            // product has that group, FirstOrDefault leaves the filter null and no group condition
            // is added.
            if (produto.CdGrupoProdutoFiltro != 0)
            {
                var retorno = await _dataService.Query<GrupoProduto>("SELECT DISTINCT CdGrupo AS CdGrupoProduto, DescricaoGrupo AS Descricao FROM Produto WHERE CdGrupo = ? AND (NaoListado = 0 OR NaoListado IS NULL) ", produto.CdGrupoProdutoFiltro);
                this.GrupoProdutoFiltro = retorno.FirstOrDefault();
            }

            if (produto.CdSubgrupoProdutoFiltro != 0)
            {
                var retorno = await _dataService.Query<SubgrupoProduto>("SELECT DISTINCT CdSubGrupo AS CdSubgrupoProduto, DescricaoSubGrupo AS Descricao FROM Produto WHERE CdSubGrupo = ? AND (NaoListado = 0 OR NaoListado IS NULL)", produto.CdSubgrupoProdutoFiltro);
                this.SubgrupoProdutoFiltro = retorno.FirstOrDefault();
            }

            // Set before the first BuscarDados so that call actually runs.
            _iniciado = true;
            await BuscarDados(0);

            base.Prepare(produto);
        }

        /// <summary>
        /// Debounces typing: a previous wait still running is cancelled, then a new task spins
        /// until 600 ms have passed, checking its token on each loop. Example: typing 'ab' then
        /// 'abc' 200 ms apart cancels the first wait, so only 'abc' is searched, about 600 ms after
        /// the last keystroke.
        /// </summary>
        public void FiltraProdutos(IEnumerable<char> text)
        {
            if (_taskPesquisa != null && _taskPesquisa.Status == TaskStatus.Running)
            {
                _taskCancellationToken.Cancel();
            }

            // The lambda captures this local source, so replacing _taskCancellationToken on a
            // later call does not change the token this wait checks.
            CancellationTokenSource taskCancellationToken = new CancellationTokenSource();
            _taskCancellationToken = taskCancellationToken;
            _taskPesquisa = new Task(() =>
            {
                var dt = DateTime.Now;

                while (dt.AddMilliseconds(600) > DateTime.Now)
                {
                    // Throwing with the task's own token ends it as Canceled rather than Faulted,
                    // which is what makes NotOnCanceled skip the continuation.
                    taskCancellationToken.Token.ThrowIfCancellationRequested();
                }
            },
            taskCancellationToken.Token, TaskCreationOptions.PreferFairness);

            _taskPesquisa.ContinueWith(t =>
            {
                // The text is snapshotted only here, so _textoPesquisa never holds an entry whose
                // wait was cancelled.
                _textoPesquisa = new string(text.ToArray());

                Task.Run(async () =>
                {
                    // Runs on the thread pool and the continuation blocks until the search
                    // finishes.
                    await BuscarDados(0);
                }).Wait();
            },
            TaskContinuationOptions.NotOnCanceled);

            _taskPesquisa.Start();
        }

        /// <summary>
        /// Returns true when a page was loaded and added, false when Prepare has not finished or
        /// any exception occurs. Placeholders starting with ':' are written into the SQL text first
        /// and substituted by string replacement before the query runs.
        /// </summary>
        public async Task<bool> BuscarDados(int offset = 0, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!_iniciado)
            {
                return false;
            }

            try
            {
                // Base condition: listed products (NaoListado 0 or null) with Situacao above 0.
                string query = "SELECT p.* FROM Produto p WHERE (p.NaoListado = 0 OR p.NaoListado IS NULL) AND p.Situacao > 0 ";

                if (!string.IsNullOrEmpty(_textoPesquisa))
                {
                    string filter = "";
                    // Line breaks are stripped only from the text used for word splitting; the
                    // code match and single-substring path still use _textoPesquisa as typed.
                    var searchText = _textoPesquisa.Replace("\n", "").Replace("\r", "");
                    if (PesquisaAvancada)
                    {
                        // Whitespace-only text adds no description condition in this mode, leaving
                        // only the code, EanTrib and barcode matches.
                        if (!String.IsNullOrWhiteSpace(searchText))
                        {
                            // Each non-blank word becomes a case-insensitive LIKE on Descricao,
                            // joined by AND inside one OR group; firstTime turns true after the
                            // first word so later words get the AND prefix. Example: 'parafuso
                            // inox' yields OR ((…'%parafuso%'…) AND (…'%inox%'…)).
                            string text = " OR (";
                            var firstTime = false;
                            foreach (var item in searchText.Split(' '))
                            {
                                if (!string.IsNullOrWhiteSpace(item))
                                {
                                    // Single quotes are doubled so a word like d'agua stays inside
                                    // the quoted SQL literal.
                                    var current = item.Replace("'", "''");
                                    if (!firstTime)
                                    {
                                        text += "(UPPER(p.Descricao) LIKE UPPER('%" + current + "%') OR LOWER(p.Descricao) LIKE LOWER('%" + current + "%'))";
                                    }
                                    else
                                    {
                                        text += " AND " + "(UPPER(p.Descricao) LIKE UPPER('%" + current + "%') OR LOWER(p.Descricao) LIKE LOWER('%" + current + "%'))";
                                    }
                                    firstTime = true;
                                }
                            }

                            filter += text + ")";
                        }
                    }
                    else
                    {
                        // The whole text, upper- and lower-cased, must appear somewhere in
                        // Descricao.
                        filter = "OR UPPER(p.Descricao) LIKE UPPER('%" + _textoPesquisa.ToUpper().Replace("'", "''") + "%') OR LOWER(p.Descricao) LIKE LOWER('%" + _textoPesquisa.ToLower().Replace("'", "''") + "%')";
                    }

                    string condicionalCodigoBarras = "";
                    // Exact barcode matching is added only when Global.LiberaCodigoBarras is set.
                    if (Helpers.Global.LiberaCodigoBarras)
                    {
                        condicionalCodigoBarras = " OR UPPER(p.CodigoBarras) = UPPER(':conteudoFiltro') ";
                    }

                    // A product matches on exact or partial code, exact EanTrib, the description
                    // filter or barcode; this whole OR group is ANDed with the base condition.
                    query += "AND ((':conteudoFiltro' IS NULL OR UPPER(p.codigo) = UPPER(':conteudoFiltro') OR UPPER(p.codigo) LIKE UPPER('%:conteudoFiltroUpper%')) OR (NOT p.EanTrib IS NULL AND UPPER(p.EanTrib) = UPPER(':conteudoFiltro')) \r\n" +
                        "                            " + filter + " " + condicionalCodigoBarras + ")";
                }

                // The group code is written in later by replacing :cdGrupoProduto.
                if (GrupoProdutoFiltro != null)
                {
                    query += "AND p.CdGrupo = :cdGrupoProduto ";
                }

                if (SubgrupoProdutoFiltro != null)
                {
                    query += "AND p.CdSubGrupo = :cdSubGrupoProduto ";
                }

                // Without text the order is by description only.
                if (string.IsNullOrEmpty(_textoPesquisa))
                {
                    query = query + "ORDER BY UPPER(p.Descricao) ";
                }
                else
                {
                    // With text, an exact code match sorts first ('0' before '1'), then by
                    // description.
                    query = query + "ORDER BY CASE WHEN UPPER(p.codigo) = UPPER(':conteudoFiltro') THEN '0' ELSE '1' END, UPPER(p.Descricao) ";
                }

                // Pages hold 50 rows and offset is a row count, so a caller wanting the second
                // page passes 50.
                query += "LIMIT 50 OFFSET :offset";

                if (!string.IsNullOrEmpty(_textoPesquisa))
                {
                    // The Upper token is replaced before plain :conteudoFiltro, because replacing
                    // the shorter token first would also hit the start of the longer one and leave
                    // 'Upper' in the query.
                    query = query.Replace(":conteudoFiltroUpper", _textoPesquisa.ToUpper().Replace("'", "''"));
                    query = query.Replace(":conteudoFiltroLower", _textoPesquisa.ToLower().Replace("'", "''"));
                    query = query.Replace(":conteudoFiltro", _textoPesquisa.Replace("'", "''"));
                }

                if (GrupoProdutoFiltro != null)
                {
                    query = query.Replace(":cdGrupoProduto", GrupoProdutoFiltro.CdGrupoProduto.ToString());
                }

                if (SubgrupoProdutoFiltro != null)
                {
                    query = query.Replace(":cdSubGrupoProduto", SubgrupoProdutoFiltro.CdSubgrupoProduto.ToString());
                }

                query = query.Replace(":offset", offset.ToString());

                var listaRetorno = await _dataService.Query<Produto>(query);
                var listaProdutos = new MvxObservableCollection<ProdutoNormalWrapper>();
                // Offset 0 starts a fresh list so a new search replaces results; other offsets add
                // to the current list.
                if (offset == 0)
                {
                    this.ProdutoList = new MvxObservableCollection<ProdutoNormalWrapper>();
                }

                // Each product gets the current display flags and is wrapped with this view model
                // and the dialog service.
                foreach (var produto in listaRetorno)
                {
                    produto.ExibirPrecoCusto = this.ExibeCustoProduto;
                    produto.ExibirEanTrib = this.ExibeEanTrib;

                    produto.ExibirEanTrib = this.ExibeEanTrib;
                    listaProdutos.Add(new ProdutoNormalWrapper(produto, this, _dialogService));
                }

                this.ProdutoList.AddRange(listaProdutos);
                return true;
            }
            catch
            {
                // The list is only replaced after the query returns, so a failing query leaves
                // ProdutoList as it was.
                return false;
            }
        }

        /// <summary>
        /// Back goes to the product-order report with the filters that came in _objetoTela when in
        /// that mode, to stock counting with an empty Produto when counting, otherwise home.
        /// </summary>
        public override void VoltarPressionado()
        {
            if (_objetoTela?.ModoPesquisaRelProdutosPedido ?? false)
            {
                var relatorioProdutoPedidoParametro = new RelatorioProdutoPedido()
                {
                    CdPessoa = _objetoTela.CdPessoaFiltro,
                    CdProduto = _objetoTela?.CdProdutoFiltro ?? 0,
                    CdFuncionario = _objetoTela.CdFuncionarioFiltro,
                    TipoAgrupamento = _objetoTela.TipoAgrupamentoFiltro,
                    OrigemFiltro = true,
                    DataInicioString = _objetoTela.DataInicioFiltro,
                    DataFimString = _objetoTela.DataFimFiltro
                };

                NavigationService.Navigate<RelatorioProdutoPedidoViewModel, RelatorioProdutoPedido>(relatorioProdutoPedidoParametro);
            }
            else if (_objetoTela?.IsContagemEstoque ?? false)
            {
                NavigationService.Navigate<ContagemEstoqueViewModel, Produto>(new Produto());
            }
            else
            {
                NavigationService.Navigate<HomeViewModel>();
            }
        }

        public IMvxCommand LeitorBarrasProduto
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    await DoLeitorBarrasProduto();
                });
            }
        }

        public async Task DoLeitorBarrasProduto()
        {
            // The callback sends a read code into DescricaoProdutoFiltro, which starts a debounced
            // search.
            var produtoParametro = new Produto { CallbackLeitorBarras = DoCallbackLeitorBarras, ModoPesquisa = true };
            await this.NavigationService.Navigate<LeitorBarrasViewModel, Produto>(produtoParametro);
        }

        private void DoCallbackLeitorBarras(Produto p)
        {
            // A null product clears the filter text.
            this.DescricaoProdutoFiltro = p?.Codigo;
        }

        public IMvxCommand BuscaGrupoProduto
        {
            get
            {
                return new MvxCommand<EventArgs>(DoBuscaGrupoProduto);
            }
        }

        /// <summary>
        /// Acts only on touch-down; the current subgroup code, if any, is passed in the Pedido sent
        /// to the group picker.
        /// </summary>
        public void DoBuscaGrupoProduto(EventArgs e)
        {
            if (e.TouchDown)
            {
                var pedidoParametro = new Pedido { ModoPesquisa = true };
                if (SubgrupoProdutoFiltro != null)
                {
                    pedidoParametro.CdSubgrupoProdutoFiltro = SubgrupoProdutoFiltro.CdSubgrupoProduto;
                }
                NavigationService.Navigate<GrupoProdutoListViewModel, Pedido>(pedidoParametro);
            }
        }

        public IMvxCommand BuscaSubgrupoProduto
        {
            get
            {
                return new MvxCommand<EventArgs>(DoBuscaSubgrupoProduto);
            }
        }

        /// <summary>
        /// Acts only on touch-down; the current group code, if any, is passed in the Pedido sent to
        /// the subgroup picker.
        /// </summary>
        public void DoBuscaSubgrupoProduto(EventArgs e)
        {
            if (e.TouchDown)
            {
                var pedidoParametro = new Pedido { ModoPesquisa = true };
                if (GrupoProdutoFiltro != null)
                {
                    pedidoParametro.CdGrupoProdutoFiltro = GrupoProdutoFiltro.CdGrupoProduto;
                }
                NavigationService.Navigate<SubgrupoProdutoListViewModel, Pedido>(pedidoParametro);
            }
        }

        public bool PossuiSubgrupo
        {
            get { return _possuiSubgrupo; }
            set { RaiseAndSetIfChanged(ref _possuiSubgrupo, value); }
        }

        public bool PossuiGrupo
        {
            get { return _possuiGrupo; }
            set { RaiseAndSetIfChanged(ref _possuiGrupo, value); }
        }

        public IMvxCommand LimpaDescricaoProduto
        {
            get
            {
                return new MvxCommand<EventArgs>(DoLimpaDescricaoProduto);
            }
        }

        /// <summary>
        /// Goes through the property so the reload happens via the debounce; if the text is already
        /// empty, RaiseAndSetIfChanged raises nothing and no search starts.
        /// </summary>
        public void DoLimpaDescricaoProduto(EventArgs e)
        {
            this.DescricaoProdutoFiltro = string.Empty;
        }

        public IMvxCommand LimpaGrupoProduto
        {
            get
            {
                return new MvxCommand<EventArgs>(DoLimpaGrupoProduto);
            }
        }

        /// <summary>
        /// Clearing the group reloads at once, without the debounce, and blocks the caller until
        /// BuscarDados finishes; with no group set nothing happens.
        /// </summary>
        public void DoLimpaGrupoProduto(EventArgs e)
        {
            if (GrupoProdutoFiltro != null)
            {
                GrupoProdutoFiltro = null;

                Task.Run(async () =>
                {
                    await BuscarDados(0);
                }).Wait();
            }
        }

        public MvxCommand<ProdutoNormalWrapper> ProdutoSelecionado
        {
            get
            {
                return new MvxCommand<ProdutoNormalWrapper>(DoProdutoSelecionado);
            }
        }

        /// <summary>
        /// In report mode the chosen product's CdProdutoExterno goes to the report; in stock-count
        /// mode the product itself is passed on. The two checks run independently, and with neither
        /// flag set selection does nothing.
        /// </summary>
        private void DoProdutoSelecionado(ProdutoNormalWrapper elemento)
        {
            if (_objetoTela?.ModoPesquisaRelProdutosPedido ?? false)
            {
                var relatorioProdutoPedidoParametro = new RelatorioProdutoPedido()
                {
                    CdPessoa = _objetoTela.CdPessoaFiltro,
                    CdProduto = elemento?.Produto?.CdProdutoExterno ?? 0,
                    CdFuncionario = _objetoTela.CdFuncionarioFiltro,
                    TipoAgrupamento = _objetoTela.TipoAgrupamentoFiltro,
                    OrigemFiltro = true,
                    DataInicioString = _objetoTela.DataInicioFiltro,
                    DataFimString = _objetoTela.DataFimFiltro
                };

                NavigationService.Navigate<RelatorioProdutoPedidoViewModel, RelatorioProdutoPedido>(relatorioProdutoPedidoParametro);
            }

            if (_objetoTela?.IsContagemEstoque ?? false)
            {
                NavigationService.Navigate<ContagemEstoqueViewModel, Produto>(elemento.Produto);
            }
        }

        public IMvxCommand LimpaSubgrupoProduto
        {
            get
            {
                return new MvxCommand<EventArgs>(DoLimpaSubgrupoProduto);
            }
        }

        /// <summary>
        /// Clearing the subgroup reloads at once and blocks until BuscarDados finishes; with no
        /// subgroup set nothing happens.
        /// </summary>
        public void DoLimpaSubgrupoProduto(EventArgs e)
        {
            if (SubgrupoProdutoFiltro != null)
            {
                this.SubgrupoProdutoFiltro = null;

                Task.Run(async () =>
                {
                    await BuscarDados(0);
                }).Wait();
            }
        }

        /// <summary>
        /// Bound to the search box; changes reach FiltraProdutos through the PropertyChanged
        /// handler.
        /// </summary>
        public string DescricaoProdutoFiltro
        {
            get { return _descricaoProduto; }
            set { RaiseAndSetIfChanged(ref _descricaoProduto, value); }
        }

        /// <summary>
        /// Read by BuscarDados to add a CdGrupo condition; set in Prepare from the incoming filter
        /// code or by clearing.
        /// </summary>
        public GrupoProduto GrupoProdutoFiltro
        {
            get { return _grupoProduto; }
            set { RaiseAndSetIfChanged(ref _grupoProduto, value); }
        }

        public SubgrupoProduto SubgrupoProdutoFiltro
        {
            get { return _subgrupoProduto; }
            set { RaiseAndSetIfChanged(ref _subgrupoProduto, value); }
        }
    }
}
