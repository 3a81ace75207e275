/*
 * Runs a product picker that adds products to a Pedido. Prepare reads the configuration and the
 * group and subgroup filters, restores any products chosen earlier from the pedido's serialized
 * list, and then loads the first page through BuscarDados. Editing DescricaoProdutoFiltro raises
 * PropertyChanged, and FiltraProdutos turns that into a search after a 600 ms pause, reloading
 * from offset 0. BuscarDados builds an SQL query from the filters, fetches 50 rows per page and
 * wraps each row. Where a row is already in ProdutoAdicionadoLista, the chosen instance is shown
 * instead, so its QuantidadePedido is kept. DoAdicionaItens turns ProdutoAdicionadoLista into
 * ItemPedido entries on the pedido and navigates back to a pager; the group and subgroup pickers
 * serialize that list into the pedido first, so Prepare can restore it when the picker returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class ProdutoListaAdicaoPedidoInternoViewModel :  BaseViewModel<Pedido>, IBuscaLista
    {
        /// <summary>
        /// Kept so that every ProdutoPedidoInternoWrapper built in BuscarDados receives the same
        /// factory.
        /// </summary>
        private IDataServiceFactory _dataServiceFactory;
        private IMvxNavigationService _navigationService;
        private IDataService<Produto> _dataService;
        private IDataService<ItemPedido> _dataServiceItemPedido;
        private IDataService<Configuracao> _dataServiceConfiguracao;
        private IDialogService _dialogService;
        private IUserDialogs _userDialogs;
        /// <summary>
        /// Set in Prepare; almost every member dereferences it, so they all depend on Prepare
        /// having reached the point where it is assigned.
        /// </summary>
        private Pedido _pedido;
        /// <summary>
        /// Source of the most recent debounce task; FiltraProdutos replaces it on every call.
        /// </summary>
        private CancellationTokenSource _taskCancellationToken;
        private Task _taskPesquisa;
        private MvvmCross.ViewModels.MvxObservableCollection<ProdutoPedidoInternoWrapper> _produtoList;
        /// <summary>
        /// The text BuscarDados actually searches for; it is written only after the debounce wait
        /// ends, so it can lag behind DescricaoProdutoFiltro.
        /// </summary>
        private string _textoPesquisa;
        /// <summary>
        /// Re-entry guard for DoAdicionaItens; it stays true while that method awaits navigation.
        /// </summary>
        private bool _inserindo;
        /// <summary>
        /// Created empty in Prepare; DoAdicionaItens reads its count only when
        /// ProdutoAdicionadoLista is empty.
        /// </summary>
        public List<ItemPedido> ItensPedidoAdicionadosDireto;
        public bool _exibeFornecedor = false;
        public bool _possuiSubgrupo = false;
        public bool _pesquisaAvancada = false;

        public bool ExibeFornecedor
        {
            get => _exibeFornecedor;
            set => this.RaiseAndSetIfChanged(ref _exibeFornecedor, value);
        }

        public bool PossuiSubgrupo
        {
            get => _possuiSubgrupo;
            set => this.RaiseAndSetIfChanged(ref _possuiSubgrupo, value);
        }

        public bool PesquisaAvancada
        {
            get => _pesquisaAvancada;
            set => this.RaiseAndSetIfChanged(ref _pesquisaAvancada, value);
        }

        /// <summary>
        /// Sums quantity × unit price × (1 − PercDescPedido/100) over the chosen products, using
        /// PrVendaPedido or PrPraticado when that is null, then subtracts the pedido's
        /// ValorDesconto and rounds to two places. Example: quantity 2, PrPraticado 10 and a 10%
        /// discount give 18; with ValorDesconto 3 the total is 15, formatted N2 in the current
        /// culture.
        /// </summary>
        public string TotalPedido => ProdutoAdicionadoLista == null
            ? "Total Pedido: R$ 0,00"
            : $"Total Pedido: R$ {Math.Round(ProdutoAdicionadoLista.Sum(s => (s.QuantidadePedido * (s.PrVendaPedido ?? s.PrPraticado)) * (1 - s.PercDescPedido / 100)) - (_pedido?.ValorDesconto ?? 0),2):N2}";

        /// <summary>
        /// Bound list of wrappers; BuscarDados replaces it at offset 0 and appends to it for later
        /// offsets.
        /// </summary>
        public MvvmCross.ViewModels.MvxObservableCollection<ProdutoPedidoInternoWrapper> ProdutoList
        {
            get => _produtoList;
            set => this.RaiseAndSetIfChanged(ref _produtoList, value);
        }

        /// <summary>
        /// Products the user has chosen; Prepare restores it from JSON or starts it empty.
        /// </summary>
        public List<Produto> ProdutoAdicionadoLista { get; set; }


        public ProdutoListaAdicaoPedidoInternoViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataServiceFactory = dataServiceFactory;
            _navigationService = navigationService;
            _dataService = dataServiceFactory.CreateFactory<Produto>();
            _dataServiceItemPedido = dataServiceFactory.CreateFactory<ItemPedido>();
            _dataServiceConfiguracao = dataServiceFactory.CreateFactory<Configuracao>();

            _dialogService = dialogService;
            _userDialogs = userDialogs;

            // Subscribes to its own PropertyChanged so that setting the filter text, whether
            // typed, cleared or scanned, starts a search.
            PropertyChanged += ProdutoListaAdicaoPedidoInternoViewModel_PropertyChanged;
        }

        private void ProdutoListaAdicaoPedidoInternoViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("DescricaoProdutoFiltro".Equals(e.PropertyName))
            {
                // A null filter becomes an empty string, which BuscarDados treats as having no
                // text filter.
                FiltraProdutos((DescricaoProdutoFiltro ?? string.Empty).ToCharArray());
            }
        }

        /// <summary>
        /// Because this is async void, the caller resumes at the first await, and _pedido and
        /// ProdutoAdicionadoLista are assigned only after the configuration and subgroup queries
        /// complete. The filters and list are set before BuscarDados so that the first query
        /// already uses them.
        /// </summary>
        public override async void Prepare(Pedido pedido)
        {
            var buscaConfiguracao = await _dataServiceConfiguracao.Query<Configuracao>("SELECT * FROM Configuracao");

            if (buscaConfiguracao != null && buscaConfiguracao.Count > 0)
            {
                // Only the first Configuracao row is used.
                this.PesquisaAvancada = buscaConfiguracao.First().PesquisaProdutoAvancada;
            }

            ExibeFornecedor = false;
            var ids = (await _dataService.Query<SubgrupoProduto>("SELECT DISTINCT CdSubGrupo AS CdSubgrupoProduto FROM Produto WHERE (NaoListado = 0 OR NaoListado IS NULL) AND CdSubgrupo <> 0")).ToList();
            // True when at least one listed product has a nonzero subgroup code.
            PossuiSubgrupo = ids.Count > 0;
            
            _pedido = pedido;
            ItensPedidoAdicionadosDireto = new List<ItemPedido>();
            _inserindo = false;

            // A code of zero means no filter. FirstOrDefault leaves the filter null when no
            // product carries the code.
            if (pedido.CdGrupoProdutoFiltro != 0)
            {
                var grupos = await _dataService.Query<GrupoProduto>("SELECT DISTINCT CdGrupo AS CdGrupoProduto, DescricaoGrupo AS Descricao FROM Produto WHERE CdGrupo = ?", pedido.CdGrupoProdutoFiltro);
                this.GrupoProdutoFiltro = grupos.FirstOrDefault();
            }

            if (pedido.CdSubgrupoProdutoFiltro != 0)
            {
                var subgrupos = await _dataService.Query<SubgrupoProduto>("SELECT DISTINCT CdSubGrupo AS CdSubgrupoProduto, DescricaoSubGrupo AS Descricao FROM Produto WHERE CdSubGrupo = ?", pedido.CdSubgrupoProdutoFiltro);
                this.SubgrupoProdutoFiltro = subgrupos.FirstOrDefault();
            }

            // The list serialized by DoBuscaGrupoProduto or DoBuscaSubgrupoProduto is restored
            // here and then cleared, so a later Prepare does not restore it again.
            if (!string.IsNullOrWhiteSpace(_pedido.SerializedProdutoList))
            {
                ProdutoAdicionadoLista = Mvx.Resolve<IMvxJsonConverter>().DeserializeObject<List<Produto>>(_pedido.SerializedProdutoList);
                _pedido.SerializedProdutoList = null;
            }
            else
            {
                ProdutoAdicionadoLista = new List<Produto>();
            }
            await BuscarDados(0);
            base.Prepare(pedido);

        }

        /// <summary>
        /// Debounces typing. Each call cancels a predecessor that is still waiting and starts a new
        /// 600 ms wait, and the continuation marked NotOnCanceled searches only if its own wait was
        /// not cancelled. Example: keys 200 ms apart cancel each earlier wait, and one search runs
        /// 600 ms after the last key. A predecessor whose wait has already finished is not
        /// cancelled, so its search still runs.
        /// </summary>
        public void FiltraProdutos(IEnumerable<char> text)
        {

            if (_taskPesquisa != null && _taskPesquisa.Status == TaskStatus.Running)
            {
                _taskCancellationToken.Cancel();
            };

            var tkSrc = new CancellationTokenSource();
            // The lambdas capture the local tkSrc, so each task checks its own source even after
            // the field has been replaced.
            _taskCancellationToken = tkSrc;

            _taskPesquisa = new Task(() =>
            {
                var dateTime = System.DateTime.Now;

                // Polls cancellation until 600 ms have passed; a cancellation throws with the
                // task's own token, which puts the task in the Canceled state and skips the
                // continuation.
                while (dateTime.AddMilliseconds(600) > System.DateTime.Now)
                {
                    tkSrc.Token.ThrowIfCancellationRequested();
                }
            }, tkSrc.Token, TaskCreationOptions.PreferFairness);

            _taskPesquisa.ContinueWith((t) =>
            {
                // The character sequence becomes a string only once the wait has succeeded.
                _textoPesquisa = new string(text.ToArray());

                var task = Task.Run(async () =>
                {
                    await BuscarDados(0);
                });
                // The continuation thread blocks until the reload from offset 0 finishes.
                task.Wait();
            }, TaskContinuationOptions.NotOnCanceled);

            _taskPesquisa.Start();
        }

        /// <summary>
        /// Each read creates a new command instance.
        /// </summary>
        public MvxCommand AdicionaItens => new MvxCommand(DoAdicionaItens);

        private async void DoAdicionaItens()
        {
            // Stops with an alert only when ProdutoAdicionadoLista and
            // ItensPedidoAdicionadosDireto are both empty.
            if (ProdutoAdicionadoLista == null || ProdutoAdicionadoLista.Count == 0) {
                if (ItensPedidoAdicionadosDireto.Count == 0)
                {
                    _dialogService.Alert("Nenhum item da lista teve alguma quantidade adicionada", "Não é possível adicionar", "Ok");
                    return;
                }
            }

            if (_inserindo)
                return;

            _inserindo = true;

            _userDialogs.Loading("Aguarde, inserindo");

            var itensPedido = new MvvmCross.ViewModels.MvxObservableCollection<ItemPedido>();

            // Each chosen product becomes one ItemPedido priced at PrPraticado, with Saldo
            // starting equal to the quantity and attributed to Global.Vendedor.
            foreach (var item in ProdutoAdicionadoLista)
            {
                var itemPedido = new ItemPedido
                {
                    CdPedido = _pedido.CdPedidoInterno,
                    CdProduto = item.CdProdutoExterno,
                    Produto = item,
                    PrUnitario = item.PrPraticado,
                    Quantidade = item.QuantidadePedido,
                    Saldo = item.QuantidadePedido,
                    Observacao = item.ObservacaoItemAdicao,
                    CdFuncionario = Global.Vendedor.CdFuncionario
                };

                itensPedido.Add(itemPedido);
            }


            foreach (var item in itensPedido)
            {
                _pedido.ItemPedidoList.Add(item);
            }

            // Global receives a separate list copied from the pedido's items after the additions.
            Global.ItensPedido = _pedido.ItemPedidoList.ToList();

            _pedido.SerializedProdutoList = null;

            // Which pager is opened depends on Global.TipoPedido.
            if (Global.TipoPedido == TipoPedido.PedidoInterno)
            {
                
                await NavigationService.Navigate<PedidoInternoPagerViewModel, Pedido>(_pedido);
            }
            else
            {
                await NavigationService.Navigate<PedidoPagerViewModel, Pedido>(_pedido);
            }

            _pedido.RaisePropertyChanged("ValorComanda");

            _inserindo = false;

            _userDialogs.Loading().Hide();
            // The filter codes are reset so that the next Prepare for this pedido starts
            // unfiltered.
            _pedido.CdGrupoProdutoFiltro = 0;
            _pedido.CdSubgrupoProdutoFiltro = 0;
        }

        /// <summary>
        /// Loads one page of 50 products starting at offset, merges it into ProdutoList and
        /// refreshes TotalPedido. Any exception is swallowed and reported as false.
        /// </summary>
        public async Task<bool> BuscarDados(int offset, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {


                List<Produto> produtos = null;

                var vgrupo = "";

                if (GrupoProdutoFiltro != null)
                {
                    // Group and subgroup codes are written into the SQL as extra AND conditions,
                    // placed after the fixed WHERE terms.
                    vgrupo = $" AND p.CdGrupo = {GrupoProdutoFiltro.CdGrupoProduto} ";
                }

                var vsubgrupo = "";

                if (SubgrupoProdutoFiltro != null)
                {
                    vsubgrupo = $" AND p.CdSubGrupo = {SubgrupoProdutoFiltro.CdSubgrupoProduto} ";
                }


                if (string.IsNullOrEmpty(_textoPesquisa))
                {
                    // Without search text, products are ordered by uppercase description.
                    // ProdutoCompradoAnteriormente is true when any Pedido of this pedido's
                    // CdPessoa holds the product, and ExibirBotaoInserir is true when the product
                    // has ModoPreparo or Acompanhamento rows.
                    produtos = await _dataService.Query<Produto>(
                            $@"SELECT p.*, q.CdProduto IS NOT NULL AS ProdutoCompradoAnteriormente, 
                                	((SELECT COUNT(*) > 0 FROM ModoPreparo mp WHERE mp.CdProdutoExterno = p.CdProdutoExterno) 
     	                                OR (SELECT COUNT(*) > 0 FROM Acompanhamento ac WHERE ac.CdProdutoExterno = p.CdProdutoExterno)) AS ExibirBotaoInserir
                            FROM Produto p
                            LEFT JOIN (
                                    SELECT DISTINCT it.CdProduto FROM Pedido pe 
                                    INNER JOIN ItemPedido it ON pe.CdPessoa = ? AND pe.CdPedidoInterno = it.CdPedido
                            ) q ON q.CdProduto = p.CdProdutoExterno
                            WHERE p.Situacao > 0 AND p.NaoListado = 0 {vgrupo}{vsubgrupo}ORDER BY UPPER(p.Descricao)
                            LIMIT 50
                            OFFSET ?;",
                            _pedido.CdPessoa,
                            offset);
                }
                else
                {
                    var condicaoPesquisaDescricao = "";
                    // texto1 drops line breaks for the word split, and textoPesquisaSql doubles
                    // single quotes so the text can sit inside SQL string literals.
                    var texto1 = _textoPesquisa.Replace("\n", "").Replace("\r", "");
                    var textoPesquisaSql = _textoPesquisa.Replace("'", "''");
                    // In advanced mode every space-separated word has to appear in the
                    // description. Example: "arroz 5kg" yields two LIKE groups joined by AND. Runs
                    // of spaces produce blank parts, which are skipped.
                    if (this.PesquisaAvancada)
                    {
                        if (!string.IsNullOrWhiteSpace(texto1))
                        {
                            var condicaoTemp = "";
                            var vazio = false;


                            foreach (var textoPesquisa in texto1.Split(' '))
                            {
                                if (!string.IsNullOrWhiteSpace(textoPesquisa))
                                {
                                    var textoPesquisaTrat = textoPesquisa.Replace("'", "''");

                                    // vazio records that a first term has been written, so every
                                    // later term gets an AND prefix.
                                    if (!vazio)
                                        condicaoTemp += $"(UPPER(p.Descricao) LIKE UPPER('%{textoPesquisaTrat}%') OR LOWER(p.Descricao) LIKE LOWER('%{textoPesquisaTrat}%'))";
                                    else
                                        condicaoTemp += $" AND (UPPER(p.Descricao) LIKE UPPER('%{textoPesquisaTrat}%') OR LOWER(p.Descricao) LIKE LOWER('%{textoPesquisaTrat}%'))";
                                    vazio = true;
                                }
                            }

                            condicaoPesquisaDescricao += condicaoTemp;
                        }
                    }
                    else
                    {
                        // In simple mode the whole text is matched as a single substring of the
                        // description.
                        condicaoPesquisaDescricao = $"UPPER(p.Descricao) LIKE UPPER('%{textoPesquisaSql.ToUpper()}%') OR LOWER(p.Descricao) LIKE LOWER('%{textoPesquisaSql.ToLower()}%')";
                    }


                    // Besides the description, a row matches on exact uppercase Codigo, a Codigo
                    // substring or exact EanTrib, and exact Codigo matches sort first. The
                    // positional arguments follow the order of the ? marks: CdPessoa, uppercase
                    // text, EanTrib text, ORDER BY text, offset.
                    produtos = await _dataService.Query<Produto>(
                        $@"SELECT p.*, q.CdProduto IS NOT NULL AS ProdutoCompradoAnteriormente, 
                                	((SELECT COUNT(*) > 0 FROM ModoPreparo mp WHERE mp.CdProdutoExterno = p.CdProdutoExterno) 
     	                                OR (SELECT COUNT(*) > 0 FROM Acompanhamento ac WHERE ac.CdProdutoExterno = p.CdProdutoExterno)) AS ExibirBotaoInserir
                            FROM Produto p
                            LEFT JOIN (
                                    SELECT DISTINCT it.CdProduto FROM Pedido pe 
                                    INNER JOIN ItemPedido it ON pe.CdPessoa = ? AND pe.CdPedidoInterno = it.CdPedido
                            ) q ON q.CdProduto = p.CdProdutoExterno
                            WHERE p.Situacao > 0 AND p.NaoListado = 0 {vgrupo}{vsubgrupo} AND ({condicaoPesquisaDescricao} OR (UPPER(p.Codigo) = ? OR UPPER(p.codigo) LIKE UPPER('%{textoPesquisaSql.ToUpper()}%')) OR (NOT p.EanTrib IS NULL AND UPPER(p.EanTrib) = UPPER(?)))
                            ORDER BY CASE WHEN UPPER(p.codigo) = UPPER(?) THEN '0' ELSE '1' END, UPPER(p.Descricao)
                            LIMIT 50
                            OFFSET ?;",
                        _pedido.CdPessoa,
                        _textoPesquisa.ToUpper(),
                        _textoPesquisa,
                        _textoPesquisa,
                        offset);
                }

                var ProdutoWrapperNovaLista = new MvvmCross.ViewModels.MvxObservableCollection<ProdutoPedidoInternoWrapper>();

                // Offset 0 starts a new list; any other offset appends to it, which is how later
                // pages are added.
                if (offset == 0)
                    ProdutoList = new MvvmCross.ViewModels.MvxObservableCollection<ProdutoPedidoInternoWrapper>();


                foreach (var prod in produtos)
                {
                    // Resets PrVendaPedido on the freshly queried row, so that TotalPedido falls
                    // back to PrPraticado for it.
                    prod.PrVendaPedido = null;

                    // SingleOrDefault throws when two chosen products share a CdProdutoExterno;
                    // the catch then turns that into false.
                    var produtoComprado = ProdutoAdicionadoLista.SingleOrDefault(s => s.CdProdutoExterno == prod.CdProdutoExterno);

                    if (produtoComprado != null)
                    {
                        produtoComprado.ProdutoCompradoAnteriormente = true;
                        // The chosen instance is wrapped instead of the queried row, so the
                        // quantity already entered stays visible.
                        ProdutoWrapperNovaLista.Add(new ProdutoPedidoInternoWrapper(produtoComprado, this, _pedido, _dialogService, _dataServiceFactory, _navigationService));
                    }
                    else
                    {
                        ProdutoWrapperNovaLista.Add(new ProdutoPedidoInternoWrapper(prod, this, _pedido, _dialogService, _dataServiceFactory, _navigationService));

                    }

                    // Set on the queried row: the total quantity of the pedido's existing items
                    // for the same product.
                    prod.QuantidadePedidoItensIguais = _pedido.ItemPedidoList.Where(w => w.Produto.CdProdutoExterno == prod.CdProdutoExterno)
                                                                                .Sum(s => s.Quantidade);
                }

                ProdutoList.AddRange(ProdutoWrapperNovaLista);
                // Raised after every load because wrappers may have replaced rows that TotalPedido
                // sums.
                this.RaisePropertyChanged(() => TotalPedido);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override void VoltarPressionado()
        {
            // Shows a confirmation and passes VoltarParaPedido as the dialog's callback.
            _dialogService.Alert(
                "Quaisquer alterações não salvas serão perdidas.",
                "Deseja voltar para o pedido?",
                "Sim",
                "Não",
                VoltarParaPedido
                );
        }

        public override async Task<bool> PermiteSair()
        {
            // A pedido with an external or internal code but no items blocks leaving; otherwise
            // the user's answer to the confirmation decides.
            if (_pedido.CdPedidoExterno > 0 || _pedido.CdPedidoInterno > 0)
            {
                if (_pedido.ItemPedidoList == null || _pedido.ItemPedidoList.Count == 0)
                {
                    _dialogService.Alert(
                   "O pedido não possui itens.\nAdicione itens ao pedido ou exclua o pedido para continuar.",
                   "Não é possível sair",
                   "Ok");
                    return false;
                }
            }

            return await _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                CancelText = "Não",
                OkText = "Sim",
                Message = "Quaisquer alterações não salvas serão perdidas.",
                Title = "Deseja sair da inclusão de produtos?"
            });
        }


        /// <summary>
        /// Returns to the pager chosen by TipoPedido without adding items, and drops any serialized
        /// product list.
        /// </summary>
        private void VoltarParaPedido(object obj)
        {
            _pedido.SerializedProdutoList = null;

            if (Global.TipoPedido == TipoPedido.PedidoInterno)
            {
                
                 NavigationService.Navigate<PedidoInternoPagerViewModel, Pedido>(_pedido);
            }
            else
            {
                NavigationService.Navigate<PedidoPagerViewModel, Pedido>(_pedido);
            }

                
        }

        public IMvxCommand BuscaGrupoProduto => new MvxCommand<EventArgs>(DoBuscaGrupoProduto);

        public void DoBuscaGrupoProduto(EventArgs e)
        {
            // Acts only on the touch-down event. The chosen products are serialized into the
            // pedido so that Prepare can restore them after the group picker, and ModoPesquisa is
            // false during the Navigate call and true afterwards.
            if (e.TouchDown)
            {
                _pedido.ModoPesquisa = false;
                _pedido.SerializedProdutoList = Mvx.Resolve<IMvxJsonConverter>().SerializeObject(ProdutoAdicionadoLista);
                NavigationService.Navigate<GrupoProdutoListViewModel, Pedido>(_pedido);
                _pedido.ModoPesquisa = true;
            }
        }

        public IMvxCommand LimpaDescricaoProduto => new MvxCommand<EventArgs>(DoLimpaDescricaoProduto);

        public void DoLimpaDescricaoProduto(EventArgs e)
        {
            // Clearing the text raises PropertyChanged, which runs the debounced search with no
            // text filter.
            DescricaoProdutoFiltro = string.Empty;
        }

        public IMvxCommand LimpaGrupoProduto => new MvxCommand<EventArgs>(DoLimpaGrupoProduto);

        public void DoLimpaGrupoProduto(EventArgs e)
        {
            // Does nothing when no group filter is set. Otherwise it clears the filter and the
            // pedido's code, then blocks until the reload from offset 0 finishes.
            if (GrupoProdutoFiltro != null)
            {
                GrupoProdutoFiltro = null;

                if (_pedido != null)
                {
                    _pedido.CdGrupoProdutoFiltro = 0;
                }

                var task = Task.Run(async () =>
                {
                    return await BuscarDados(0);
                });

                task.Wait();
            }
        }

        public string DescricaoProdutoFiltro
        {
            get => _descricaoProduto;
            set => this.RaiseAndSetIfChanged(ref _descricaoProduto, value);
        }
        public GrupoProduto GrupoProdutoFiltro
        {
            get => _grupoProduto;
            set => this.RaiseAndSetIfChanged(ref _grupoProduto, value);
        }

        public IMvxCommand BuscaSubgrupoProduto => new MvxCommand<EventArgs>(DoBuscaSubgrupoProduto);

        public void DoBuscaSubgrupoProduto(EventArgs e)
        {
            // Same sequence as DoBuscaGrupoProduto, but it opens the subgroup picker.
            if (e.TouchDown)
            {
                _pedido.ModoPesquisa = false;
                _pedido.SerializedProdutoList = Mvx.Resolve<IMvxJsonConverter>().SerializeObject(ProdutoAdicionadoLista);
                NavigationService.Navigate<SubgrupoProdutoListViewModel, Pedido>(_pedido);
                _pedido.ModoPesquisa = true;
            }
        }

        public IMvxCommand LimpaSubgrupoProduto => new MvxCommand<EventArgs>(DoLimpaSubgrupoProduto);

        public void DoLimpaSubgrupoProduto(EventArgs e)
        {
            // Same as DoLimpaGrupoProduto, but for the subgroup filter and its code.
            if (SubgrupoProdutoFiltro != null)
            {
                SubgrupoProdutoFiltro = null;

                if (_pedido != null)
                {
                    _pedido.CdSubgrupoProdutoFiltro = 0;
                }

                var task = Task.Run(async () =>
                {
                    return await BuscarDados(0);
                });

                task.Wait();
            }
        }

        public SubgrupoProduto SubgrupoProdutoFiltro
        {
            get => _subgrupoProduto;
            set => this.RaiseAndSetIfChanged(ref _subgrupoProduto, value);
        }

        public IMvxCommand LeitorBarrasProduto => new MvxCommand(async () => await DoLeitorBarrasProduto());

        public async Task DoLeitorBarrasProduto()
        {
            // Opens the barcode reader with a Produto that carries DoCallbackLeitorBarras as its
            // callback.
            await NavigationService.Navigate<LeitorBarrasViewModel, Produto>(
                new Produto
                {
                    CallbackLeitorBarras = DoCallbackLeitorBarras,
                    ModoPesquisa = true
                });
        }

        /// <summary>
        /// Backing fields for the filter properties; all of them start as null.
        /// </summary>
        GrupoProduto _grupoProduto = null;
        SubgrupoProduto _subgrupoProduto = null;
        private string _descricaoProduto;

        private void DoCallbackLeitorBarras(Produto p)
        {
            // The scanned Codigo goes into the filter text, which starts the debounced search; a
            // null product leaves the filter null, and that is searched as empty.
            DescricaoProdutoFiltro = p?.Codigo;
        }
    }

}
