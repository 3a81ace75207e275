/*
 * Lists people (Pessoa records) from local data services, filtered by search text, neighborhood
 * text, city and the logged-in seller's restrictions, then hands the chosen person to whichever
 * workflow opened the screen. Prepare copies mode flags from the incoming Pedido, loads the
 * optional city, the seller's restriction flags and the configuration, marks the model as started,
 * and runs the first query. Edits to either search text go through PropertyChanged to
 * FiltraPessoas, which waits about 600 ms, can be cancelled, and then calls BuscarDados(0).
 * BuscarDados builds the SQL, loads 50 rows per page and either replaces or extends PessoaList.
 * Selection and back handling test the mode flags in a fixed order, and the first true flag
 * decides where navigation goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    /// <summary>
    /// The Pedido given to Prepare is kept as _pedido and carries state between screens: mode flags
    /// are read from it, and a selection writes the person back into it, or into its OrdemServico,
    /// Visita or Veiculo, before navigating on.
    /// </summary>
    public class PessoaListViewModel : BaseViewModel<Pedido>, IBuscaLista
    {
        /// <summary>
        /// Each data service below is created once per entity type by the factory in the
        /// constructor.
        /// </summary>
        IDataService<Pessoa> _dataService;
        IDataService<Cidade> _dataServiceCidade;
        IDataService<Funcionario> _dataServiceFuncionario;
        IDataService<Configuracao> _dataServiceConfiguracao;
        IDataService<Veiculo> _dataServiceVeiculo;
        readonly IMvxNavigationService _navigationService;
        string _textoPesquisa;
        string _textoPesquisaBairro;

        IDialogService _dialogService;
        IAbreUrlService _abreUrlService;

        /// <summary>
        /// Holds the latest delay task and its token source. FiltraPessoas replaces both on every
        /// call, so only the newest search can still be cancelled.
        /// </summary>
        CancellationTokenSource _taskCancellationToken;
        Task _taskPesquisa;

        Pedido _pedido;
        Configuracao _config;

        public string TextoPesquisa
        {
            get => _textoPesquisa;
            set => this.RaiseAndSetIfChanged(ref _textoPesquisa, value);
        }

        public string TextoPesquisaBairro
        {
            get => _textoPesquisaBairro;
            set => this.RaiseAndSetIfChanged(ref _textoPesquisaBairro, value);
        }

        /// <summary>
        /// These flags are copied from the Pedido in Prepare. DoAbreInclusaoPessoaSelecionada and
        /// VoltarPressionado each test them in their own fixed order, so when several are true the
        /// earliest one in that order wins.
        /// </summary>
        public bool ModoPesquisa { get; set; }
        public bool ModoPesquisaVisita { get; set; }
        public bool ModoPesquisaVisitaLista { get; set; }
        public bool ModoPesquisaComissao { get; set; }
        public bool ModoPesquisaContas { get; set; }
        /// <summary>
        /// Only Prepare sets this flag, which is why its setter is private.
        /// </summary>
        public bool ModoPesquisaRelProdutosPedido { get; private set; }
        public bool ModoPesquisaVeiculo { get; set; }
        public bool ModoPesquisaOrdemServico { get; set; }
        public bool ModoPesquisaFornecedorOC { get; set; }

        /// <summary>
        /// Replaced by a new collection when a query starts at offset 0, and appended to for later
        /// pages.
        /// </summary>
        MvxObservableCollection<Pessoa> _pessoaList;
        public MvxObservableCollection<Pessoa> PessoaList
        {
            get => _pessoaList;
            set => this.RaiseAndSetIfChanged(ref _pessoaList, value);
        }

        /// <summary>
        /// When set, it limits queries to this city and is passed on to person screens as
        /// CdCidadePesquisa. Changing it does not start a search by itself; DoLimpaCidade requeries
        /// explicitly.
        /// </summary>
        Cidade _cidade;
        public Cidade Cidade
        {
            get => _cidade;
            set => this.RaiseAndSetIfChanged(ref _cidade, value);
        }

        public PessoaListViewModel(IDataServiceFactory dataServiceFactory,
                                   IDialogService dialogService,
                                   IMvxNavigationService navigationService,
                                   IAbreUrlService abreUrlService) : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Pessoa>();
            _dataServiceCidade = dataServiceFactory.CreateFactory<Cidade>();
            _dataServiceFuncionario = dataServiceFactory.CreateFactory<Funcionario>();
            _dataServiceConfiguracao = dataServiceFactory.CreateFactory<Configuracao>();
            _dataServiceVeiculo = dataServiceFactory.CreateFactory<Veiculo>();

            _navigationService = navigationService;

            _dialogService = dialogService;
            _abreUrlService = abreUrlService;

            // Subscribing here makes every change to the search texts start a debounced search.
            PropertyChanged += PessoaListViewModel_PropertyChanged;
        }

        private void PessoaListViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the two text properties trigger a search. Changes to Cidade or to the mode
            // flags are ignored by this handler.
            if (e.PropertyName == nameof(TextoPesquisa)
                || e.PropertyName == nameof(TextoPesquisaBairro))
            {
                FiltraPessoas();
            }
        }

        /// <summary>
        /// Debounces searches. Each call cancels a still-running delay, starts a new 600 ms delay,
        /// and queries only if that delay finishes without being cancelled.
        /// </summary>
        public void FiltraPessoas()
        {
            // A previous delay is cancelled only while its status is Running. A delay that has
            // already completed has already queued its own query.
            if (_taskPesquisa != null && _taskPesquisa.Status == TaskStatus.Running)
            {
                _taskCancellationToken.Cancel();
            }

            // The local copy is captured by the lambda, so this task keeps checking its own token
            // even after the field points to a newer source.
            var taskCancellationToken = new CancellationTokenSource();

            _taskCancellationToken = taskCancellationToken;

            // The task is created cold so the continuation can be attached before Start.
            _taskPesquisa = new Task(() =>
            {
                // Spins until 600 ms after the start time and checks for cancellation on every
                // pass. For example, typing three letters 200 ms apart cancels the first two
                // delays, so only the last one reaches BuscarDados.
                var dateEnd = DateTime.Now;

                while (dateEnd.AddMilliseconds(600) > DateTime.Now)
                {
                    // Throwing with the task's own token puts the task in the Canceled state, and
                    // that is what NotOnCanceled below checks.
                    taskCancellationToken.Token.ThrowIfCancellationRequested();
                }
            }, taskCancellationToken.Token, TaskCreationOptions.PreferFairness);

            // Runs only when the delay ends normally. The query starts on the thread pool and is
            // not awaited, so its bool result is not observed here.
            _taskPesquisa.ContinueWith((t) =>
            {
                Task.Run(async () =>
                {
                    await BuscarDados(0);
                });
            }, TaskContinuationOptions.NotOnCanceled);

            _taskPesquisa.Start();
        }

        /// <summary>
        /// Blocks BuscarDados until Prepare has loaded the restriction flags and the configuration.
        /// Searches fired earlier return false without querying.
        /// </summary>
        bool _iniciado;
        /// <summary>
        /// Both restriction flags come from the current seller's Funcionario record and stay false
        /// when no record is found.
        /// </summary>
        bool _consultaRestritaVendedor;
        bool _consultaRestritaRegiao;

        /// <summary>
        /// Runs as async void, so the caller does not wait for it. Every await below finishes
        /// before _iniciado is set and the first query runs.
        /// </summary>
        public async override void Prepare(Pedido pedido)
        {
            _pedido = pedido;
            ModoPesquisa = _pedido.ModoPesquisa;
            ModoPesquisaVisita = _pedido.ModoPesquisaVisita;
            ModoPesquisaVisitaLista = _pedido.ModoPesquisaVisitaLista;
            ModoPesquisaComissao = _pedido.ModoPesquisaComissao;
            ModoPesquisaContas = _pedido.ModoPesquisaContas;
            ModoPesquisaRelProdutosPedido = _pedido.ModoPesquisaRelProdutosPedido;
            ModoPesquisaVeiculo = _pedido.ModoPesquisaVeiculo;
            ModoPesquisaOrdemServico = _pedido.ModoPesquisaOrdemServico;
            ModoPesquisaFornecedorOC = _pedido.ModoPesquisaFornecedorOC;

            // Only non-blank text is prefilled. Setting TextoPesquisa also starts a debounced
            // search through the PropertyChanged handler.
            if (!string.IsNullOrWhiteSpace(_pedido.DescricaoPesquisaPessoa))
            {
                TextoPesquisa = _pedido.DescricaoPesquisaPessoa;
            }

            // A city code of zero or less means no city filter.
            if (_pedido.CdCidadePesquisaPessoa > 0)
            {
                Cidade = await _dataServiceCidade.Get(_pedido.CdCidadePesquisaPessoa);
            }

            var funcionario = await _dataServiceFuncionario.Get(Global.CdVendedor);
            if (funcionario != null)
            {
                _consultaRestritaVendedor = funcionario.ConsultaRestritaVendedor;
                _consultaRestritaRegiao = funcionario.ConsultaRestritaRegiao;
            }

            // Only the first configuration row is used. When there is none, _config stays null and
            // BuscarDados takes its stricter branches without customers that lack a seller or
            // region.
            var listconfig = await _dataServiceConfiguracao.Get<Configuracao>();
            if (listconfig != null && listconfig.Count > 0)
            {
                _config = listconfig.First();
            }

            // Set only after the restrictions and config are loaded, so the first query already
            // includes them.
            _iniciado = true;

            // This first load starts at offset 0 and creates PessoaList, which later pages need
            // before they can append.
            await BuscarDados(0);

            // The base Prepare runs only after the initial query has completed.
            base.Prepare(pedido);
        }

        /// <summary>
        /// A new command is created each time this property is read.
        /// </summary>
        public MvxCommand AbreInclusaoPessoa => new MvxCommand(DoAbreInclusaoPessoa);

        private void DoAbreInclusaoPessoa()
        {
            // The new Pessoa carries the mode flags, the Pedido and the Visita, so the person
            // screen gets the same context as this list.
            var pessoa = new Pessoa
            {
                ModoPesquisa = ModoPesquisa,
                ModoPesquisaVisita = ModoPesquisaVisita,
                ModoPesquisaNfe = _pedido.ModoPesquisaNfe,
                ModoPesquisaVeiculo = _pedido.ModoPesquisaVeiculo,
                ModoPesquisaOrdemServico = _pedido.ModoPesquisaOrdemServico,
                ModoPesquisaFornecedorOC = _pedido.ModoPesquisaFornecedorOC,
                Pedido = _pedido,
                Visita = _pedido.Visita,
            };

            if (Cidade != null)
            {
                pessoa.CdCidadePesquisa = Cidade.CdCidade;
            }

            NavigationService.Navigate<PessoaViewModel, Pessoa>(pessoa);
        }

        public MvxCommand<Pessoa> AbreInclusaoPessoaSelecionada => new MvxCommand<Pessoa>(DoAbreInclusaoPessoaSelecionada);

        /// <summary>
        /// Routes the chosen person by mode in this order: commission, accounts, product report,
        /// order search, service order, visit (only when a Visita exists), vehicle, visit list,
        /// supplier purchase order. If no mode matches, the person is opened for editing.
        /// </summary>
        private async void DoAbreInclusaoPessoaSelecionada(Pessoa elemento)
        {
            if (ModoPesquisaComissao)
            {
                // The commission list is filtered by the person's internal code and the date range
                // stored on the Pedido.
                var movComissao = new MovComissao()
                {
                    CdPessoa = elemento.CdPessoaInterno,
                    OrigemFiltro = true,
                    DataInicioString = _pedido.DataInicioString,
                    DataFimString = _pedido.DataFimString
                };

                await NavigationService.Navigate<ComissaoListViewModel, MovComissao>(movComissao);
                return;
            }

            if (ModoPesquisaContas)
            {
                var movCPR = new MovCpr()
                {
                    CdPessoa = elemento.CdPessoaInterno,
                    OrigemFiltro = true,
                    DataInicioString = _pedido.DataInicioString,
                    DataFimString = _pedido.DataFimString
                };

                await NavigationService.Navigate<MovContasListViewModel, MovCpr>(movCPR);
                return;
            }

            if (ModoPesquisaRelProdutosPedido)
            {
                var rel = new RelatorioProdutoPedido
                {
                    CdPessoa = elemento.CdPessoaInterno,
                    OrigemFiltro = true,
                    DataInicioString = _pedido.DataInicioString,
                    DataFimString = _pedido.DataFimString,
                    CdProduto = _pedido.CdProdutoFiltro,
                    CdFuncionario = _pedido.CdFuncionarioFiltro,
                    TipoAgrupamento = _pedido.TipoAgrupamentoFiltro
                };

                await NavigationService.Navigate<RelatorioProdutoPedidoViewModel, RelatorioProdutoPedido>(rel);
                return;
            }

            if (ModoPesquisa)
            {
                // A transport-company pick applies only on web with TipoBusca "T"; every other
                // case sets the order's customer.
                if (_pedido.TipoBusca == "T"
                    && Global.IsWeb)
                {
                    _pedido.Transportadora = elemento;
                    _pedido.CdTransportadora = elemento.CdPessoaInterno;
                }
                else
                {
                    // The comparison is by reference. Re-selecting the same object keeps
                    // ObsClienteJaInformada, but any other instance resets it to false, even one
                    // that holds the same data.
                    if (!ReferenceEquals(_pedido.Pessoa, elemento))
                        _pedido.ObsClienteJaInformada = false;

                    _pedido.Pessoa = elemento;
                    _pedido.CdPessoa = elemento.CdPessoaInterno;

                    // The payment condition is copied only when the order has none and the person
                    // has one. For example, order 0 and person 5 give 5, while order 3 stays 3.
                    if (_pedido.CdCondicaoPagamento == 0
                    && elemento.CdCondicao > 0)
                    {
                        _pedido.CdCondicaoPagamento = elemento.CdCondicao;
                    }
                }

                await Navegar(_pedido);
                return;
            }

            if (ModoPesquisaOrdemServico)
            {
                _pedido.OrdemServico.Pessoa = elemento;
                _pedido.OrdemServico.CdPessoa = elemento.CdPessoaInterno;

                if (_pedido.OrdemServico.CdCondicaoPagamento == 0
                    && elemento.CdCondicao > 0)
                {
                    _pedido.OrdemServico.CdCondicaoPagamento = elemento.CdCondicao;
                }

                // The vehicle lookup runs only when service orders use vehicles and vehicle lookup
                // is enabled.
                if (!Global.SemVeiculoOs
                    && Global.BuscarVeiculoOs)
                {
                    // A vehicle matches on either the person's external or internal code.
                    var listVeiculos = await _dataServiceVeiculo.Query<Veiculo>("SELECT v.* FROM Veiculo v WHERE v.CdPessoaExterno = ? OR v.CdPessoaInterno = ?;", elemento.CdPessoaExterno, elemento.CdPessoaInterno);

                    if (listVeiculos != null)
                    {
                        // With exactly one vehicle it is assigned directly. With several, a picker
                        // screen returns the choice, and a null result leaves the vehicle
                        // unchanged. With none, nothing is assigned.
                        if (listVeiculos.Count == 1)
                        {
                            _pedido.OrdemServico.Veiculo = listVeiculos.First();
                            _pedido.OrdemServico.CdVeiculo = listVeiculos.First().CdVeiculoInterno;
                        }
                        else if (listVeiculos.Count > 1)
                        {
                            var veiculo = await _navigationService.Navigate<VeiculoPessoaListViewModel, OrdemServico, Veiculo>(_pedido.OrdemServico);

                            if (veiculo != null)
                            {
                                _pedido.OrdemServico.Veiculo = veiculo;
                                _pedido.OrdemServico.CdVeiculo = veiculo.CdVeiculoInterno;
                            }
                        }
                    }
                }

                await Navegar(_pedido);
                return;
            }

            // Without a Visita this branch is skipped, and the checks continue below.
            if (ModoPesquisaVisita && _pedido.Visita != null)
            {
                _pedido.Visita.CdPessoa = elemento.CdPessoaInterno;
                _pedido.Visita.OrigemPessoa = true;

                await NavigationService.Navigate<VisitaViewModel, Visita>(_pedido.Visita);
                return;
            }

            if (ModoPesquisaVeiculo)
            {
                // The vehicle's Usuario is set to the person's name, not a code.
                _pedido.Veiculo.Usuario = elemento.Nome;
                _pedido.Veiculo.CdPessoaInterno = elemento.CdPessoaInterno;

                await NavigationService.Navigate<VeiculoViewModel, Veiculo>(_pedido.Veiculo);
                return;
            }

            if (ModoPesquisaVisitaLista)
            {
                _pedido.Visita.CdPessoa = elemento.CdPessoaInterno;
                _pedido.Visita.OrigemPessoa = true;

                await NavigationService.Navigate<VisitaListViewModel, Visita>(_pedido.Visita);
                return;
            }

            if (ModoPesquisaFornecedorOC)
            {
                // The supplier filter uses the external person code, while the other branches use
                // CdPessoaInterno.
                _pedido.CdFornecedorFiltro = elemento.CdPessoaExterno;

                await NavigationService.Navigate<ProdutoListaAdicaoViewModel, Pedido>(_pedido);
                return;
            }

            // Default: opens the chosen person for editing, carrying the current city filter.
            if (Cidade != null)
            {
                elemento.CdCidadePesquisa = Cidade.CdCidade;
            }

            await NavigationService.Navigate<PessoaViewModel, Pessoa>(elemento);
        }

        /// <summary>
        /// Busca os dados no banco de dados
        /// </summary>
        public async Task<bool> BuscarDados(int offset = 0, CancellationToken cancellationToken = new CancellationToken())
        {
            // Returns false before Prepare has finished and when anything throws. An exception is
            // swallowed and PessoaList keeps its previous contents.
            try
            {
                if (!_iniciado)
                {
                    return false;
                }

                // Inactive people are excluded; a null Inativo counts as active.
                var sql = @"SELECT p.* FROM Pessoa p
                WHERE (p.Inativo = 0 OR p.inativo IS NULL) ";

                // The order of the values here must match the order of the ? placeholders added
                // below.
                var parametros = new List<object>();

                // With ExibirClientesSemVendedor, the seller's own people plus customers with no
                // seller (null or 0) are shown. Otherwise the seller's own people plus the record
                // whose CdPessoaExterno is 1. The seller code is written into the SQL text, so it
                // adds no placeholder.
                if (_consultaRestritaVendedor)
                {
                    if (_config != null && _config.ExibirClientesSemVendedor)
                    {
                        sql += string.Format(" AND (p.CdVendedor = {0} OR (p.Cliente = 1 AND (p.CdVendedor IS NULL OR p.CdVendedor = 0))) ", Global.CdVendedor);
                    }
                    else
                    {
                        sql += string.Format(" AND (p.CdVendedor = {0} OR p.CdPessoaExterno = 1) ", Global.CdVendedor);
                    }
                }

                if (_consultaRestritaRegiao)
                {
                    // The branch that includes customers without a region needs both restrictions
                    // and the config flag. Otherwise only the seller's region and the record with
                    // CdPessoaExterno 1 are shown.
                    if (_consultaRestritaVendedor && _config != null && _config.ExibirClientesSemVendedor)
                    {
                        sql += string.Format(" AND (p.CdRegiao = {0} OR (p.Cliente = 1 AND (p.CdRegiao IS NULL OR p.CdRegiao = 0))) ", Global.Vendedor.CdRegiao);
                    }
                    else
                    {
                        sql += string.Format(" AND (p.CdRegiao = {0} OR p.CdPessoaExterno = 1) ", Global.Vendedor.CdRegiao);
                    }
                }

                // Off the web, the people shown depend on the order type: suppliers for purchase
                // orders, customers otherwise.
                if (!Global.IsWeb)
                {
                    if (_pedido.OrdemCompraAtiva)
                        sql += " AND p.Fornecedor = 1 ";
                    else
                        sql += " AND p.Cliente = 1 ";
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(_pedido.TipoBusca))
                    {
                        // The default "C" is written back into the Pedido, so later selection
                        // logic sees the same type.
                        _pedido.TipoBusca = "C";
                    }

                    // "T" gives transport companies, "F" suppliers, and "CT" suppliers or
                    // customers. Any other value, including "C", gives customers.
                    switch (_pedido.TipoBusca)
                    {
                        case "T":
                            sql += " AND p.Transportador = 1 ";
                            break;
                        case "F":
                            sql += " AND p.Fornecedor = 1 ";
                            break;
                        case "CT":
                            sql += " AND (p.Fornecedor = 1 OR p.Cliente = 1) ";
                            break;
                        default:
                            sql += " AND p.Cliente = 1 ";
                            break;
                    }
                }

                var cdCidade = 0;
                if (Cidade != null)
                {
                    cdCidade = Cidade.CdCidade;

                    sql += string.Format(" AND p.CdCidade = {0} ", cdCidade);
                }

                if (!string.IsNullOrEmpty(TextoPesquisa))
                {
                    var textoCodigoPessoas = string.Empty;

                    // Numeric text also matches the external code. For example, "123" adds OR
                    // p.CdPessoaExterno = 123, while "Ana" adds nothing. Only the parsed integer
                    // reaches the SQL text.
                    var isNumber = int.TryParse(TextoPesquisa, out var codPessoa);

                    if (isNumber)
                    {
                        textoCodigoPessoas = $" OR p.CdPessoaExterno = {codPessoa}";
                    }

                    // Name and trade name are each compared in upper and lower case, using four
                    // placeholders. The values are wrapped in % for substring matches, so "ana"
                    // becomes "%ANA%" and "%ana%". Whitespace-only text still counts as text here.
                    sql += " AND (UPPER(p.Nome) LIKE UPPER(?) \r\n" +
                            "                            OR LOWER(p.Nome) LIKE LOWER(?)\r\n" +
                            "                            OR UPPER(p.NomeFantasia) LIKE UPPER(?) \r\n" +
                            "                            OR LOWER(p.NomeFantasia) LIKE LOWER(?)\r\n" +
                            "                            " + textoCodigoPessoas + ")";

                    parametros.Add("%" + _textoPesquisa.ToUpper() + "%");
                    parametros.Add("%" + _textoPesquisa.ToLower() + "%");
                    parametros.Add("%" + _textoPesquisa.ToUpper() + "%");
                    parametros.Add("%" + _textoPesquisa.ToLower() + "%");
                }

                if (!string.IsNullOrEmpty(TextoPesquisaBairro))
                {
                    // The neighborhood filter adds two placeholders, in upper and lower case, and
                    // is combined with the name filter by AND.
                    sql += " AND (UPPER(p.Bairro) LIKE UPPER(?)\r\n" +
                            "                                  OR LOWER(p.Bairro) LIKE LOWER(?))";

                    parametros.Add("%" + _textoPesquisaBairro.ToUpper() + "%");
                    parametros.Add("%" + _textoPesquisaBairro.ToLower() + "%");
                }

                // Returns at most 50 rows sorted by uppercase name. For example, offset 50 skips
                // the first 50 and returns rows 51 to 100.
                sql += $" ORDER BY UPPER(p.Nome) LIMIT 50 OFFSET {offset} ";

                List<Pessoa> listPessoa = null;

                listPessoa = await _dataService.Query<Pessoa>(sql, parametros.ToArray());

                var tempPessoaList = new MvxObservableCollection<Pessoa>();

                // A person with a city code greater than 0 gets its Cidade loaded, one extra query
                // per row. Every row receives the URL service.
                foreach (var pessoa in listPessoa)
                {
                    if (pessoa.CdCidade > 0)
                    {
                        pessoa.Cidade = await _dataServiceCidade.Get(pessoa.CdCidade);
                    }

                    pessoa._abreUrlService = _abreUrlService;

                    tempPessoaList.Add(pessoa);
                }

                // Offset 0 assigns a new collection, which raises PropertyChanged. Later offsets
                // append, so they need an earlier load at offset 0.
                if (offset == 0)
                {
                    PessoaList = new MvxObservableCollection<Pessoa>(tempPessoaList);
                }
                else
                {
                    PessoaList.AddRange(tempPessoaList);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region Drop Down

        public IMvxCommand BuscaCidade
        {
            get
            {
                return new MvxCommand<EventArgs>(DoBuscaCidade);
            }
        }

        public void DoBuscaCidade(EventArgs e)
        {
            // Only touch-down events open the city picker.
            if (e.TouchDown)
            {
                // This Pessoa carries the current search text, the mode flags and the Pedido to
                // the city list screen.
                var cidade = new Pessoa
                {
                    ModoPesquisaPessoa = true,
                    ModoPesquisa = ModoPesquisa,
                    ModoPesquisaVisita = ModoPesquisaVisita,
                    ModoPesquisaVisitaLista = ModoPesquisaVisitaLista,
                    ModoPesquisaNfe = _pedido.ModoPesquisaNfe,
                    ModoPesquisaVeiculo = _pedido.ModoPesquisaVeiculo,
                    DescricaoPesquisaPessoa = TextoPesquisa,
                    Troca = _pedido.TrocaAtiva,
                    OrdemCompra = _pedido.OrdemCompraAtiva,
                    Visita = _pedido.Visita,
                    Pedido = _pedido
                };

                NavigationService.Navigate<CidadeListViewModel, Pessoa>(cidade);
            }
        }

        public IMvxCommand LimpaCidade
        {
            get
            {
                return new MvxCommand<EventArgs>(DoLimpaCidade);
            }
        }

        public IMvxCommand LimpaDescricaoPessoa
        {
            get
            {
                return new MvxCommand<EventArgs>(DoLimpaDescricaoPessoa);
            }
        }

        public void DoLimpaDescricaoPessoa(EventArgs e)
        {
            TextoPesquisa = string.Empty;
        }

        public IMvxCommand LimpaDescricaoBairro
        {
            get
            {
                return new MvxCommand<EventArgs>(DoLimpaDescricaoBairro);
            }
        }

        public void DoLimpaDescricaoBairro(EventArgs e)
        {
            TextoPesquisaBairro = string.Empty;
        }

        /// <summary>
        /// Does nothing when no city is set. Clearing the city does not trigger the PropertyChanged
        /// search, so the query runs here, and Wait blocks the caller until it ends.
        /// </summary>
        public void DoLimpaCidade(EventArgs e)
        {
            if (Cidade != null)
            {
                Cidade = null;

                Task.Run(async () => await BuscarDados(0)).Wait();
            }
        }

        #endregion

        /// <summary>
        /// Handles back navigation with the same modes as selection but without a chosen person.
        /// Visita is not null-checked here, and a ModoPesquisaFornecedorOC screen has no branch, so
        /// it ends at HomeViewModel.
        /// </summary>
        public override void VoltarPressionado()
        {
            if (ModoPesquisaComissao)
            {
                NavigationService.Navigate<ComissaoListViewModel, MovComissao>(new MovComissao
                {
                    OrigemFiltro = true,
                    DataInicioString = _pedido.DataInicioString,
                    DataFimString = _pedido.DataFimString
                });

                return;
            }

            if (ModoPesquisaContas)
            {
                NavigationService.Navigate<MovContasListViewModel, MovCpr>(new MovCpr
                {
                    OrigemFiltro = true,
                    DataInicioString = _pedido.DataInicioString,
                    DataFimString = _pedido.DataFimString
                });

                return;
            }

            if (ModoPesquisaRelProdutosPedido)
            {
                // The report filter comes back with the Pedido's stored CdPessoaFiltro rather than
                // a newly selected person.
                var rel = new RelatorioProdutoPedido
                {
                    CdPessoa = _pedido.CdPessoaFiltro,
                    OrigemFiltro = true,
                    DataInicioString = _pedido.DataInicioString,
                    DataFimString = _pedido.DataFimString,
                    CdProduto = _pedido.CdProdutoFiltro,
                    CdFuncionario = _pedido.CdFuncionarioFiltro,
                    TipoAgrupamento = _pedido.TipoAgrupamentoFiltro
                };

                NavigationService.Navigate<RelatorioProdutoPedidoViewModel, RelatorioProdutoPedido>(rel);
                return;
            }

            if (ModoPesquisa)
            {
                // Navegar is not awaited here, because this method returns void.
                Navegar(_pedido);
                return;
            }

            if (ModoPesquisaOrdemServico)
            {
                Navegar(_pedido);
                return;
            }

            if (ModoPesquisaVisita)
            {
                NavigationService.Navigate<VisitaViewModel, Visita>(_pedido.Visita);

                return;
            }

            if (ModoPesquisaVisitaLista)
            {
                NavigationService.Navigate<VisitaListViewModel, Visita>(_pedido.Visita);

                return;
            }

            if (ModoPesquisaVeiculo)
            {
                NavigationService.Navigate<VeiculoViewModel, Veiculo>(_pedido.Veiculo);
                return;
            }

            NavigationService.Navigate<HomeViewModel>();
        }

        /// <summary>
        /// Chooses the order screen from Global.TipoPedido. The service-order case passes
        /// pedido.OrdemServico instead of the Pedido. The NFe check reads the field _pedido; every
        /// call passes that same object as pedido.
        /// </summary>
        private async Task Navegar(Pedido pedido)
        {
            switch (Global.TipoPedido)
            {
                case TipoPedido.Web:
                    if (_pedido.ModoPesquisaNfe)
                        await NavigationService.Navigate<PedidoPagerNfeViewModel, Pedido>(pedido);
                    else
                        await NavigationService.Navigate<PedidoPagerPdvViewModel, Pedido>(pedido);
                    break;
                case TipoPedido.PedidoInterno:
                    await NavigationService.Navigate<PedidoInternoPagerViewModel, Pedido>(pedido);
                    break;
                case TipoPedido.OrdemServico:
                    await NavigationService.Navigate<OrdemServicoPagerViewModel, OrdemServico>(pedido.OrdemServico);
                    break;
                default:
                    await NavigationService.Navigate<PedidoPagerViewModel, Pedido>(pedido);
                    break;
            }
        }
    }
}
