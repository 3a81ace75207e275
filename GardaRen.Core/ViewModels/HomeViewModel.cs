/*
 * Runs the home screen. Prepare loads the first Empresa into Global and applies the first stored
 * Configuracao through AtualizarTela. It also starts the periodic sync task with that
 * configuration's interval and a ten-second timer that returns to login when Global.DeveDeslogar
 * is set. AtualizarTela turns the configuration into Global flags, resolves the order type kept in
 * Global.TipoPedido and Settings.TipoPedido, and computes the bound button visibility properties.
 * Several commands pick their target screen from that order type, so they rely on AtualizarTela
 * having run. The sync command reloads everything, reapplies the configuration and rechecks the
 * seller's record.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using System.Linq;
using System.Timers;
using System.Threading.Tasks;

namespace GardaRen.Core.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        private readonly IDataService<Configuracao> _dataService;
        private readonly IDataService<Comandas> _dataServiceComanda;
        private readonly IDataService<Funcionario> _dataServiceFuncionario;
        private readonly IDataService<SituacaoOrdemServico> _dataServiceSituacaoOs;
        private ITaskService _task;
        private IFetchDataService _fetchDataService;
        private IFileService _fileService;
        private IDataServiceFactory _dataServiceFactory;
        private IUserDialogs _userDialogs;

        /// <summary>
        /// Invoked right after navigating to LoginViewModel, both by the logout check and by
        /// AtualizaVendedor; it may be left null.
        /// </summary>
        public Action FinalizaAtividadeAction { get; set; }
        /// <summary>
        /// Invoked as the last step of AtualizarTela, once every Global flag and visibility
        /// property holds its new value.
        /// </summary>
        public Action AlterarNomeBotoesAction { get; set; }

        private readonly Timer _timerVerificaDeslogar = new Timer();

        public IDialogService DialogService { get; set; }
        
        /// <summary>
        /// Each visibility flag starts true, so every button shows until AtualizarTela computes the
        /// real values; when there is no configuration row, Prepare leaves them true.
        /// </summary>
        private bool _exibeNovoPedido = true;
        public bool ExibeNovoPedido
        {
            get => _exibeNovoPedido;
            set
            {
                _exibeNovoPedido = value;
                RaisePropertyChanged(() => ExibeNovoPedido);
            }
        }

        private bool _exibeNovoOrcamento = true;
        public bool ExibeNovoOrcamento
        {
            get => _exibeNovoOrcamento;
            set
            {
                _exibeNovoOrcamento = value;
                RaisePropertyChanged(() => ExibeNovoOrcamento);
            }
        }

        private bool _exibeNovaOrdemCompra = true;
        public bool ExibeNovaOrdemCompra
        {
            get => _exibeNovaOrdemCompra;
            set
            {
                _exibeNovaOrdemCompra = value;
                RaisePropertyChanged(() => ExibeNovaOrdemCompra);
            }
        }

        private bool _exibeNovaPessoa = true;
        public bool ExibeNovaPessoa
        {
            get => _exibeNovaPessoa;
            set
            {
                _exibeNovaPessoa = value;
                RaisePropertyChanged(() => ExibeNovaPessoa);
            }
        }

        private bool _exibeNovoVeiculo = true;
        public bool ExibeNovoVeiculo
        {
            get => _exibeNovoVeiculo;
            set
            {
                _exibeNovoVeiculo = value;
                RaisePropertyChanged(() => ExibeNovoVeiculo);
            }
        }

        private bool _exibeNovaOs = true;
        public bool ExibeNovaOs
        {
            get => _exibeNovaOs;
            set
            {
                _exibeNovaOs = value;
                RaisePropertyChanged(() => ExibeNovaOs);
            }
        }

        private bool _exibeNfe = true;
        public bool ExibeNfe
        {
            get => _exibeNfe;
            set
            {
                _exibeNfe = value;
                RaisePropertyChanged(() => ExibeNfe);
            }
        }

        private bool _exibeNfce = true;
        public bool ExibeNfce
        {
            get => _exibeNfce;
            set
            {
                _exibeNfce = value;
                RaisePropertyChanged(() => ExibeNfce);
            }
        }

        private bool _exibeContagemEstoque = true;
        public bool ExibeContagemEstoque
        {
            get => _exibeContagemEstoque;
            set
            {
                _exibeContagemEstoque = value;
                RaisePropertyChanged(() => ExibeContagemEstoque);
            }
        }

        private bool _isWeb = true;
        public bool IsWeb
        {
            get => _isWeb;
            set
            {
                _isWeb = value;
                RaisePropertyChanged(() => IsWeb);
            }
        }

        private bool _isOrcamento = true;
        public bool IsOrcamento
        {
            get => _isOrcamento;
            set
            {
                _isOrcamento = value;
                RaisePropertyChanged(() => IsOrcamento);
            }
        }

        /// <summary>
        /// Builds one repository per entity from the factory. The factory itself is kept because
        /// Prepare opens an Empresa repository from it, and the sync task and SincronizarTudo
        /// receive it.
        /// </summary>
        public HomeViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, ITaskService task, IFetchDataService fetchDataService, IFileService fileService, IMvxNavigationService navigationService, IUserDialogs userDialogs) : base(navigationService)
        {
            _dataServiceFactory = dataServiceFactory;
            _dataService = dataServiceFactory.CreateFactory<Configuracao>();
            _dataServiceComanda = dataServiceFactory.CreateFactory<Comandas>();
            _dataServiceFuncionario = dataServiceFactory.CreateFactory<Funcionario>();
            _dataServiceSituacaoOs = dataServiceFactory.CreateFactory<SituacaoOrdemServico>();
            _fileService = fileService;
            
            DialogService = dialogService;
            _userDialogs = userDialogs;
            _fetchDataService = fetchDataService;
            _task = task;
        }

        public override async void Prepare()
        {
            // FirstOrDefault leaves Global.EmpresaAtual null when the Empresa table has no rows.
            Global.EmpresaAtual = (await _dataServiceFactory.CreateFactory<Empresa>().Get<Empresa>()).FirstOrDefault();

            var config = await _dataService.Get<Configuracao>();
            // With no configuration row, nothing is applied and the background sync task is not
            // started. Only the first row is used, and its SegundosSincronizacao becomes the
            // task's interval.
            if (config != null && config.Count > 0)
            {
                AtualizarTela(config.First());
                _task.StartTask((config.First().SegundosSincronizacao), _fetchDataService, _dataServiceFactory, DialogService, _fileService);
            }

            var comandaativa = await _dataServiceComanda.Get<Comandas>(null, null);

            // True when the comanda query returns at least one row; a null or empty result gives
            // false.
            Global.ValidaComandaAtiva = comandaativa != null && comandaativa.Count > 0;


            // Ten seconds is 10000 ms, the unit Timer.Interval expects. Elapsed fires on a
            // thread-pool thread, and each tick starts VerificaDeslogar on its own task.
            _timerVerificaDeslogar.Interval = TimeSpan.FromSeconds(10).TotalMilliseconds;
            _timerVerificaDeslogar.Elapsed += delegate { Task.Factory.StartNew(() => VerificaDeslogar()); };
            _timerVerificaDeslogar.Start();

            // As an async void override, the method returns to its caller at the first await, so
            // this call runs only after the loads above complete.
            base.Prepare();
        }

        /// <summary>
        /// Checks the shared logout flag. When it is set, the method navigates to login, invokes
        /// FinalizaAtividadeAction, then clears the flag so later ticks do nothing.
        /// </summary>
        private async Task VerificaDeslogar()
        {
            if (Global.DeveDeslogar)
            {
                await NavigationService.Navigate<LoginViewModel>();
                FinalizaAtividadeAction?.Invoke();
                Global.DeveDeslogar = false;
            }
        }

        /// <summary>
        /// When the view is not finishing, the timer is left running.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing)
            {
                _timerVerificaDeslogar.Stop();
            }
            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// Each command property creates a new MvxCommand every time it is read.
        /// </summary>
        public MvxCommand GoToInfoCommand => new MvxCommand(() => NavigationService.Navigate<InfoViewModel>());
        public IMvxCommand NovoPedidoCommand => new MvxCommand(NovoPedidoExecuted);
        public IMvxCommand NovoOrcamentoCommand => new MvxCommand(NovoOrcamentoExecuted);
        public IMvxCommand ListarPedidosCommand => new MvxCommand(ListarPedidosExecuted);
        public IMvxCommand ListarOrcamentosCommand => new MvxCommand(ListarOrcamentosExecuted);
        public IMvxCommand NovaNfeCommand => new MvxCommand(NovaNfeExecuted);

        public IMvxCommand NovaPessoaCommand => new MvxCommand(NovaPessoaExecuted);

        private void NovaPessoaExecuted()
        {
            NavigationService.Navigate<PessoaViewModel, Pessoa>(new Pessoa());
        }

        public IMvxCommand NovoVeiculoCommand => new MvxCommand(NovoVeiculoExecuted);

        private void NovoVeiculoExecuted()
        {
            NavigationService.Navigate<VeiculoViewModel, Veiculo>(new Veiculo());
        }

        public IMvxCommand NovaOrdemServicoCommand => new MvxCommand(NovaOrdemServicoExecuted);

        /// <summary>
        /// Pre-fills the situation only when exactly one SituacaoOrdemServico has Padrao set; with
        /// zero or several defaults, the new order reaches the pager without a situation.
        /// </summary>
        private async void NovaOrdemServicoExecuted()
        {
            var ordemNova = new OrdemServico();
            var situacoes = await _dataServiceSituacaoOs.Get<SituacaoOrdemServico>(g => g.Padrao);
            if (situacoes != null && situacoes.Count == 1)
            {
                ordemNova.CdSituacaoOrdemServico = situacoes.First().CdSituacaoOrdemServico;
                ordemNova.SituacaoOrdemServico = situacoes.First();
            }

            await NavigationService.Navigate<OrdemServicoPagerViewModel, OrdemServico>(ordemNova);
        }

        public IMvxCommand ListarProdutoCommand => new MvxCommand(ListarProdutoExecuted);

        private void ListarProdutoExecuted()
        {
            NavigationService.Navigate<ProdutoListViewModel, Produto>(new Produto());
        }


        public MvxCommand SincronizarCommand => new MvxCommand(async () => await DoSincronizar());

        /// <summary>
        /// The password is read before syncing, so AtualizaVendedor can look for a synced
        /// Funcionario row that still has the password the user logged in with.
        /// </summary>
        private async Task DoSincronizar()
        {
            var senhaAntiga = Global.Vendedor.Senha;

            var progress = _userDialogs.Progress("Sincronizando");
            progress.Show();
            var ret = await _fetchDataService.SincronizarTudo(_dataServiceFactory, progress, _fileService);
            progress.Hide();

            // A non-empty return string is the error text shown to the user; null or empty means
            // success.
            if(!string.IsNullOrEmpty(ret))
                _userDialogs.Alert(ret, "Erro ao sincronizar");
            else
                _userDialogs.Alert("Os dados foram sincronizados", "Sincronizado com sucesso");

            // Reloads the configuration row with key 1 and reapplies it, and AtualizarTela ignores
            // a null result. The seller check runs after the screen update.
            AtualizarTela(await _dataService.Get(1));
            await AtualizaVendedor(senhaAntiga);
        }

        /// <summary>
        /// Clears any items left in Global from a previous order, then picks the pager by order
        /// type. PedidoInterno and Web have their own pagers, and every other type, including
        /// PedidoExterno, uses PedidoPagerViewModel.
        /// </summary>
        private void NovoPedidoExecuted()
        {
            Global.ItensPedido = null;
            switch (Global.TipoPedido)
            {
                case TipoPedido.PedidoInterno:
                    NavigationService.Navigate<PedidoInternoPagerViewModel, Pedido>(new Pedido());
                    break;
                case TipoPedido.Web:
                    NavigationService.Navigate<PedidoPagerPdvViewModel, Pedido>(new Pedido());
                    break;
                default:
                    NavigationService.Navigate<PedidoPagerViewModel, Pedido>(new Pedido());
                    break;
            }
        }

        /// <summary>
        /// A budget reuses the ordinary order pager, marked by TrocaAtiva true and OrdemCompraAtiva
        /// false.
        /// </summary>
        private void NovoOrcamentoExecuted()
        {
            Global.ItensPedido = null;
            NavigationService.Navigate<PedidoPagerViewModel, Pedido>(new Pedido(){ TrocaAtiva = true, OrdemCompraAtiva = false});
        }

        private void ListarPedidosExecuted()
        {
            if(Global.TipoPedido == TipoPedido.PedidoInterno)
                NavigationService.Navigate<PedidoInternoListViewModel>();
            else 
                NavigationService.Navigate<PedidoListViewModel, Pedido>(new Pedido());
        }

        private void ListarOrcamentosExecuted()
        {
            // Passes TrocaAtiva true, the same flag NovoOrcamentoExecuted sets, to the shared
            // order list.
            NavigationService.Navigate<PedidoListViewModel, Pedido>(new Pedido() { TrocaAtiva = true });
        }

        private void NovaNfeExecuted()
        {
            Global.ItensPedido = null;
            NavigationService.Navigate<PedidoPagerNfeViewModel, Pedido>(new Pedido());
        }

        public IMvxCommand NovaOrdemCompraCommand => new MvxCommand(NovaOrdemCompraExecuted);

        private void NovaOrdemCompraExecuted()
        {
            Global.ItensPedido = null;
            NavigationService.Navigate<PedidoPagerViewModel, Pedido>(new Pedido() { OrdemCompraAtiva = true });
        }

        public IMvxCommand ContagemEstoqueCommand => new MvxCommand(ContagemEstoqueExecuted);

        private void ContagemEstoqueExecuted()
        {
            NavigationService.Navigate<ContagemEstoqueViewModel, Produto>(new Produto());
        }

        /// <summary>
        /// Copies the configuration into Global and recomputes the visibility properties; a null
        /// config returns without changing anything. The order type is resolved first because most
        /// visibility rules depend on it.
        /// </summary>
        private void AtualizarTela(Configuracao config)
        {
            if (config == null)
                return;

            Global.PermiteLetrasProduto = config.PermiteLetrasProduto;

            // When the configuration allows both types, the value saved in Settings decides. For
            // example, a saved "4" gives PedidoExterno and rewrites the setting to "0", while any
            // other saved number is cast directly to TipoPedido. Otherwise the configured type
            // wins and is saved to Settings.
            if (config.TipoPedido == TipoPedido.AmbosPedidos)
            {
                if ("4".Equals(Settings.TipoPedido))
                {
                    Global.TipoPedido = TipoPedido.PedidoExterno;
                    Settings.TipoPedido = "0";
                }
                else
                    Global.TipoPedido = (TipoPedido)Convert.ToInt32(Settings.TipoPedido);
            }
            else
            {
                Global.TipoPedido = config.TipoPedido;
                Settings.TipoPedido = ((int)config.TipoPedido).ToString();
            }
                


            Global.ExibeOrcamento = config.OrcamentoTablet;
            Global.IsWeb = config.IsWeb;
            // IsWeb overrides the type resolved above and saves Web to Settings, so a web
            // configuration always ends with TipoPedido.Web.
            if (Global.IsWeb)
            {
                Global.TipoPedido = TipoPedido.Web;
                Settings.TipoPedido = ((int) Global.TipoPedido).ToString();
            }
            Global.ExibeImagem = config.UtilizaImagemTablet;
            Global.LiberaCodigoBarras = config.LiberaCodigoBarras;
            Global.InserirEanTrib = config.InserirEanTrib;
            Global.ExibeComissaoTablet = config.ExibeComissaoTablet;
            Global.ConsultaMovCprTablet = config.ConsultaMovCprTablet;
            Global.ModuloContagemEstoque = config.ContEstoqueTablet;
            Global.HabilitarVisitasTablet = config.HabilitarVisitasTablet;
            Global.HabilitarProdutosEmPedidoTablet = config.HabilitarProdutosEmPedidoTablet;
            Global.ExibirTodosMovCprTablet = config.ExibirTodosMovCprTablet;
            Global.PedidoInternoResumidoTablet = config.PedidoInternoResumidoTablet;
            Global.PedidoInternoSemItensTablet = config.PedidoInternoSemItensTablet;
            Global.NaoPermitirNegativarPedido = config.NaoPermitirNegativarPedido;

            Global.AdicaoSeparadaTablet = config.AdicaoSeparadaTablet;
            Global.ExibeTroca = config.TrocaTablet;
            Global.ExibeOrcamento = config.OrcamentoTablet;
            Global.ExibeOrdemCompra = config.OrdemCompraTablet;
            Global.ExibeCustoOrdemCompra = config.OrdemCompraCustoTablet;
            Global.ModuloConsulta = config.ModuloConsulta;
            Global.OrdernarComprados = config.OrdenarComprados;
            Global.CondicaoPagamentoPadrao = config.CdCondicaoPagamentoPadrao;
            Global.SemVeiculoOs = config.SemVeiculoOs;
            Global.BuscarVeiculoOs = config.BuscarVeiculoOs;
            Global.ImagemOrdemServico = config.ImagemOrdemServico;
            Global.ExibirProdutoSugerido = config.ProdutoSugeridoAndroid;

            // ModuloConsulta hides every creation button computed here, but not stock counting.
            // Example: with TipoPedido OrdemServico, ModuloConsulta false, SemVeiculoOs false and
            // a seller without BloqueiaCadastroPessoa, NovaOs, NovoVeiculo and NovaPessoa show,
            // while NovoPedido and both NF-e buttons stay hidden.
            ExibeNovoPedido = Global.TipoPedido != TipoPedido.Nenhum && Global.TipoPedido != TipoPedido.OrdemServico && !Global.ModuloConsulta;
            ExibeNovaOrdemCompra = Global.ExibeOrdemCompra && !Global.ModuloConsulta;
            ExibeNovoOrcamento = Global.ExibeOrcamento && !Global.ModuloConsulta;
            // Reads Global.Vendedor, so a seller must already be loaded when this runs.
            ExibeNovaPessoa = Global.TipoPedido != TipoPedido.Nenhum && Global.TipoPedido != TipoPedido.PedidoInterno && !Global.ModuloConsulta && !Global.Vendedor.BloqueiaCadastroPessoa;
            ExibeNovaOs = Global.TipoPedido == TipoPedido.OrdemServico && !Global.ModuloConsulta;
            ExibeNovoVeiculo = !Global.SemVeiculoOs && Global.TipoPedido == TipoPedido.OrdemServico && !Global.ModuloConsulta;
            // These depend on ExibeNovoPedido computed above, so they must stay after it.
            // ModuloNfe and ModuloNfce are read from Global, not from this configuration.
            ExibeNfe = ExibeNovoPedido && Global.IsWeb && Global.ModuloNfe;
            ExibeNfce = ExibeNovoPedido && Global.IsWeb && Global.ModuloNfce;
            IsWeb = Global.IsWeb;
            

            // Stock counting depends only on the configuration and the seller's
            // OcultaContagemEstoque flag.
            ExibeContagemEstoque = config.ContEstoqueTablet && !Global.Vendedor.OcultaContagemEstoque;

            AlterarNomeBotoesAction?.Invoke();
        }

        /// <summary>
        /// Web configurations skip the check. The query matches the seller's code and compares both
        /// passwords uppercased, so a difference only in letter case still matches. No row, or an
        /// inactive row, clears the saved credentials and returns to login.
        /// </summary>
        private async Task AtualizaVendedor(string senhaAntiga)
        {
            if (Global.IsWeb)
                return;
            // Se foi alterado o cadastro do vendedor pelo escritório, ele precisa voltar a tela de login
            string query = "SELECT f.* FROM Funcionario f WHERE f.CdFuncionario = ? AND UPPER(f.Senha) = ?;";
            var vendedor = await _dataServiceFuncionario.Query(query, Global.Vendedor.CdFuncionario, senhaAntiga.ToUpper());
            if (vendedor == null || vendedor.Count <= 0 || vendedor.First().Inativo)
            {
                Settings.CodigoUsuario = null;
                Settings.NomeUsuario = null;
                Settings.SenhaUsuario = null;
                await NavigationService.Navigate<LoginViewModel>();
                FinalizaAtividadeAction?.Invoke();
            }
        }
    }
}
