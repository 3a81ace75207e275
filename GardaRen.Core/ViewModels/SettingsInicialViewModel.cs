/*
 * View model for the initial settings screen of a tablet app, kept in configuration row 1 of a
 * local data service. Prepare reads that row, fills the order-type radio list and the bound
 * fields, and derives the static Global flags and Settings.TipoPedido. Save writes the screen
 * fields back while copying every other column from the stored row. Sincronizar saves first, runs
 * the full sync, then reloads the screen and the globals from the row the sync left behind. The
 * remaining commands start backup to S3 or local storage, restore from a serial or a picked file,
 * app update and POS setup, mostly behind confirmation dialogs.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;
using Plugin.FilePicker;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;

namespace GardaRen.Core.ViewModels
{
    public class SettingsInicialViewModel : BaseViewModel
    {
        /// <summary>
        /// Data services are built once in the constructor from the factory, one per entity. The
        /// factory itself is kept as well, because the sync and task services take it as an
        /// argument.
        /// </summary>
        private readonly IDataService<Configuracao> _dataService;
        private readonly IDataService<Empresa> _dataServiceEmp;
        private readonly IDataService<PosCadastrados> _dataServicePos;
        private readonly IDataServiceFactory _dataServiceFactory;
        private readonly IFetchDataService _fetchDataService;
        private readonly IUserDialogs _userDialogs;
        private readonly IAwsService _awsService;
        private readonly IUpdateService _updateService;
        private readonly IDialogService _dialogService;
        private readonly ITaskService _task;
        private readonly IFileService _fileService;
        private readonly ILoginService _loginService;

        /// <summary>
        /// Cached copy of the stored HabilitarImpNaoFiscalPedAndroid flag. The SelectedItem setter
        /// combines it with IsWeb to derive ImpNaoFiscal without reading the database again.
        /// </summary>
        private bool _habilitarImpNaoFiscal;

        /// <summary>
        /// Order-type options. Prepare and DoSincronizar rebuild this through the field and then
        /// raise Items by hand, so the setter's notification is not used on those paths.
        /// </summary>
        private ObservableCollection<ItemRadio> _items;
        public ObservableCollection<ItemRadio> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        private ItemRadio _selectedItem;
        public ItemRadio SelectedItem
        {
            // A null selection reads as a new value-0 item, so bindings and the casts in DoSave
            // and DoSincronizar never see null. Each such read returns a fresh instance.
            get { return _selectedItem ?? new ItemRadio(0, "Pedido Android"); }
            set
            {
                // Reselecting the same numeric value only stores the new instance and notifies.
                // Value is cast to int, so it must hold a boxed int or the cast throws.
                if (_selectedItem != null && value != null && (int)_selectedItem.Value == (int)value.Value)
                {
                    _selectedItem = value;
                    RaisePropertyChanged(() => SelectedItem);
                }
                else
                {
                    _selectedItem = value;

                    // Value 2 is the NF-e/NFC-e entry. Choosing it sets IsWeb, and IsWeb alone
                    // turns ImpNaoFiscal on even when the stored flag is off.
                    IsWeb = (int)(_selectedItem ?? new ItemRadio(0, "Pedido Android")).Value == 2;
                    ImpNaoFiscal = IsWeb || _habilitarImpNaoFiscal;

                    // The restart warning is shown only when the stored config allows both order
                    // types. Prepare sets SelectedItem before it computes IsPedidoAmbos, so on the
                    // first load, with IsPedidoAmbos still false, the warning is not shown.
                    if (IsPedidoAmbos && _selectedItem != null)
                    {
                        _dialogService.Alert("Ao alternar entre as opções, é necessário salvar as configurações e reiniciar o aplicativo.",
                                             "Alteração de configuração", "Ok", null, null, null, null, false, _isSettings);
                    }

                    // IsWeb and ImpNaoFiscal are plain auto-properties with no notification of
                    // their own, so their changes are announced here together with the selection.
                    RaisePropertyChanged(() => SelectedItem);
                    RaisePropertyChanged(() => IsWeb);
                    RaisePropertyChanged(() => ImpNaoFiscal);
                }
            }
        }

        private ObservableCollection<ItemRadio> _itemsImpressao = new ObservableCollection<ItemRadio>()
        {
            new ItemRadio(0, "58mm"),
            new ItemRadio(1, "80mm")
        };
        public ObservableCollection<ItemRadio> ItemsImpressao
        {
            get { return _itemsImpressao; }
            set
            {
                _itemsImpressao = value;
                RaisePropertyChanged(() => ItemsImpressao);
            }
        }

        private ItemRadio _selectedItemImpressao;
        public ItemRadio SelectedItemImpressao
        {
            // Null reads as the value-0 paper width, and DoSave stores that value when nothing was
            // chosen.
            get { return _selectedItemImpressao ?? new ItemRadio(0, "58mm"); }
            set
            {
                _selectedItemImpressao = value;
                RaisePropertyChanged(() => SelectedItemImpressao);
            }
        }

        private ObservableCollection<ItemRadio> _itemsTipoImpressao = new ObservableCollection<ItemRadio>()
        {
            new ItemRadio(0, "Serviço"),
            new ItemRadio(1, "Aplicativo")
        };
        public ObservableCollection<ItemRadio> ItemsTipoImpressao
        {
            get { return _itemsTipoImpressao; }
            set
            {
                _itemsTipoImpressao = value;
                RaisePropertyChanged(() => ItemsTipoImpressao);
            }
        }

        private ItemRadio _selectedItemTipoImpressao;
        public ItemRadio SelectedItemTipoImpressao
        {
            // Null reads as the value-0 print type, matching the default DoSave writes.
            get { return _selectedItemTipoImpressao ?? new ItemRadio(0, "Serviço"); }
            set
            {
                _selectedItemTipoImpressao = value;
                RaisePropertyChanged(() => SelectedItemTipoImpressao);
            }
        }

        /// <summary>
        /// These flags raise no change events when set. Code that changes them has to call
        /// RaisePropertyChanged itself, as Prepare and the SelectedItem setter do.
        /// </summary>
        public bool IsWeb { get; set; }
        public bool IsPedidoAmbos { get; set; }

        public bool ImpNaoFiscal { get; set; }

        public bool ExibePos { get; set; }

        /// <summary>
        /// Passed as the last argument to nearly every dialog and to the file and update services.
        /// Only the exception alerts in the two restore methods pass false instead.
        /// </summary>
        public bool _isSettings = true;

        public SettingsInicialViewModel(
            IDataServiceFactory dataServiceFactory,
            IFetchDataService fetchDataService,
            IUserDialogs userDialogs,
            IAwsService awsService,
            IDialogService dialogService,
            ITaskService task,
            IUpdateService updateService,
            IFileService fileService,
            IMvxNavigationService navigationService,
            ILoginService loginService) : base(navigationService)
        {
            _dataServiceFactory = dataServiceFactory;
            _dataService = dataServiceFactory.CreateFactory<Configuracao>();
            _dataServiceEmp = dataServiceFactory.CreateFactory<Empresa>();
            _dataServicePos = dataServiceFactory.CreateFactory<PosCadastrados>();
            _fetchDataService = fetchDataService;
            _userDialogs = userDialogs;
            _awsService = awsService;
            _dialogService = dialogService;
            _task = task;
            _updateService = updateService;
            _fileService = fileService;
            _loginService = loginService;
        }

        /// <summary>
        /// Runs as async void, so the fields and Items are filled after Prepare has already
        /// returned, and property-change events update the view once the reads finish. Exceptions
        /// thrown here are not returned to any caller.
        /// </summary>
        public async override void Prepare()
        {
            var config = await _dataService.Get(1);
            _items = new ObservableCollection<ItemRadio>();

            // A missing row is handled like the "both order types" setting: both order options are
            // offered and the current type comes from the persisted Settings.TipoPedido string.
            if (config == null || config.TipoPedido == TipoPedido.AmbosPedidos)
            {
                // The "4" value is read once: the type becomes PedidoExterno and the stored string
                // is reset to "0".
                if (Settings.TipoPedido == "4")
                {
                    Global.TipoPedido = TipoPedido.PedidoExterno;
                    Settings.TipoPedido = "0";
                }
                else
                {
                    // A web config forces type 2. Otherwise the persisted string is parsed, where
                    // null gives 0 and a non-numeric value throws FormatException.
                    Global.TipoPedido = (TipoPedido)(config?.IsWeb == true ? 2 : Convert.ToInt32(Settings.TipoPedido));
                }

                _items.Add(new ItemRadio(0, "Pedido Android"));
                _items.Add(new ItemRadio(1, "Comanda Eletrônica"));
            }
            else
            {
                // With a fixed order type, only the matching single option is listed, and Global
                // and Settings are aligned to the stored type.
                if (config.TipoPedido == TipoPedido.PedidoInterno)
                {
                    _items.Add(new ItemRadio(1, "Comanda Eletrônica"));
                }
                else
                {
                    _items.Add(new ItemRadio(0, "Pedido Android"));
                }

                Global.TipoPedido = config.TipoPedido;
                Settings.TipoPedido = ((int)config.TipoPedido).ToString();
            }

            // The NF-e/NFC-e option (value 2) is added for every configuration.
            _items.Add(new ItemRadio(2, "NF-e/NFC-e"));

            RaisePropertyChanged(() => Items);

            Global.ExibeOrcamento = config?.OrcamentoTablet ?? false;
            Global.IsWeb = config?.IsWeb ?? false;

            // Web mode overrides whatever order type was chosen above, both in memory and in
            // Settings.
            if (Global.IsWeb)
            {
                Global.TipoPedido = TipoPedido.Web;
                Settings.TipoPedido = ((int)Global.TipoPedido).ToString();
            }

            var empresa = await _dataServiceEmp.Get(1);

            _habilitarImpNaoFiscal = config?.HabilitarImpNaoFiscalPedAndroid ?? false;
            CaminhoBase = config?.CaminhoBase ?? "http://";
            CaminhoBaseSecundario = config?.CaminhoBaseSecundario ?? "http://";
            PortaBase = config?.PortaBase ?? 3000;
            SegundosSincronizacao = config?.SegundosSincronizacao ?? 0;
            TimeoutSincronizacao = config?.TimeoutSincronizacao ?? 120;
            CodigoEmpresaSincronizacao = config?.CodigoEmpresaSincronizacao ?? 0;
            ExibePos = Global.ModuloPos;

            await _dataServiceEmp.Update(empresa);

            DestinoSinc(config);

            // A null row or DateTime.MinValue shows "Não sincronizado". Otherwise a date such as 5
            // March 2021 14:07:09 is shown as "Última Sincronização: 05/03/2021, 14:07:09".
            DhUltimaSincronizacao = config?.DhUltimaSincronizacao == null || config.DhUltimaSincronizacao == DateTime.MinValue
                ? "Não sincronizado"
                : "Última Sincronização: " + config.DhUltimaSincronizacao.ToString("dd/MM/yyyy, HH:mm:ss");

            SerialTablet = config?.SerialTablet;

            // Maps the resolved type to a radio value. AmbosPedidos and Indefinido become
            // PedidoExterno, and other types keep their own numeric value, for example Web
            // selecting the NF-e/NFC-e entry.
            SelectedItem = new ItemRadio((int)(Global.TipoPedido == TipoPedido.AmbosPedidos || Global.TipoPedido == TipoPedido.Indefinido ? TipoPedido.PedidoExterno : Global.TipoPedido));
            SelectedItemImpressao = new ItemRadio(config?.TamanhoImpressao ?? 0);
            SelectedItemTipoImpressao = new ItemRadio(config?.TipoImpressao ?? 0);

            UsuarioWeb = config?.UsuarioWeb;
            SenhaWeb = config?.SenhaWeb;

            // Computed after the selections above, so the SelectedItem setter calls made during
            // Prepare still see the previous value of this flag.
            IsPedidoAmbos = config?.TipoPedido == TipoPedido.AmbosPedidos;

            RaisePropertyChanged(() => IsPedidoAmbos);
            RaisePropertyChanged(() => SelectedItem);
            RaisePropertyChanged(() => ExibePos);

            base.Prepare();
        }

        #region TelaSettings

        #region Propriedades

        private string _caminhoBase;
        public string CaminhoBase
        {
            get { return _caminhoBase; }
            set
            {
                this.RaiseAndSetIfChanged(ref _caminhoBase, value);
            }
        }

        private string _caminhoBaseSecundario;
        public string CaminhoBaseSecundario
        {
            get { return _caminhoBaseSecundario; }
            set
            {
                this.RaiseAndSetIfChanged(ref _caminhoBaseSecundario, value);
            }
        }

        private string _dhUltimaSincronizacao;
        public string DhUltimaSincronizacao
        {
            get { return _dhUltimaSincronizacao; }
            set
            {
                this.RaiseAndSetIfChanged(ref _dhUltimaSincronizacao, value);
            }
        }

        private string _destinoSincronizacao;
        public string DestinoSincronizacao
        {
            get { return _destinoSincronizacao; }
            set
            {
                this.RaiseAndSetIfChanged(ref _destinoSincronizacao, value);
            }
        }

        private string _ultimoEnderecoSucesso;
        public string UltimoEnderecoSucesso
        {
            get { return _ultimoEnderecoSucesso; }
            set
            {
                this.RaiseAndSetIfChanged(ref _ultimoEnderecoSucesso, value);
            }
        }

        private string _serialTablet;
        public string SerialTablet
        {
            // The getter returns display text, not the raw field. A stored "ab12" shows as
            // "Serial: AB12", and null shows as "Serial: NÃO GERADO". The setter still compares
            // and stores the raw value.
            get { return "Serial: " + (_serialTablet ?? "Não gerado").ToUpper(); }
            set
            {
                this.RaiseAndSetIfChanged(ref _serialTablet, value);
            }
        }

        private int _portaBase;
        public int PortaBase
        {
            get { return _portaBase; }
            set
            {
                this.RaiseAndSetIfChanged(ref _portaBase, value);
            }
        }

        private int _segundosSincronizacao;
        public int SegundosSincronizacao
        {
            get { return _segundosSincronizacao; }
            set
            {
                this.RaiseAndSetIfChanged(ref _segundosSincronizacao, value);
            }
        }

        private int _timeoutSincronizacao;
        public int TimeoutSincronizacao
        {
            get { return _timeoutSincronizacao; }
            set
            {
                this.RaiseAndSetIfChanged(ref _timeoutSincronizacao, value);
            }
        }

        private int _codigoEmpresaSincronizacao;
        public int CodigoEmpresaSincronizacao
        {
            get { return _codigoEmpresaSincronizacao; }
            set
            {
                this.RaiseAndSetIfChanged(ref _codigoEmpresaSincronizacao, value);
            }
        }

        private string _senhaWeb;
        public string SenhaWeb
        {
            get => _senhaWeb;
            set
            {
                this.RaiseAndSetIfChanged(ref _senhaWeb, value);
            }
        }

        private string _usuarioWeb;
        public string UsuarioWeb
        {
            get => _usuarioWeb;
            set
            {
                this.RaiseAndSetIfChanged(ref _usuarioWeb, value);
            }
        }

        #endregion

        #region Comandos

        /// <summary>
        /// Salva as configurações
        /// </summary>
        public MvxCommand Save
        {
            get
            {
                // Each read of this property creates a new command. The save shows the success
                // alert and hands the sync interval to the task service.
                return new MvxCommand(async () =>
                {
                    await DoSave(true);
                });
            }
        }

        /// <summary>
        /// Realiza a montagem e envio da configuração para client para salvar.
        /// </summary>
        private async Task DoSave(bool exibeDialog = false)
        {
            // The sync interval and timeout go into Global before anything is stored, so they are
            // set even if the database calls below fail.
            Global.AuxSegundoSinc = SegundosSincronizacao;
            Global.AuxTimeoutSinc = TimeoutSincronizacao;

            // Only the fields edited on this screen come from the view model, and row 1 is the
            // single configuration record. Text fields are trimmed, with null stored as an empty
            // string.
            var configObj = new Configuracao
            {
                CdConfiguracao = 1,
                CaminhoBase = (CaminhoBase ?? string.Empty).Trim(),
                CaminhoBaseSecundario = (CaminhoBaseSecundario ?? string.Empty).Trim(),
                PortaBase = PortaBase,
                SegundosSincronizacao = SegundosSincronizacao,
                TamanhoImpressao = SelectedItemImpressao?.Value as int? ?? 0,
                TipoImpressao = SelectedItemTipoImpressao?.Value as int? ?? 0,
                TimeoutSincronizacao = TimeoutSincronizacao,
                CodigoEmpresaSincronizacao = CodigoEmpresaSincronizacao,
                IsWeb = IsWeb,
                UsuarioWeb = UsuarioWeb,
                SenhaWeb = SenhaWeb,
            };

            var cfg = await _dataService.Get(1);

            // The first save inserts the screen values as they are. From here on cfg points at the
            // same object, so the order-type checks below read its TipoPedido.
            if (cfg == null)
            {
                await _dataService.Insert(configObj);
                cfg = configObj;
            }
            else
            {
                // Every column not edited here is copied from the stored row before Update, which
                // writes the whole object. A Configuracao field left out of this list would be
                // saved with its default value, replacing whatever the sync had stored.
                configObj.CdEmpresa = cfg.CdEmpresa;
                configObj.DhUltimaSincronizacao = cfg.DhUltimaSincronizacao;
                configObj.UltimoEnderecoSincSucesso = cfg.UltimoEnderecoSincSucesso;
                configObj.DhUltimaSincronizacaoPedido = cfg.DhUltimaSincronizacaoPedido;
                configObj.ControlaDadosPessoa = cfg.ControlaDadosPessoa;
                configObj.SincronizarPedido = cfg.SincronizarPedido;
                configObj.RelatorioZebrado = cfg.RelatorioZebrado;
                configObj.LimiteTablets = cfg.LimiteTablets;
                configObj.SalvarPedidoPendente = cfg.SalvarPedidoPendente;
                configObj.SerialTablet = cfg.SerialTablet;
                configObj.NomeDispositivo = cfg.NomeDispositivo;
                configObj.SincronizarSempre = cfg.SincronizarSempre;
                configObj.PermiteLetrasProduto = cfg.PermiteLetrasProduto;
                configObj.OrdenarComprados = cfg.OrdenarComprados;
                configObj.CdCondicaoPagamentoPadrao = cfg.CdCondicaoPagamentoPadrao;
                configObj.TipoPedido = cfg.TipoPedido;
                configObj.ExibeComissaoTablet = cfg.ExibeComissaoTablet;
                configObj.ConsultaMovCprTablet = cfg.ConsultaMovCprTablet;
                configObj.HabilitarVisitasTablet = cfg.HabilitarVisitasTablet;
                configObj.ExibirTodosMovCprTablet = cfg.ExibirTodosMovCprTablet;
                configObj.NaoPermitirNegativarPedido = cfg.NaoPermitirNegativarPedido;
                configObj.AdicaoSeparadaTablet = cfg.AdicaoSeparadaTablet;
                configObj.TrocaTablet = cfg.TrocaTablet;
                configObj.OrcamentoTablet = cfg.OrcamentoTablet;
                configObj.OrdemCompraTablet = cfg.OrdemCompraTablet;
                configObj.OrdemCompraCustoTablet = cfg.OrdemCompraCustoTablet;
                configObj.ModuloConsulta = cfg.ModuloConsulta;
                configObj.UtilizaImagemTablet = cfg.UtilizaImagemTablet;
                configObj.LiberaCodigoBarras = cfg.LiberaCodigoBarras;
                configObj.InserirEanTrib = cfg.InserirEanTrib;
                configObj.HabilitarImpNaoFiscalPedAndroid = cfg.HabilitarImpNaoFiscalPedAndroid;
                configObj.InserirProdutoDiretoPedAndroid = cfg.InserirProdutoDiretoPedAndroid;
                configObj.ManterLeitorBarrasAbertoPedAndroid = cfg.ManterLeitorBarrasAbertoPedAndroid;
                configObj.ExibirImagensImpressaoPedAndroid = cfg.ExibirImagensImpressaoPedAndroid;
                configObj.ExibirCodigoProdutoPedAndroid = cfg.ExibirCodigoProdutoPedAndroid;
                configObj.ExibirQuantidadePedAndroid = cfg.ExibirQuantidadePedAndroid;
                configObj.ExibirFormaPagtoPedAndroid = cfg.ExibirFormaPagtoPedAndroid;
                configObj.ExibirCustoProdutoAndroid = cfg.ExibirCustoProdutoAndroid;
                configObj.ExibirEanTribAndroid = cfg.ExibirEanTribAndroid;
                configObj.ExibirCnpjPreVendas = cfg.ExibirCnpjPreVendas;
                configObj.ExibirFretePedAndroid = cfg.ExibirFretePedAndroid;
                configObj.EnviaEmailSes = cfg.EnviaEmailSes;
                configObj.ExibirClientesSemVendedor = cfg.ExibirClientesSemVendedor;
                configObj.ContEstoqueTablet = cfg.ContEstoqueTablet;
                configObj.VisitasNaoObrigarGps = cfg.VisitasNaoObrigarGps;
                configObj.SemVeiculoOs = cfg.SemVeiculoOs;
                configObj.BuscarVeiculoOs = cfg.BuscarVeiculoOs;
                configObj.ImagemOrdemServico = cfg.ImagemOrdemServico;
                configObj.AplicarIndiceCondicaoPedido = cfg.AplicarIndiceCondicaoPedido;
                configObj.UsuarioPos = cfg.UsuarioPos;
                configObj.SenhaPos = cfg.SenhaPos;
                configObj.SerialPos = cfg.SerialPos;
                configObj.IdCobranca = cfg.IdCobranca;
                configObj.SeqCobranca = cfg.SeqCobranca;
                configObj.ChaveAssinatura = cfg.ChaveAssinatura;
                configObj.TokenGeneratedTime = cfg.TokenGeneratedTime;
                configObj.ProdutoSugeridoAndroid = cfg.ProdutoSugeridoAndroid;
                configObj.BILimiteSugestao = cfg.BILimiteSugestao;
                configObj.BIMesesSugestao = cfg.BIMesesSugestao;
                configObj.BIQtDesvioPadrao = cfg.BIQtDesvioPadrao;
                configObj.EmiteNfcePos = cfg.EmiteNfcePos;
                configObj.PesquisaProdutoAvancada = cfg.PesquisaProdutoAvancada;

                await _dataService.Update(configObj);
            }

            _habilitarImpNaoFiscal = configObj?.HabilitarImpNaoFiscalPedAndroid ?? false;
            // Uses the stored non-fiscal-printing flag just copied from cfg. On a first insert
            // that flag keeps its default value.
            ImpNaoFiscal = configObj.IsWeb || configObj.HabilitarImpNaoFiscalPedAndroid;

            // When both order types are allowed, the type comes from the radio selection.
            // Otherwise the stored type wins and the selection is ignored.
            IsPedidoAmbos = cfg.TipoPedido == TipoPedido.AmbosPedidos;
            if (IsPedidoAmbos)
            {
                Global.TipoPedido = (TipoPedido)(int)SelectedItem.Value;
                Settings.TipoPedido = ((int)Global.TipoPedido).ToString();
            }
            else
            {
                Global.TipoPedido = configObj?.TipoPedido ?? TipoPedido.PedidoExterno;
                Settings.TipoPedido = ((int)Global.TipoPedido).ToString();
            }

            Global.IsWeb = configObj?.IsWeb ?? false;
            // Applied after the branch above so that web mode always replaces the type chosen
            // there, both in Global and in Settings.
            if (Global.IsWeb)
            {
                Global.TipoPedido = TipoPedido.Web;
                Settings.TipoPedido = ((int)Global.TipoPedido).ToString();
            }

            // Refreshes the feature flags the rest of the app reads from Global. OrdenarComprados
            // falls back to true and the others fall back to false or 0.
            Global.ExibeOrcamento = configObj?.OrcamentoTablet ?? false;
            Global.ExibeTroca = configObj?.TrocaTablet ?? false;
            Global.ExibeOrdemCompra = configObj?.OrdemCompraTablet ?? false;
            Global.ExibeCustoOrdemCompra = configObj?.OrdemCompraCustoTablet ?? false;
            Global.ExibeImagem = configObj?.UtilizaImagemTablet ?? false;
            Global.LiberaCodigoBarras = configObj?.LiberaCodigoBarras ?? false;
            Global.InserirEanTrib = configObj?.InserirEanTrib ?? false;
            Global.OrdernarComprados = configObj?.OrdenarComprados ?? true;
            Global.CondicaoPagamentoPadrao = configObj?.CdCondicaoPagamentoPadrao ?? 0;
            Global.ModuloConsulta = configObj?.ModuloConsulta ?? false;
            Global.SemVeiculoOs = configObj?.SemVeiculoOs ?? false;
            Global.BuscarVeiculoOs = configObj?.BuscarVeiculoOs ?? false;
            Global.ImagemOrdemServico = configObj?.ImagemOrdemServico ?? false;
            Global.ExibirProdutoSugerido = configObj?.ProdutoSugeridoAndroid ?? false;
            // Only the Save command passes true. DoSincronizar saves silently and starts no task.
            if (exibeDialog)
            {
                _dialogService.Alert("A configuração foi salva com sucesso.", "Configuração salva", "Ok", null, null, null, null, false, _isSettings);
                _task.StartTask(SegundosSincronizacao, _fetchDataService, _dataServiceFactory, _dialogService, _fileService, true);
            }
        }

        /// <summary>
        /// Sincroniza todas as base de dados no tablet.
        /// </summary>
        public MvxCommand Sincronizar
        {
            // A new command is created on each read, and it awaits a normal (not complete) sync.
            get { return new MvxCommand(async () => await DoSincronizar()); }
        }

        /// <summary>
        /// Sincroniza todas as base de dados no tablet.
        /// </summary>
        public MvxCommand SincronizarCompleto
        {
            get { return new MvxCommand(DoSincronizarCompleto); }
        }


        /// <summary>
        /// Asks for confirmation first. DoSincronizar(true) is passed as the callback of the Sim
        /// button, and Não does nothing.
        /// </summary>
        private void DoSincronizarCompleto()
        {
            _dialogService.Alert("A não ser que seja solicitada a sincronização completa tenha preferência pela normal." +
                                 "\nÉ aconselhavel estar conectado em uma rede wireless para realizar a sincronização completa.",
                                 "Deseja realizar a sincronização completa?", "Sim", "Não",
                                 new Action<object>(async obj => await DoSincronizar(true)), null, null, false, _isSettings);
        }

        ///<summary>
        /// Sincoroniza as tabelas necessarias para o funcionamento do sistema.
        /// </summary>
        private async Task DoSincronizar(bool completo = false)
        {
            // The order type is read before saving so it can be compared with the value after the
            // sync. A missing row counts as PedidoExterno.
            var tipoPedido = (await _dataService.Get(1))?.TipoPedido ?? TipoPedido.PedidoExterno;
            // Screen values are stored before syncing, so the sync runs with the addresses and
            // timeouts currently on screen.
            await DoSave();
            IProgressDialog p = _userDialogs.Progress("Sincronizando");
            p.Show();
            // The progress dialog is passed into the sync so it can update it. An empty or null
            // message means success, and any other text is shown as the error.
            string msg = await _fetchDataService.SincronizarTudo(_dataServiceFactory, p, _fileService, completo);
            p.Hide();
            if (!string.IsNullOrEmpty(msg))
                _userDialogs.Alert(msg, "Erro ao sincronizar", "Ok");
            else
                _userDialogs.Alert("Os dados foram sincronizados", "Sincronizado com sucesso", "Ok");

            // The row is read again because the sync may have changed it. Every bound field is
            // refreshed from it using the same defaults as Prepare.
            var config = await _dataService.Get(1);

            var empresa = await _dataServiceEmp.Get(1);

            CaminhoBase = config?.CaminhoBase ?? "http://";
            CaminhoBaseSecundario = config?.CaminhoBaseSecundario ?? "http://";
            PortaBase = config?.PortaBase ?? 3000;
            SegundosSincronizacao = config?.SegundosSincronizacao ?? 0;
            TimeoutSincronizacao = config?.TimeoutSincronizacao ?? 120;
            CodigoEmpresaSincronizacao = config?.CodigoEmpresaSincronizacao ?? 0;

            DhUltimaSincronizacao = config?.DhUltimaSincronizacao == null || config.DhUltimaSincronizacao == DateTime.MinValue
                ? "Não sincronizado"
                : "Última Sincronização: " + config.DhUltimaSincronizacao.ToString("dd/MM/yyyy, HH:mm:ss");

            DestinoSinc(config);

            SerialTablet = config?.SerialTablet;
            SelectedItemImpressao = new ItemRadio(config?.TamanhoImpressao ?? 0);
            SelectedItemTipoImpressao = new ItemRadio(config?.TipoImpressao ?? 0);

            UsuarioWeb = config?.UsuarioWeb;
            SenhaWeb = config?.SenhaWeb;

            IsPedidoAmbos = config?.TipoPedido == TipoPedido.AmbosPedidos;

            ExibePos = Global.ModuloPos;

            RaisePropertyChanged(() => IsPedidoAmbos);

            // The order options are rebuilt only when the stored order type changed during the
            // sync. This uses the same list rules as Prepare but without the Settings "4"
            // handling.
            if (config != null && config.TipoPedido != tipoPedido)
            {
                _items = new ObservableCollection<ItemRadio>();
                if (config.TipoPedido == TipoPedido.AmbosPedidos)
                {
                    _items.Add(new ItemRadio(0, "Pedido Android"));
                    _items.Add(new ItemRadio(1, "Comanda Eletrônica"));
                }
                else if (config.TipoPedido == TipoPedido.PedidoInterno)
                {
                    _items.Add(new ItemRadio(1, "Comanda Eletrônica"));
                }
                else
                {
                    _items.Add(new ItemRadio(0, "Pedido Android"));
                }
                _items.Add(new ItemRadio(2, "NF-e/NFC-e"));

                RaisePropertyChanged(() => Items);
                RaisePropertyChanged(() => SelectedItem);
            }

            // Same resolution as in DoSave: the radio selection when both types are allowed,
            // otherwise the stored type, with PedidoExterno when there is no row.
            if (IsPedidoAmbos)
            {
                Global.TipoPedido = (TipoPedido)(int)SelectedItem.Value;
                Settings.TipoPedido = ((int)Global.TipoPedido).ToString();
            }
            else
            {
                Global.TipoPedido = config?.TipoPedido ?? TipoPedido.PedidoExterno;
                Settings.TipoPedido = ((int)Global.TipoPedido).ToString();
            }

            // Global.IsWeb is refreshed here, but unlike DoSave and Prepare, this method does not
            // replace TipoPedido with Web.
            Global.IsWeb = config?.IsWeb ?? false;

            Global.ExibeTroca = config?.TrocaTablet ?? false;
            Global.ExibeOrcamento = config?.OrcamentoTablet ?? false;
            Global.ExibeOrdemCompra = config?.OrdemCompraTablet ?? false;
            Global.ExibeCustoOrdemCompra = config?.OrdemCompraCustoTablet ?? false;
            Global.ExibeImagem = config?.UtilizaImagemTablet ?? false;
            Global.LiberaCodigoBarras = config?.LiberaCodigoBarras ?? false;
            Global.InserirEanTrib = config?.InserirEanTrib ?? false;
            Global.OrdernarComprados = config?.OrdenarComprados ?? true;
            Global.CondicaoPagamentoPadrao = config?.CdCondicaoPagamentoPadrao ?? 0;
            Global.ModuloConsulta = config?.ModuloConsulta ?? false;
            Global.SemVeiculoOs = config?.SemVeiculoOs ?? false;
            Global.BuscarVeiculoOs = config?.BuscarVeiculoOs ?? false;
            Global.ImagemOrdemServico = config?.ImagemOrdemServico ?? false;
            Global.ExibirProdutoSugerido = config?.ProdutoSugeridoAndroid ?? false;
        }

        /// <summary>
        /// Builds the two status lines from the stored order type and last successful address. A
        /// null row clears both lines.
        /// </summary>
        private void DestinoSinc(Configuracao config)
        {
            if (config == null)
            {
                DestinoSincronizacao = "";
                UltimoEnderecoSucesso = "";
                return;
            }

            // These are separate ifs, not an else chain. For types that match none of them, such
            // as AmbosPedidos or Web, DestinoSincronizacao keeps whatever text it had before.
            if (config.TipoPedido == TipoPedido.OrdemServico)
            {
                DestinoSincronizacao = "Sincronizando com Ordem de Serviço";
            }

            if (config.TipoPedido == TipoPedido.PedidoExterno)
            {
                // For PedidoExterno, SincronizarPedido chooses between the budget target and the
                // external-order target.
                if (!config.SincronizarPedido)
                {
                    DestinoSincronizacao = "Sincronizando com Orçamento";
                }
                else
                {
                    DestinoSincronizacao = "Sincronizando com Pedido Externo";
                }
            }

            if (config.TipoPedido == TipoPedido.PedidoInterno)
            {
                DestinoSincronizacao = "Sincronizando com Pedido Interno";
            }

            // An empty address leaves the previous UltimoEnderecoSucesso text in place instead of
            // clearing it.
            if (!string.IsNullOrEmpty(config.UltimoEnderecoSincSucesso))
                UltimoEnderecoSucesso = "Último End. Sucesso: " + config.UltimoEnderecoSincSucesso;
        }

        /// <summary>
        /// Chama a tela de configuração de POS
        /// </summary>
        public MvxCommand ConfigurarPos
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    // POS setup opens only after configuration row 1 exists, and the list screen
                    // gets an empty PosCadastrados as its parameter. Without a row the user is
                    // warned and the background task is started with the current interval.
                    if (await VerificaConfiguracoes())
                    {
                        await NavigationService.Navigate<PosControleListViewModel, PosCadastrados>(new PosCadastrados());
                    }
                    else
                    {
                        _dialogService.Alert("Antes de prosseguir, faça as configurações iniciais e salve.",
                                             "Configurações necessárias", "OK", null, null, null, null, false, _isSettings);
                        _task.StartTask(SegundosSincronizacao, _fetchDataService, _dataServiceFactory, _dialogService, _fileService, true);
                    }
                });
            }
        }

        /// <summary>
        /// Atualiza a aplicação
        /// </summary>
        public MvxCommand AtualizarSistema
        {
            get
            {
                return new MvxCommand(DoPerguntaAtualizarSistema);
            }
        }

        /// <summary>
        /// Realiza o backup da base
        /// </summary>
        public MvxCommand ExportarBase
        {
            get
            {
                return new MvxCommand(DoExportarBase);
            }
        }

        /// <summary>
        /// Restaura a base a partir de um backup
        /// </summary>
        public MvxCommand ImportarBase
        {
            get
            {
                return new MvxCommand(DoImportarBase);
            }
        }

        #endregion

        #endregion

        #region Métodos

        /// <summary>
        /// Tries to log in again before leaving. A successful login goes to the home screen and a
        /// failed one goes to the login screen. As async void, errors are not returned to any
        /// caller.
        /// </summary>
        public async override void VoltarPressionado()
        {
            await _loginService.Login();
            if (_loginService.IsAuthenticated)
            {
                await NavigationService.Navigate<HomeViewModel>();
            }
            else
            {
                await NavigationService.Navigate<LoginViewModel>();
            }
        }

        /// <summary>
        /// True only when configuration row 1 exists. Its content is not checked.
        /// </summary>
        private async Task<bool> VerificaConfiguracoes()
        {
            return await _dataService.Get(1) != null;
        }

        private void DoExportarBase()
        {
            // UploadSqliteS3 runs when the user confirms with Sim. It then asks for online or
            // local backup.
            _dialogService.Alert("É aconselhavel estar conectado em uma rede wireless para o upload da base.", "Deseja realizar o Backup?", "Sim", "Não", UploadSqliteS3, null, null, false, _isSettings);
        }

        private void UploadSqliteS3(object obj)
        {
            // Online runs the S3 upload and Local runs the same upload with apenasLocal set. The
            // message says a local backup goes to the downloads folder.
            _dialogService.Alert("Quando feito o backup local, o arquivo será salvo na pasta de downloads.", "Como deseja fazer o backup?",
                             "Online", "Local", async o => await RealizaBackupOnline(), async o => await RealizaBackupLocal(), 
                             null, false, _isSettings);
        }

        private async Task RealizaBackupLocal()
        {
            await RealizarBackup(true);
        }

        private async Task RealizaBackupOnline()
        {
            await RealizarBackup();
        }

        /// <summary>
        /// Returns without any message when there is no configuration row. The serial stored in
        /// that row names the backup key.
        /// </summary>
        private async Task RealizarBackup(bool apenasLocal = false)
        {
            Configuracao cfg = await _dataService.Get(1);
            if (cfg == null)
            {
                return;
            }
            IProgressDialog p = _userDialogs.Loading("Enviando");
            p.Show();
            // The local database file name is taken from Global.CaminhoBase, and the key is
            // BackupTablet/<serial>.db3. The apenasLocal flag is passed through to the AWS
            // service.
            string msg = await _awsService.UploadS3(Path.GetFileName(Global.CaminhoBase), $"BackupTablet/{cfg.SerialTablet}.db3", "application/octet-stream", null, apenasLocal);
            p.Hide();
            // An empty or whitespace result counts as success. A result such as "timeout" shows
            // "Backup realizado com erro.\ntimeout." with the title "Erro".
            _dialogService.Alert($"Backup realizado com {(string.IsNullOrWhiteSpace(msg) ? "sucesso" : "erro.\n" + msg)}.", string.IsNullOrWhiteSpace(msg) ? "Sucesso" : "Erro", "Ok", null, null, null, null, false, _isSettings);
        }

        private void DoImportarBase()
        {
            // When PermissoesArquivos returns true, the import stops here and the user is told to
            // retry after granting file access.
            if (_fileService.PermissoesArquivos(_isSettings))
            {
                _dialogService.Alert("Não foi possível acessar os arquivos. Tente novamente depois de permitir acesso aos arquivos.", "Tente novamente", "Ok", null, null, null, null, false, _isSettings);
                return;
            }

            // The Arquivo button restores from a picked file and the Serial button restores from
            // the S3 backup of a given serial.
            _dialogService.Alert("Você pode optar por importar a base a partir do seu serial antigo ou a partir de um arquivo de backup no seu celular.", "Como deseja importar?",
                                 "Arquivo", "Serial", async o => await ImportaDeArquivo(), async o => await ImportaDeSerial(),
                                 null, false, _isSettings);
        }

        private async Task ImportaDeSerial()
        {
            try
            {
                PromptResult serial = await _userDialogs.PromptAsync("Informe o serial");

                // A cancelled prompt ends the restore without any message.
                if (!serial.Ok)
                {
                    return;
                }

                // The typed serial is lower-cased before building the key, so "AB12" downloads
                // BackupTablet/ab12.db3.
                string serialUpper = (serial?.Text ?? "").ToLower();

                if (string.IsNullOrWhiteSpace(serialUpper))
                {
                    _dialogService.Alert("O serial não foi informado", "Erro ao preparar restauração", "Ok", null, null, null, null, false, _isSettings);
                    return;
                }

                IProgressDialog p = _userDialogs.Loading("Restaurando");
                p.Show();

                // The download goes to Global.CaminhoBase with "restore" appended. No file is
                // replaced at this point.
                bool downloadOk = await _awsService.DownloadS3(Global.CaminhoBase + "restore", "BackupTablet/" + serialUpper + ".db3");

                if (!downloadOk)
                {
                    _dialogService.Alert("Não foi possível fazer o download da base pelo serial", "Erro ao preparar restauração", "Ok", null, null, null, null, false, _isSettings);
                    p.Hide();
                    return;
                }

                p.Hide();

                // finalizarAplicacao is the callback for the Ok button, so the app closes only
                // after the user acknowledges.
                _dialogService.Alert("A base foi preparada, o sistema precisará ser fechado para concluir a restauração", "Base preparada", "Ok", null, finalizarAplicacao, null, null, false, _isSettings);

            }
            catch (Exception ex)
            {
                // Any exception, including from the prompt or the download, is shown by its
                // message. The progress dialog is not hidden on this path.
                _dialogService.Alert(ex.Message, "Problemas para restaurar base", "Ok", null, null, null, null, false, false);
            }
        }

        /// <summary>
        /// Takes an object so it can be used directly as a dialog callback. It clears the saved
        /// user code, name and password before closing the app.
        /// </summary>
        private void finalizarAplicacao(object obj)
        {
            Settings.CodigoUsuario = null;
            Settings.NomeUsuario = null;
            Settings.SenhaUsuario = null;

            _fileService.FinalizaAplicacao();
        }

        private async Task ImportaDeArquivo()
        {
            try
            {
                _dialogService.Alert("A base foi preparada, o sistema precisará ser fechado para concluir a restauração", "Base preparada", "Ok", null, null, null, null, false, _isSettings);

                // Only a non-empty path ending in "db3" is accepted. The check is case-sensitive,
                // so a path ending in ".DB3" is rejected.
                var file = await CrossFilePicker.Current.PickFile();
                if (file != null && !string.IsNullOrWhiteSpace(file.FilePath) && file.FilePath.EndsWith("db3"))
                {
                    // The file is copied to the same restore path the serial download uses. On
                    // success the app closes immediately without another prompt.
                    if (_fileService.CopiaArquivo(file.FilePath, Global.CaminhoBase + "restore"))
                    {
                        finalizarAplicacao(null);
                        return;
                    }

                    _dialogService.Alert("Não foi possível preparar a base para restauração", "Erro ao preparar restauração", "Ok", null, null, null, null, false, _isSettings);
                    return;
                }

                _dialogService.Alert("Não foi possível identificar um arquivo para fazer a restauração", "Erro ao preparar restauração", "Ok", null, null, null, null, false, _isSettings);
            }
            catch (Exception ex)
            {
                _dialogService.Alert(ex.Message, "Problemas para restaurar base", "Ok", null, null, null, null, false, false);
            }
        }

        /// <summary>
        /// DoAtualizarSistema runs only when the user confirms with Sim.
        /// </summary>
        private void DoPerguntaAtualizarSistema()
        {
            _dialogService.Alert("É aconselhavel estar conectado em uma rede wireless para atualizar a aplicação.", "Deseja atualizar a aplicação?", "Sim", "Não", async o => await DoAtualizarSistema(o), null, null, false, _isSettings);
        }

        private async Task DoAtualizarSistema(object obj)
        {
            Configuracao conf = await _dataService.Get(1);

            // A missing configuration row does not block the update. Only a stored true value for
            // BloqueiaAtualizacaoMobile does.
            if (conf?.BloqueiaAtualizacaoMobile ?? false)
            {
                _dialogService.Alert("A atualização foi bloqueada pelo administrador do sistema.", "Não é possível atualizar", "Ok", null, null, null, null, false, _isSettings);
                return;
            }

            IProgressDialog p = _userDialogs.Loading("Atualizando");
            p.Show();
            // The URL comes from Global, and the dialog service and _isSettings are passed on to
            // the update service. A false result shows a generic error once the loading dialog is
            // hidden.
            bool result = await _updateService.AtualizaAplicacao(Global.UrlAtualizacao, _dialogService, _isSettings);
            p.Hide();
            if (!result)
            {
                _dialogService.Alert("Não foi possível atualizar, verifique.", "Erro ao atualizar", "Ok", null, null, null, null, false, _isSettings);
            }
        }

        #endregion
    }
}
