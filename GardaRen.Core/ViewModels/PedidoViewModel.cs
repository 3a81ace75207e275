/*
 * Backs the order-editing screen. Inicio loads the Pedido it is given and resolves its customer,
 * payment condition, payment form and price table through per-entity data services. It also copies
 * display flags from the first Configuracao row. Commands then change the shared _pedido and
 * ItemPedidoList: they add items from the product search screen, the barcode reader or a typed
 * code, and check discount, surcharge, freight, stock and price rules. Salvar writes the header
 * and then each item, and can sync the order to the web. Finalizing runs permission, working-hour
 * and content checks, asks for confirmation and saves with Situacao set to Finalizado.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmValidation;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace GardaRen.Core.ViewModels
{
    /// <summary>
    /// View model for one order that also serves budgets, exchanges and purchase orders. TrocaAtiva
    /// and OrdemCompraAtiva mostly choose the wording of alerts and confirmations. They are carried
    /// back to PedidoListViewModel each time the screen returns to the list, so the list reopens in
    /// the same mode.
    /// </summary>
    public class PedidoViewModel : BaseViewModel<Pedido>
    {
        private IDialogService _dialogService;
        private IFileService _fileService;
        private IMontaDocumentoService _montaDocumentoService;
        /// <summary>
        /// Kept alongside the typed services because SincronizarMovimento, MontaDocumento,
        /// MontaDocNaoFiscal and EnviaEmail receive the factory itself rather than a single
        /// service.
        /// </summary>
        private IDataServiceFactory _dataServiceFactory;
        
        /// <summary>
        /// Each typed service is created once in the constructor. Queries that return other types,
        /// such as TabelaPreco, MovCpr or Scalar rows, are also sent through this Pedido service
        /// with a type argument.
        /// </summary>
        private readonly IDataService<Pedido> _dataService;
        private readonly IDataService<ItemPedido> _dataServiceItem;
        private readonly IDataService<Pessoa> _dataServicePessoa;
        private readonly IDataService<Produto> _dataServiceProduto;
        private readonly IDataService<CondicaoPagamento> _dataServiceCondicao;
        private readonly IDataService<FormaPagamento> _dataServiceFormaPagto;
        private readonly IDataService<TabelaPreco> _dataServiceTabelaPreco;
        private readonly IDataService<MovCpr> _dataServiceMovContas;
        private readonly IDataService<Configuracao> _dataServiceConfiguracao;
        private readonly IDataService<HorarioFuncionamento> _dataServiceHorarioFuncionamento;
        private readonly IDataService<DataHora> _dataServiceDataHora;
        private readonly IDataService<Funcionario> _dataServiceFuncionario;

        private IUserDialogs _userDialogs;
        private IFetchDataService _fetchDataService;
        private IMvxNavigationService _navigationService;

        /// <summary>
        /// Set by the view. Invoked with the order and its item collection after the barcode
        /// callback or a typed code adds an item, so the view can redraw the item list from the
        /// current data.
        /// </summary>
        public Action<Pedido, MvxObservableCollection<ItemPedido>> InicioItensPedido;
        /// <summary>
        /// Invoked at the very end of InserirProduto, after the code and quantity fields have been
        /// reset, so the view can put the cursor back on the product code entry.
        /// </summary>
        public Action FocoProduto { get; set; }

        private string FonteBase { get; set; }
        private float TamanhoFonte { get; set; }
        private float[] Widths { get; set; }

        /// <summary>
        /// True only while InserirProdutoLeitora awaits DoCallbackLeitorBarras. Both code-entry
        /// handlers return at once while it is set, so focus or text events raised during an
        /// insertion, including the clearing of CodigoProduto, do not start a second lookup.
        /// </summary>
        private bool _inserindoProdutoLeitora = false;
        /// <summary>
        /// Copied from Configuracao.AplicarIndiceCondicaoPedido in Inicio. AplicarIndice does
        /// nothing unless this is true, so the payment-condition index only turns into discount or
        /// surcharge percentages when the configuration enables it.
        /// </summary>
        private bool _aplicarIndice = false;

        public PedidoViewModel(
            IDataServiceFactory dataServiceFactory,
            IDialogService dialogService,
            IUserDialogs userDialogs,
            IMontaDocumentoService montaDocumentoService,
            IMvxNavigationService navigationService,
            IFetchDataService fetchDataService,
            IFileService fileService
            ) : base(navigationService)
        {
            // The factory is stored before the typed services are built from it. The base class
            // receives the navigation service used through NavigationService, and
            // _navigationService keeps the injected instance for DoTouchContasAbertas.
            _dataServiceFactory = dataServiceFactory;
            _dataService = dataServiceFactory.CreateFactory<Pedido>();
            _dataServiceItem = dataServiceFactory.CreateFactory<ItemPedido>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
            _dataServiceProduto = dataServiceFactory.CreateFactory<Produto>();
            _dataServiceCondicao = dataServiceFactory.CreateFactory<CondicaoPagamento>();
            _dataServiceFormaPagto = dataServiceFactory.CreateFactory<FormaPagamento>();
            _dataServiceTabelaPreco = dataServiceFactory.CreateFactory<TabelaPreco>();
            _dataServiceMovContas = dataServiceFactory.CreateFactory<MovCpr>();
            _dataServiceConfiguracao = dataServiceFactory.CreateFactory<Configuracao>();
            _dataServiceHorarioFuncionamento = dataServiceFactory.CreateFactory<HorarioFuncionamento>();
            _dataServiceDataHora = dataServiceFactory.CreateFactory<DataHora>();
            _dataServiceFuncionario = dataServiceFactory.CreateFactory<Funcionario>();

            _dialogService = dialogService;
            _userDialogs = userDialogs;
            _montaDocumentoService = montaDocumentoService;
            _fetchDataService = fetchDataService;
            _fileService = fileService;
            _navigationService = navigationService;
        }

        /// <summary>
        /// Called by the view with the order and its item collection each time the screen is shown,
        /// including on return from search screens. The steps run in a fixed order: configuration
        /// flags, then the selected entities, then items, then the index. The finally block hides
        /// the loading indicator on every path, including the early return for seller 0 and any
        /// exception.
        /// </summary>
        public async Task Inicio(Pedido pedido, MvxObservableCollection<ItemPedido> itensPedido)
        {
            try
            {
                // A seller code of 0 blocks the whole screen. The alert's action goes back to the
                // list using the mode flags of the previous _pedido, with null-conditional access
                // because _pedido may still be unset on a first load.
                if (GardaRen.Core.Helpers.Global.CdVendedor == 0)
                {
                    _dialogService.Alert("É necessário estar logado com um usuário diferente de 0.", "Vendedor inválido", "OK", null,
                    new Action<object>(async (o) =>
                    {
                        await NavigationService.Navigate<PedidoListViewModel, Pedido>(
                            new Pedido()
                            {
                                TrocaAtiva = this._pedido?.TrocaAtiva ?? false,
                                OrdemCompraAtiva = this._pedido?.OrdemCompraAtiva ?? false,
                            }
                        );
                    }));
                    // Returning here leaves Pedido, the selections and the flags exactly as they
                    // were before the call.
                    return;
                }

                // Only the row count of this query is used. Inactive tables and internal code 0
                // are excluded, so an empty result hides the price-table field and stops a default
                // table from being chosen further down.
                List<TabelaPreco> tabelaPrecoList = await _dataService.Query
                    <TabelaPreco>("SELECT DISTINCT CdTabelaPrecoInterno FROM TabelaPreco WHERE (Inativo = 0 OR Inativo IS NULL) AND CdTabelaPrecoInterno <> 0");
                // Example: two active tables, a seller without BloqueiaTabelaPreco, and a normal
                // order gives true. A purchase order (OrdemCompra) or a blocked seller gives
                // false, whatever tables exist.
                ExibeTabelaPreco = tabelaPrecoList.Count > 0 && !Global.Vendedor.BloqueiaTabelaPreco && !pedido.OrdemCompra;

                // Must be set before SelectedPessoa is assigned below, because that setter starts
                // BuscaContasPessoa, which reads IsConsultaContas to decide whether to query the
                // customer's accounts at all.
                this.IsConsultaContas = Global.ConsultaMovCprTablet && !Global.Vendedor.BloqueiaConsultaContas;

                List<Configuracao> configList = await _dataServiceConfiguracao.Query<Configuracao>("SELECT * FROM Configuracao");
                // Only the first Configuracao row is used. When the table is empty, the display
                // flags keep their previous values, _aplicarIndice stays as it was, and
                // ModuloRelPedidoTablet becomes false through the null-conditional below.
                Configuracao cep = configList != null ? configList.FirstOrDefault() : null;
                if (cep != null)
                {
                    ExibeDataPedido = cep.DataEntregaPedAndroid;
                    ExibeImpNaoFiscal = cep.HabilitarImpNaoFiscalPedAndroid;
                    InserirProdutoDireto = cep.InserirProdutoDiretoPedAndroid;
                    ManterLeitorAberto = cep.ManterLeitorBarrasAbertoPedAndroid;
                    ExibirCodigoProduto = cep.ExibirCodigoProdutoPedAndroid;
                    ExibirQuantidadeProduto = cep.ExibirQuantidadePedAndroid;
                    ExibirFrete = cep.ExibirFretePedAndroid;
                    ExibirFormaPagto = cep.ExibirFormaPagtoPedAndroid;
                    _aplicarIndice = cep.AplicarIndiceCondicaoPedido;
                }

                // A fresh dictionary drops messages left by an earlier Validate call, so stale
                // errors are not shown on the reloaded screen.
                Errors = new ObservableDictionary<string, string>();
                // An unset DateTime holds DateTime.MinValue. A new order therefore gets the
                // current date and time when it is first opened, while an existing DtPedido is
                // kept.
                if (pedido.DtPedido == DateTime.MinValue)
                {
                    pedido.DtPedido = DateTime.Now;
                }

                // Assigned before the customer block because the observation check below reads and
                // sets flags through Pedido.
                Pedido = pedido;

                // The customer is loaded from storage only when a code is present and no object is
                // attached yet. An attached Pessoa, for example one chosen on PessoaListViewModel,
                // is reused as it is.
                if (pedido.CdPessoa > 0)
                {
                    if (pedido.Pessoa == null)
                    {
                        pedido.Pessoa = await _dataServicePessoa.Get(pedido.CdPessoa);
                    }
                    SelectedPessoa = pedido.Pessoa;

                    // The customer's observation is shown once per order, and only for situation
                    // 5, TipoVenda 1 and a non-empty text. ObsClienteJaInformada is set right
                    // after, so later Inicio calls on the same Pedido skip the alert.
                    if (pedido.Situacao == 5 && SelectedPessoa.TipoVenda == 1 && !Pedido.ObsClienteJaInformada && !string.IsNullOrEmpty(SelectedPessoa?.Observacao))
                    {
                        _dialogService.Alert(SelectedPessoa.Observacao, "Cliente com observação", "Ok");
                        Pedido.ObsClienteJaInformada = true;
                    }
                }
                else
                {
                    SelectedPessoa = null;
                }

                // Same pattern as the customer: fetch by code only when nothing is attached, then
                // select it. A code of 0 clears the selection, which also empties
                // DescricaoCondicao through the setter.
                if (pedido.CdCondicaoPagamento > 0)
                {
                    if (pedido.CondicaoPagamento == null)
                    {
                        pedido.CondicaoPagamento = await _dataServiceCondicao.Get(pedido.CdCondicaoPagamento);
                    }
                    SelectedCondicao = pedido.CondicaoPagamento;
                }
                else
                {
                    SelectedCondicao = null;
                }

                // Same fetch-or-reuse pattern for the payment form. A zero code leaves
                // SelectedFormaPagto null and DescricaoFormaPagto empty.
                if (pedido.CdFormaPagamento > 0)
                {
                    if (pedido.FormaPagamento == null)
                    {
                        pedido.FormaPagamento = await _dataServiceFormaPagto.Get(pedido.CdFormaPagamento);
                    }
                    SelectedFormaPagto = pedido.FormaPagamento;
                }
                else
                {
                    SelectedFormaPagto = null;
                }

                // The order always takes the seller currently logged in, replacing any stored
                // value, before the price-table logic uses CdVendedor to find the Funcionario.
                pedido.CdVendedor = Global.CdVendedor;
                pedido.ModuloRelPedidoTablet = cep?.HabilitarProdutosEmPedidoTablet ?? false;

                // Price-table precedence: an explicit CdTabelaPreco on the order wins. Otherwise,
                // when active tables exist and the order is not a purchase order, the customer's
                // table is used, then the seller's table, then none. In the two fallbacks,
                // SelectedTabelaPreco takes pedido.TabelaPreco, but CdTabelaPreco on the order
                // stays 0 until Salvar copies it.
                if (pedido.CdTabelaPreco > 0)
                {
                    if (pedido.TabelaPreco == null)
                    {
                        pedido.TabelaPreco = await _dataServiceTabelaPreco.Get(pedido.CdTabelaPreco);
                    }
                    SelectedTabelaPreco = pedido.TabelaPreco;
                }
                else
                {
                    if (tabelaPrecoList.Count > 0 && !pedido.OrdemCompra)
                    {
                        // The Funcionario is read only to compare tables. The table fetched here
                        // is always the customer's. Example: attached table 3 and seller table 3
                        // keeps the attached object; seller table 5, or nothing attached, reloads
                        // the customer's table.
                        if (pedido?.Pessoa?.CdTabelaPreco > 0)
                        {
                            Funcionario funcionario = await _dataServiceFuncionario.Get(g => g.CdFuncionario == pedido.CdVendedor);
                            if (pedido.TabelaPreco == null || pedido.TabelaPreco?.CdTabelaPreco != funcionario?.CdTabelaPreco)
                            {
                                pedido.TabelaPreco = await _dataServiceTabelaPreco.Get(pedido.Pessoa.CdTabelaPreco);
                            }
                            SelectedTabelaPreco = pedido.TabelaPreco;
                        }
                        else
                        {
                            Funcionario funcionario = await _dataServiceFuncionario.Get(g => g.CdFuncionario == pedido.CdVendedor);
                            // With no customer table, the seller's table is fetched only when
                            // nothing is attached yet. A seller without a table, or with code 0,
                            // leaves the selection empty.
                            if (funcionario != null && funcionario.CdTabelaPreco > 0)
                            {
                                if (pedido.TabelaPreco == null)
                                {
                                    pedido.TabelaPreco = await _dataServiceTabelaPreco.Get(funcionario.CdTabelaPreco);
                                }
                                SelectedTabelaPreco = pedido.TabelaPreco;
                            }
                            else
                            {
                                SelectedTabelaPreco = null;
                            }
                        }
                    }
                }

                // A new order adopts the collection passed in, and the view model and the order
                // then share that same instance. ValorDescontoString was filled before navigating
                // to a search screen, so converting it here restores the discount typed earlier.
                // Clearing it makes sure it is applied only once.
                if (pedido.ItemPedidoList.Count <= 0)
                {
                    ItemPedidoList = itensPedido;
                    pedido.ItemPedidoList = ItemPedidoList;
                    if (!string.IsNullOrWhiteSpace(pedido.ValorDescontoString))
                    {
                        pedido.ValorDesconto = Convert.ToDecimal(pedido.ValorDescontoString);
                        pedido.ValorDescontoString = null;
                    }
                }
                else
                {
                    // An order that already has items keeps its own collection. The order is saved
                    // right away, which writes the header and each item with the selections
                    // resolved above. Convert.ToDecimal follows the current culture and throws on
                    // text it cannot parse.
                    if (!string.IsNullOrWhiteSpace(pedido.ValorDescontoString))
                    {
                        pedido.ValorDesconto = Convert.ToDecimal(pedido.ValorDescontoString);
                        pedido.ValorDescontoString = null;
                    }
                    this.ItemPedidoList = pedido.ItemPedidoList;
                    await Salvar();
                }

                // IsOrcamento needs both the global budget setting and an exchange-mode order.
                IsOrcamento = Global.ExibeOrcamento && Pedido.TrocaAtiva;
                // Runs after SelectedCondicao has been set, because AplicarIndice reads the index
                // from the selected condition rather than from the order.
                AplicarIndice(pedido);

                // Quantity starts at 1, the lowest value DoSubtraiClick allows, so the first
                // typed-code insertion adds one unit unless the user changes it.
                Pedido.QuantidadeProduto = 1;
                Pedido.RaisePropertyChanged("QuantidadeProduto");
                // Removing the handler before adding it keeps one subscription even when Inicio
                // runs several times on the same Pedido instance, so each change is validated
                // once.
                Pedido.PropertyChanged -= Pedido_PropertyChanged;
                Pedido.PropertyChanged += Pedido_PropertyChanged;
                Pedido.RaisePropertyChanged("NomeCampoCliente");

                tabelaPrecoList = null;
                cep = null;
            }
            catch (Exception ex)
            {

            }
            finally
            {
                // Hides the loading indicator on every exit path.
                _userDialogs.Loading().Hide();
            }
        }

        /// <summary>
        /// Re-checks the value each time one of these four order properties changes. A validator
        /// that writes the property back raises the event again. The second pass then succeeds,
        /// because the written value is either 0, which the surcharge check skips, or the clamped
        /// discount, which is within the limit.
        /// </summary>
        private void Pedido_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "ValorDesconto")
            {
                ValidaDesconto();
            }
            if (e.PropertyName == "ValorAcrescimo")
            {
                ValidaAcrescimo();
            }
            if (e.PropertyName == "PercentualAcrescimo")
            {
                ValidaPercAcrescimo();
            }
            if (e.PropertyName == "ValorFrete")
            {
                ValidaFrete();
            }
        }

        /// <summary>
        /// Turns the payment-condition index into discount or surcharge percentages, and only while
        /// the order is in search mode with the option enabled. Example: index 0.95 gives 5%
        /// discount and 0% surcharge; 1.10 gives 10% surcharge and 0% discount; no condition counts
        /// as 1 and zeroes both.
        /// </summary>
        private void AplicarIndice(Pedido pedido)
        {
            decimal indice = SelectedCondicao?.Indice ?? 1;
            if (pedido.ModoPesquisa && _aplicarIndice)
            {
                if (indice < 1)
                {
                    pedido.PercentualAcrescimo = 0;
                    pedido.PercentualDesconto = 100 - (indice * (decimal)100);
                }
                else if (indice > 1)
                {
                    pedido.PercentualDesconto = 0;
                    pedido.PercentualAcrescimo = (indice * (decimal)100) - (decimal)100;
                }
                else
                {
                    pedido.PercentualDesconto = 0;
                    pedido.PercentualAcrescimo = 0;
                }
            }
        }

        /// <summary>
        /// The allowance is the seller's percentage of ValorProdutos minus the discounts already
        /// given on items. Example: products 200 with a 10% limit gives 20; with 5 discounted on
        /// items, 15 remains, so a general discount of 18 is alerted and set to 15.00. Rounding
        /// toward zero keeps the stored value from exceeding the allowance.
        /// </summary>
        private bool ValidaDesconto()
        {
            decimal vValorMaxDescontoProdutos = (_pedido.ValorProdutos * (Global.Vendedor.LimiteDesconto / 100));
            decimal totalDesconto = vValorMaxDescontoProdutos - Pedido.ItemPedidoList.Sum(s => s.ValorDesconto);
            if (totalDesconto < Pedido.ValorDesconto)
            {
                string message = string.Format("O funcionário atual não tem permissão para dar desconto superior ao limite máximo. Limite: {0}%", Global.Vendedor.LimiteDesconto);
                _dialogService.Alert(message, "Desconto geral superior ao limite máximo", "Ok");
                Pedido.ValorDesconto = Math.Round(totalDesconto, 2, MidpointRounding.ToZero);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only positive surcharges are checked. A surcharge on an order without items, or one
        /// above 10000, is reset to 0 rather than capped, and the caller gets false.
        /// </summary>
        private bool ValidaAcrescimo()
        {
            if (Pedido.ValorAcrescimo > 0)
            {
                if (Pedido.ItemPedidoList == null || Pedido.ItemPedidoList.Count == 0)
                {
                    Pedido.ValorAcrescimo = 0;
                    _dialogService.Alert("Para inserir o acréscimo é necessário ter algum item no pedido", "Acréscimo inválido", "Ok");
                    return false;
                }

                if (Pedido.ValorAcrescimo > 10000)
                {
                    Pedido.ValorAcrescimo = 0;
                    _dialogService.Alert("O valor do acréscimo não pode ser superior a R$10.000,00", "Acréscimo inválido", "Ok");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Freight above 10000 is reset to 0 with an alert. Any value up to 10000, including zero,
        /// is accepted.
        /// </summary>
        private bool ValidaFrete()
        {
            if (Pedido.ValorFrete > 0 && Pedido.ValorFrete > 10000)
            {
                Pedido.ValorFrete = 0;
                _dialogService.Alert("O valor do frete não pode ser superior a R$10.000,00", "Valor de frete inválido", "Ok");
                return false;
            }

            return true;
        }

        /// <summary>
        /// A positive percentage surcharge needs at least one item. Unlike the value surcharge, it
        /// has no upper bound here.
        /// </summary>
        private bool ValidaPercAcrescimo()
        {
            if (Pedido.PercentualAcrescimo > 0)
            {
                if (Pedido.ItemPedidoList == null || Pedido.ItemPedidoList.Count == 0)
                {
                    Pedido.PercentualAcrescimo = 0;
                    _dialogService.Alert("Para inserir o percentual de acréscimo é necessário ter algum item no pedido", "Perc. Acréscimo inválido", "Ok");
                    return false;
                }
            }
            return true;
        }

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// The private setter is used only by this class. It also refreshes DescricaoCondicao,
        /// which becomes empty when the selection is cleared. Salvar copies this selection, not
        /// Pedido.CondicaoPagamento, into the order.
        /// </summary>
        CondicaoPagamento _selectedCondicao;
        public CondicaoPagamento SelectedCondicao
        {
            private set
            {
                _selectedCondicao = value;
                RaisePropertyChanged(() => SelectedCondicao);
                this.DescricaoCondicao = SelectedCondicao != null ? SelectedCondicao.Descricao : string.Empty;
            }
            get { return _selectedCondicao; }
        }

        FormaPagamento _selectedFormaPagto;
        /// <summary>
        /// Same pattern as SelectedCondicao. Salvar maps this selection to CdFormaPagamento through
        /// its external code.
        /// </summary>
        public FormaPagamento SelectedFormaPagto
        {
            private set
            {
                _selectedFormaPagto = value;
                RaisePropertyChanged(() => SelectedFormaPagto);
                this.DescricaoFormaPagto = SelectedFormaPagto != null ? SelectedFormaPagto.Descricao : string.Empty;
            }
            get { return _selectedFormaPagto; }
        }

        TabelaPreco _selectedTabelaPreco;
        /// <summary>
        /// Selection copied into the order by Salvar with its internal code. DoLimpaTipoVenda
        /// clears it together with the order's own table fields, since Salvar would otherwise write
        /// it back.
        /// </summary>
        public TabelaPreco SelectedTabelaPreco
        {
            private set
            {
                _selectedTabelaPreco = value;
                RaisePropertyChanged(() => SelectedTabelaPreco);
                this.DescricaoTabelaPreco = SelectedTabelaPreco != null ? SelectedTabelaPreco.Descricao : string.Empty;
            }
            get { return _selectedTabelaPreco; }
        }

        Produto _selectedProduto;
        public Produto SelectedProduto
        {
            private set
            {
                _selectedProduto = value;
                RaisePropertyChanged(() => SelectedProduto);
                this.DescricaoProduto = SelectedProduto != null ? SelectedProduto.Descricao : string.Empty;
            }
            get { return _selectedProduto; }
        }

        /// <summary>
        /// Filled by the SelectedPessoa setter with the customer's Nome, or an empty string when no
        /// customer is selected.
        /// </summary>
        string _descricaoPessoa;
        public string DescricaoPessoa
        {
            get
            {
                return _descricaoPessoa;
            }
            set
            {
                _descricaoPessoa = value;
                RaisePropertyChanged(() => DescricaoPessoa);

            }
        }

        string _descricaoCondicao;
        public string DescricaoCondicao
        {
            get
            {
                return _descricaoCondicao;
            }
            set
            {
                _descricaoCondicao = value;
                RaisePropertyChanged(() => DescricaoCondicao);
            }
        }

        string _descricaoFormaPagto;
        public string DescricaoFormaPagto
        {
            get
            {
                return _descricaoFormaPagto;
            }
            set
            {
                _descricaoFormaPagto = value;
                RaisePropertyChanged(() => DescricaoFormaPagto);
            }
        }

        /// <summary>
        /// Computed once in Inicio from the active-table count, the seller's block flag and the
        /// purchase-order flag.
        /// </summary>
        bool _exibeTabelaPreco;
        public bool ExibeTabelaPreco
        {
            get
            {
                return _exibeTabelaPreco;
            }
            set
            {
                _exibeTabelaPreco = value;
                RaisePropertyChanged(() => ExibeTabelaPreco);
            }
        }

        /// <summary>
        /// Written from BuscaContasPessoa, which runs on a background task started by the
        /// SelectedPessoa setter, so the change can arrive after the customer is shown.
        /// </summary>
        bool _exibeIconeContas;
        public bool ExibeIconeContas
        {
            get
            {
                return _exibeIconeContas;
            }
            set
            {
                _exibeIconeContas = value;
                RaisePropertyChanged(() => ExibeIconeContas);
            }
        }

        string _descricaoTabelaPreco;
        public string DescricaoTabelaPreco
        {
            get
            {
                return _descricaoTabelaPreco;
            }
            set
            {
                _descricaoTabelaPreco = value;
                RaisePropertyChanged(() => DescricaoTabelaPreco);
            }
        }

        string _descricaoProduto;
        public string DescricaoProduto
        {
            get
            {
                return _descricaoProduto;
            }
            set
            {
                _descricaoProduto = value;
                RaisePropertyChanged(() => DescricaoProduto);
            }
        }

        Pessoa _selectedPessoa;
        public Pessoa SelectedPessoa
        {
            private set
            {
                _selectedPessoa = value;
                RaisePropertyChanged(() => SelectedPessoa);
                this.DescricaoPessoa = SelectedPessoa != null ? SelectedPessoa.Nome : string.Empty;
                System.Threading.Tasks.Task.Factory.StartNew(() => BuscaContasPessoa());
            }
            get { return _selectedPessoa; }
        }

        private bool _isWeb;
        public bool IsWeb
        {
            get
            {
                return _isWeb;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isWeb, value);
            }
        }

        public bool _isOrcamento;
        public bool IsOrcamento
        {
            get
            {
                return _isOrcamento;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isOrcamento, value);
            }
        }

        private bool _isConsultaContas;
        public bool IsConsultaContas
        {
            get
            {
                return _isConsultaContas;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isConsultaContas, value);
            }
        }

        /// <summary>
        /// This and the following display flags are filled from Configuracao in Inicio. They keep
        /// their previous values, initially false, when no configuration row exists.
        /// </summary>
        private bool _exibeDataPedido;
        public bool ExibeDataPedido
        {
            get
            {
                return _exibeDataPedido;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _exibeDataPedido, value);
            }
        }

        private bool _exibeImpNaoFiscal;
        public bool ExibeImpNaoFiscal
        {
            get
            {
                return _exibeImpNaoFiscal;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _exibeImpNaoFiscal, value);
            }
        }

        /// <summary>
        /// Passed to the barcode reader screen as AddProdutoDireto together with ManterLeitorAberto
        /// when DoExibeLeitorBarras opens it.
        /// </summary>
        private bool _inserirProdutoDireto;
        public bool InserirProdutoDireto
        {
            get
            {
                return _inserirProdutoDireto;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _inserirProdutoDireto, value);
            }
        }

        private bool _manterLeitorAberto;
        public bool ManterLeitorAberto
        {
            get
            {
                return _manterLeitorAberto;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _manterLeitorAberto, value);
            }
        }

        private bool _exibirCodigoProduto;
        public bool ExibirCodigoProduto
        {
            get
            {
                return _exibirCodigoProduto;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _exibirCodigoProduto, value);
            }
        }

        /// <summary>
        /// Chooses between the two typed-code flows. When true, a code only fills the field and the
        /// add command inserts it with the chosen quantity. When false, the code is inserted at
        /// once with quantity 1 through InserirProdutoLeitora.
        /// </summary>
        private bool _exibirQuantidadeProduto;
        public bool ExibirQuantidadeProduto
        {
            get
            {
                return _exibirQuantidadeProduto;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _exibirQuantidadeProduto, value);
            }
        }

        private bool _exibirFrete;
        public bool ExibirFrete
        {
            get
            {
                return _exibirFrete;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _exibirFrete, value);
            }
        }

        private bool _exibirFormaPagto;
        public bool ExibirFormaPagto
        {
            get
            {
                return _exibirFormaPagto;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _exibirFormaPagto, value);
            }
        }

        private Pedido _pedido;
        /// <summary>
        /// Backed by _pedido, which most methods read and write directly, so changes made through
        /// the field do not raise a notification for this property.
        /// </summary>
        public Pedido Pedido
        {
            get
            {
                return _pedido;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _pedido, value);
            }
        }

        private Pessoa _pessoa;
        /// <summary>
        /// Separate from SelectedPessoa. Salvar, validation and the account lookup all use
        /// SelectedPessoa, not this property.
        /// </summary>
        public Pessoa Pessoa
        {
            get
            {
                return _pessoa;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _pessoa, value);
            }
        }

        private Funcionario _funcionario;
        public Funcionario Funcionario
        {
            get
            {
                return _funcionario;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _funcionario, value);
            }
        }

        private CondicaoPagamento _condicaoPagamento;
        public CondicaoPagamento CondicaoPagamento
        {
            get
            {
                return _condicaoPagamento;
            }
            set
            {
                _condicaoPagamento = value;
                RaisePropertyChanged(() => CondicaoPagamento);
            }
        }

        private FormaPagamento _formaPagamento;
        public FormaPagamento FormaPagamento
        {
            get
            {
                return _formaPagamento;
            }
            set
            {
                _formaPagamento = value;
                RaisePropertyChanged(() => FormaPagamento);
            }
        }

        private TabelaPreco _tabelaPreco;
        public TabelaPreco TabelaPreco
        {
            get
            {
                return _tabelaPreco;
            }
            set
            {
                _tabelaPreco = value;
                RaisePropertyChanged(() => TabelaPreco);
            }
        }

        private MvxObservableCollection<ItemPedido> _itemPedidoList;
        /// <summary>
        /// After Inicio's new-order branch this is the same collection as Pedido.ItemPedidoList.
        /// InserirProduto later replaces both with separate copies. Salvar iterates this property,
        /// not the order's list.
        /// </summary>
        public MvxObservableCollection<ItemPedido> ItemPedidoList
        {
            get
            {
                return _itemPedidoList;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _itemPedidoList, value);
            }
        }

        private MvxObservableCollection<ItemPedido> _itemUltimoPedidoList;
        public MvxObservableCollection<ItemPedido> ItemUltimoPedidoList
        {
            get
            {
                return _itemUltimoPedidoList;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _itemUltimoPedidoList, value);
            }
        }

        /// <summary>
        /// A new command is built on each read of the property. It saves without finalizing and
        /// then returns to the list.
        /// </summary>
        public MvxCommand Save => new MvxCommand(async () => await DoSave());

        /// <summary>
        /// Checks run in order: field rules, then item and customer rules, then the discount
        /// allowance, and the first failure stops the save. When finalizing, Situacao and
        /// IdPedidoExterno are set before Salvar so that the synced order already carries them.
        /// </summary>
        private async Task DoSave(bool finalizar = false)
        {
            if (!Validate())
            {
                return;
            }

            if (!await ValidacoesEspecificas())
            {
                return;
            }

            // ValidaDesconto may clamp ValorDesconto before returning false, so the user sees the
            // reduced discount and has to save again.
            if (!ValidaDesconto())
            {
                return;
            }

            if (finalizar)
            {
                _pedido.Situacao = (int)EnumPedidoSituacao.Finalizado;

                if (string.IsNullOrEmpty(_pedido.IdPedidoExterno))
                {
                    _pedido.IdPedidoExterno = Commons.RandomString(20);
                }
            }

            await Salvar(finalizar);
            // The list is opened with a new Pedido that carries only the mode flags, so the list
            // shows the same kind of documents.
            await NavigationService.Navigate<PedidoListViewModel, Pedido>(
                new Pedido()
                {
                    TrocaAtiva = this._pedido.TrocaAtiva,
                    OrdemCompraAtiva = this._pedido.OrdemCompraAtiva
                }
            );
        }

        /// <summary>
        /// Besides checking, this method rewrites unit prices, so calling it from the add-item
        /// commands can change prices before anything is added. The customer block and the final
        /// price alerts do not apply to purchase orders, but the prices are still reset for them.
        /// </summary>
        private async Task<bool> ValidacoesEspecificas()
        {
            if(SelectedPessoa != null && !Pedido.OrdemCompra && SelectedPessoa.TipoVenda == (int)EnumPessoaTipoVenda.Bloqueada)
            {
                _dialogService.Alert("A venda para esse cliente está bloqueada.", "Não permitido", "Ok");
                return false;
            }

            if (ItemPedidoList != null)
            {
                // Quantidade % 1 is the fractional part. Example: 2.5 gives 0.5, so a product with
                // FracionaUnidade false is rejected and listed as code and unit symbol.
                List<ItemPedido> itensInvalidos = ItemPedidoList.Where(w => w.Quantidade % 1 != 0 && !w.Produto.FracionaUnidade).ToList();
                if (itensInvalidos.Count > 0)
                {
                    string msgPed = "Alguns itens estão com quantidade fracionadas em unidades que não permitem, verifique.\n";
                    msgPed += "Código(s) do(s) produto(s): " + string.Join(", ", itensInvalidos.Select(s => s.Produto.Codigo + " - " + s.Produto.SimboloUnidade));
                    _dialogService.Alert(msgPed, "Não permitido", "Ok");
                    return false;
                }

                if (ItemPedidoList.Any(a => a.PrUnitario == 0))
                {
                    _dialogService.Alert("Verifique o preço unitário dos itens, deve ser maior que zero.", "Preço unitário inválido", "Ok");
                    return false;
                }

                bool alterado = false;
                // Reference price per item: first the price table's price, then the special price
                // or the promotional price when the customer's TipoVenda asks for it and the price
                // is nonzero. Later assignments win. Without any, PrPraticado is used. Example:
                // PrVenda 10 and index 1.1 give 11.00, so an item at 12 is set to 11 when
                // BloqueiaPrecoMaior is on.
                foreach (ItemPedido item in ItemPedidoList)
                {
                    if (_pedido.TabelaPreco != null)
                    {
                        item.Produto.PrVendaPedidoDefinido = await DefinePrecoTabela(_pedido.TabelaPreco, item.Produto);
                    }

                    if (_pedido.Pessoa != null && _pedido.Pessoa.TipoVenda == (int)EnumPessoaTipoVenda.TabelaPrecoEspecial && item.Produto.PrEspecial != 0)
                    {
                        item.Produto.PrVendaPedidoDefinido = item.Produto.PrEspecial;
                    }

                    if (_pedido.Pessoa != null && _pedido.Pessoa.TipoVenda == (int)EnumPessoaTipoVenda.CarregaPromocao && item.Produto.PrPromocao != 0)
                    {
                        item.Produto.PrVendaPedidoDefinido = item.Produto.PrPromocao;
                    }

                    bool maior = item.PrUnitario > (item.Produto.PrVendaPedidoDefinido ?? item.Produto.PrPraticado);
                    bool menor = item.PrUnitario < (item.Produto.PrVendaPedidoDefinido ?? item.Produto.PrPraticado);

                    if (maior)
                    {
                        if (Global.Vendedor?.BloqueiaPrecoMaior ?? false)
                        {
                            item.PrUnitario = item.Produto.PrVendaPedidoDefinido ?? item.Produto.PrPraticado;
                            alterado = true;
                        }
                    }

                    if (menor)
                    {
                        if (Global.Vendedor?.BloqueiaPrecoMenor ?? false)
                        {
                            item.PrUnitario = item.Produto.PrVendaPedidoDefinido ?? item.Produto.PrPraticado;
                            alterado = true;
                        }
                    }
                }
                // The message is picked by the seller's flags, not by the direction that changed.
                // With BloqueiaPrecoMaior on, its message is shown even when only lower prices
                // were reset. The single & gives the same result as && for these bools.
                if (!Pedido.OrdemCompra & alterado)
                {
                    if (Global.Vendedor?.BloqueiaPrecoMaior ?? false)
                    {
                        _dialogService.Alert("Não é possível aplicar um preço unitário maior que o praticado. Um ou mais itens tiveram os seus preços ajustados, verifique.", "Não permitido", "OK");
                        return false;
                    }
                }

                if (!Pedido.OrdemCompra & alterado)
                {
                    if (Global.Vendedor?.BloqueiaPrecoMenor ?? false)
                    {
                        _dialogService.Alert("Não é possível aplicar um preço unitário menor que o praticado. Um ou mais itens tiveram os seus preços ajustados, verifique.", "Não permitido", "OK");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the current selections into the order and maps them to codes: external codes for
        /// condition and payment form, internal codes for customer and price table. It then inserts
        /// or updates the header and each item. A seller code of 0 stops it before anything is
        /// written.
        /// </summary>
        private async Task Salvar(bool sincronizar = false)
        {
            if (GardaRen.Core.Helpers.Global.CdVendedor == 0)
            {
                _dialogService.Alert("É necessário estar logado com um usuário diferente de 0.", "Vendedor inválido", "OK");
                return;
            }

            Pedido pedidoTela = _pedido;
            pedidoTela.CondicaoPagamento = SelectedCondicao;
            pedidoTela.CdCondicaoPagamento = pedidoTela?.CondicaoPagamento?.CdCondicaoPagamentoExterno ?? 0;
            pedidoTela.FormaPagamento = SelectedFormaPagto;
            pedidoTela.CdFormaPagamento = pedidoTela?.FormaPagamento?.CdFormaPagtoExterno ?? 0;
            pedidoTela.PedidoAndroid = true;
            pedidoTela.Pessoa = SelectedPessoa;
            pedidoTela.CdPessoa = pedidoTela?.Pessoa?.CdPessoaInterno ?? 0;
            pedidoTela.TabelaPreco = SelectedTabelaPreco;
            pedidoTela.CdTabelaPreco = pedidoTela?.TabelaPreco?.CdTabelaPrecoInterno ?? 0;

            // A random 20-character identifier is assigned on the first save that lacks one, and
            // later saves keep it.
            if (string.IsNullOrEmpty(pedidoTela.IdPedidoExterno))
            {
                pedidoTela.IdPedidoExterno = Commons.RandomString(20);
            }

            int cdPedido = 0;
            // A zero internal key means the order has never been stored, so it is inserted.
            // Otherwise it is updated, and an unset DtPedido is replaced by the current time
            // first.
            if (pedidoTela.CdPedidoInterno == 0)
            {
                await _dataService.Insert(pedidoTela);
            }
            else
            {
                if (pedidoTela.DtPedido == DateTime.MinValue)
                {
                    pedidoTela.DtPedido = DateTime.Now;
                }
                pedidoTela.DtPedido = pedidoTela.DtPedido;
                await _dataService.Update(pedidoTela);
            }

            // Read after Insert or Update, so the items are linked to the key the header holds
            // once it has been stored.
            cdPedido = pedidoTela.CdPedidoInterno;

            // Each item is inserted or updated according to its own internal key, which lets new
            // and already stored items be mixed in one collection.
            foreach (var itemPed in ItemPedidoList)
            {
                itemPed.CdPedido = cdPedido;
                itemPed.Pedido = pedidoTela;

                if (itemPed.CdItemPedidoInterno == 0)
                {
                    await _dataServiceItem.Insert(itemPed);
                }
                else
                {
                    await _dataServiceItem.Update(itemPed);
                }
            }

            // Web sync happens only for finalizing saves when the app works in web mode. The order
            // receives the current items and the customer's external code first. A non-blank
            // string returned by the sync is shown to the user as its result.
            if (sincronizar && Global.TipoPedido == TipoPedido.Web)
            {
                pedidoTela.ItemPedidoList = ItemPedidoList;
                pedidoTela.CdPessoaExterno = pedidoTela.Pessoa?.CdPessoaExterno ?? 0;

                var loading = _userDialogs.Loading("Emitindo...");
                loading.Show();

                string s = await _fetchDataService.SincronizarMovimento(pedidoTela, _dataServiceFactory, _fileService, true, false);

                loading.Hide();

                if (!string.IsNullOrWhiteSpace(s))
                {
                    _dialogService.Alert(s, "Retorno Emissão", "OK");
                }
            }
        }

        /// <summary>
        /// Decides whether the open-accounts icon is visible. It is hidden when account lookup is
        /// disabled or no customer is selected. Otherwise it is shown when at least one MovCpr row
        /// exists for the customer's external code.
        /// </summary>
        private async Task BuscaContasPessoa()
        {
            if(this.IsConsultaContas == false)
            {
                this.ExibeIconeContas = false;
                return;
            }

            if(this.SelectedPessoa == null)
            {
                this.ExibeIconeContas = false;
                return;
            }
            string where = string.Empty;

            where += " m.CdPessoa = " + this.SelectedPessoa.CdPessoaExterno;

            // The only placeholder is the due-date limit. Rows due before it count, sorted by due
            // date, installment and document.
            string s = @"SELECT CdMovCpr FROM MovCpr m
                            LEFT JOIN Pessoa p ON p.CdPessoaExterno = m.CdPessoa 
                            WHERE " + where + @" AND DtVcto < ?
                        ORDER BY DtVcto, NrParcela, NrDocto DESC";
            // Normally the limit is today, so only overdue entries show the icon. With
            // ExibirTodosMovCprTablet it is a hundred years ahead, so any entry of the customer
            // counts.
            List<MovCpr> movCprList = await _dataService.Query<MovCpr>(s, Global.ExibirTodosMovCprTablet ? DateTime.Today.AddYears(100) : DateTime.Today);

            this.ExibeIconeContas = movCprList != null && movCprList.Count > 0;
        }

        /// <summary>
        /// Finalized orders cannot be deleted. Any other order gets a confirmation whose answer
        /// calls ExcluirPedido.
        /// </summary>
        public MvxCommand Delete => new MvxCommand(DoDelete);

        private void DoDelete()
        {
            if (Pedido.Situacao == (int)EnumPedidoSituacao.Finalizado)
            {
                // Wording precedence used throughout: purchase order over exchange, and exchange
                // over budget. A budget is an exchange-mode order while ExibeOrcamento is on.
                string pedOuOrcamento = (this.Pedido.TrocaAtiva && Global.ExibeOrcamento) ? "orçamento" : "pedido";
                string msgAlerta = "Não é possível deletar um " + pedOuOrcamento + " '" + this.Pedido.SituacaoExtenso + "'. Apenas " + pedOuOrcamento + "s 'Abertos' e 'Enviados' podem ser excluídos.";
                if (Pedido.TrocaAtiva && !Global.ExibeOrcamento)
                {
                    msgAlerta = "Não é possível deletar uma troca 'A Enviar'. Apenas trocas 'Abertas' e 'Enviadas' podem ser excluídas.";
                }

                if (Pedido.OrdemCompraAtiva)
                {
                    msgAlerta = "Não é possível deletar uma ordem de compra 'A Enviar'. Apenas ordens de compra 'Abertas' e 'Enviadas' podem ser excluídas.";
                }

                _dialogService.Alert(msgAlerta, "Não permitido", "OK");
                return;
            }

            string textMsg = (this.Pedido.TrocaAtiva && Global.ExibeOrcamento) ? "Deseja excluir o orçamento?" : "Deseja excluir o pedido?";
            if (Pedido.TrocaAtiva && !Global.ExibeOrcamento)
            {
                textMsg = "Deseja excluir a troca?";
            }

            if (Pedido.OrdemCompraAtiva)
            {
                textMsg = "Deseja excluir a ordem de compra?";
            }

            string complementarExcluir = "";
            // A positive CdPedidoExterno means the server already holds a copy. The confirmation
            // then warns that deleting here removes only the local record.
            if (Pedido.CdPedidoExterno > 0)
            {
                string psOuOrc = (this.Pedido.TrocaAtiva) ? "a troca" : this.Pedido.OrdemCompraAtiva ? "a ordem de compra" : "o pedido";
                psOuOrc = (this.Pedido.TrocaAtiva && Global.ExibeOrcamento) ? "o orçamento" : psOuOrc;

                complementarExcluir = "\n\nPara excluir " + psOuOrc + " no servidor, " + psOuOrc + " deve ser excluído manualmente no servidor.";
            }

            _dialogService.Alert("A ação não poderá ser cancelada." + complementarExcluir, textMsg, "Sim", "Não", ExcluirPedido);
        }

        /// <summary>
        /// Runs on the confirmation's Sim button. An order that was never stored (internal key 0)
        /// is simply discarded. In both cases the screen returns to the list in the same mode.
        /// </summary>
        private async void ExcluirPedido(object obj)
        {
            Pedido pedido = _pedido;
            if (pedido.CdPedidoInterno > 0)
            {
                await _dataService.Delete(pedido);
            }

            await NavigationService.Navigate<PedidoListViewModel, Pedido>(
                new Pedido()
                {
                    TrocaAtiva = this._pedido.TrocaAtiva,
                    OrdemCompraAtiva = this._pedido.OrdemCompraAtiva
                }
            );
        }

        /// <summary>
        /// The command runs DoFinaliza, which does its checks first and asks for confirmation
        /// before saving.
        /// </summary>
        public MvxCommand Finaliza => new MvxCommand(DoFinaliza);

        /// <summary>
        /// Shared by finalizing and by PDF or non-fiscal printing; pdf only changes the verb in the
        /// messages. Checks, in order: a payment condition on the order, at least one item, no item
        /// with quantity 0, and a non-negative order value.
        /// </summary>
        private bool ValidaPedido(bool pdf = false)
        {
            string psOuOrc = "um pedido";
            if (Pedido.TrocaAtiva)
            {
                psOuOrc = Global.ExibeOrcamento ? "um orçamento" : "uma troca";
            }

            if (Pedido.OrdemCompraAtiva)
            {
                psOuOrc = "uma ordem de compra";
            }

            // Reads the condition object attached to the order, which Inicio loads and Salvar
            // copies from SelectedCondicao, so a condition picked but not yet saved may not be
            // seen here.
            if (_pedido.CondicaoPagamento == null)
            {
                _dialogService.Alert(string.Format("Não é possível {0} {1} sem Condição de Pagamento.",
                    pdf ? "gerar PDF de" : "finalizar", psOuOrc), "Não permitido", "Ok");
                return false;
            }

            if (_pedido.ItemPedidoList == null || _pedido.ItemPedidoList.Count == 0)
            {
                _dialogService.Alert(string.Format("Não é possível {0} {1} sem itens.",
                    pdf ? "gerar PDF de" : "finalizar", psOuOrc), "Não permitido", "Ok");
                return false;
            }

            if (_pedido.ItemPedidoList.Any(a => a.Quantidade == 0))
            {
                _dialogService.Alert(string.Format("Não é possível {0} {1} contendo itens com 0 de quantidade, remova-os ou ajuste a quantidade.",
                    pdf ? "gerar PDF de" : "finalizar", psOuOrc), "Não permitido", "Ok");
                return false;
            }

            if (_pedido.ValorPedido < 0)
            {
                _dialogService.Alert(string.Format("Não é possível {0} {1} contendo valor negativo, verifique o desconto.",
                    pdf ? "gerar PDF de" : "finalizar", psOuOrc), "Não permitido", "Ok");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tells whether orders may be finalized at the current day and hour. The company comes
        /// from Configuracao key 1, with 1 as the default. Having no rows for the company, or only
        /// inactive rows, allows finalizing at any time.
        /// </summary>
        private async Task<bool> HorarioFuncionamento()
        {
            int cdEmpresa = 1;
            Configuracao configuracao = await _dataServiceConfiguracao.Get(1);
            if (configuracao != null)
            {
                cdEmpresa = configuracao.CdEmpresa;
            }
            string query = string.Format("SELECT * FROM HorarioFuncionamento WHERE CdEmpresa = {0} ORDER BY CdHorarioFuncionamento ASC;", cdEmpresa);

            List<HorarioFuncionamento> horarios = (await _dataServiceHorarioFuncionamento.Query<HorarioFuncionamento>(query)).ToList();
            if (horarios == null || horarios.Count == 0 || horarios.All(a => !a.Ativo))
            {
                return true;
            }

            // Rows are taken by position in CdHorarioFuncionamento order, and DayOfWeek is 0 for
            // Sunday up to 6 for Saturday. The company therefore needs one row per weekday,
            // starting with Sunday. With fewer rows than the weekday index, the indexer throws.
            HorarioFuncionamento horario = horarios[(int)DateTime.Today.DayOfWeek];
            if (!horario.Ativo)
            {
                return false;
            }

            var hrAtual = DateTime.Now.Hour;

            // Only whole hours are compared, and both ends are inclusive. Example: start 8 and end
            // 17 allow 17:45, because the hour is 17, but reject 18:00 and 7:59.
            if (horario.HorarioInicio > hrAtual || DateTime.Now.Hour > horario.HorarioTermino)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks in order: the seller's sync permission, then the order's state, then working
        /// hours, then content. Only open or updated orders go on; any other state returns to the
        /// list without changes. The final confirmation calls FinalizarPedido.
        /// </summary>
        private async void DoFinaliza()
        {
            if (Global.Vendedor?.BloqueiaSincPedido ?? false)
            {
                _userDialogs.Alert("O usuário não possui permissão para sincronizar os pedidos, não será possível finalizar.\nPara não perder as alterações, clique em 'Salvar'.", "Sincronização Bloqueada", "Ok");
                return;
            }

            if (_pedido.Situacao != (int)EnumPedidoSituacao.Aberto && Pedido.Situacao != (int)EnumPedidoSituacao.Atualizado)
            {
                await NavigationService.Navigate<PedidoListViewModel, Pedido>(
                    new Pedido()
                    {
                        TrocaAtiva = this._pedido.TrocaAtiva,
                        OrdemCompraAtiva = this._pedido.OrdemCompraAtiva
                    }
                );
                return;
            }

            if (!await HorarioFuncionamento())
            {
                _userDialogs.Alert("O usuário não possui permissão para sincronizar os pedidos neste dia/horário.\nPara não perder as alterações, clique em 'Salvar'.", "Sincronização Bloqueada", "Ok");
                return;
            }

            if (!ValidaPedido())
            {
                return;
            }

            string psOuOrc = (this.Pedido.TrocaAtiva && Global.ExibeOrcamento) ? "do orçamento" : "do pedido";
            string textMsg = (this.Pedido.TrocaAtiva && Global.ExibeOrcamento) ? "Deseja finalizar o orçamento?" : "Deseja finalizar o pedido?";
            if (Pedido.TrocaAtiva && !Global.ExibeOrcamento)
            {
                psOuOrc = "da troca";
                textMsg = "Deseja finalizar a troca?";
            }

            if (Pedido.OrdemCompraAtiva)
            {
                psOuOrc = "da ordem de compra";
                textMsg = "Deseja finalizar a ordem de compra?";
            }

            _dialogService.Alert(string.Format("Não será possível editar o conteúdo {0} após finalizar.", psOuOrc), textMsg, "Sim", "Não", FinalizarPedido);
        }

        /// <summary>
        /// The Sim button of the finalize confirmation: saves with finalizar set, which sets
        /// Situacao, syncs in web mode and returns to the list.
        /// </summary>
        private async void FinalizarPedido(object obj)
        {
            await DoSave(true);
        }

        public IMvxCommand SelecionaDtEntrega
        {
            get
            {
                return new MvxCommand<EventArgs>(DoSelecionaDtEntrega);
            }
        }

        /// <summary>
        /// Reacts only to the touch-down event. The picker opens on today when no delivery date is
        /// set, and cancelling keeps the current value.
        /// </summary>
        private async void DoSelecionaDtEntrega(EventArgs obj)
        {
            if (!obj.TouchDown) return;

            var result = await _userDialogs.DatePromptAsync(new DatePromptConfig()
            {
                Title = "Data Início",
                CancelText = "Cancelar",
                SelectedDate = Pedido.DtEntrega == DateTime.MinValue.Date ? DateTime.Today : Pedido.DtEntrega,
            });

            if (result.Ok)
                Pedido.DtEntrega = result.SelectedDate;
        }

        public IMvxCommand SelecionaDtHrEntregaPed
        {
            get
            {
                return new MvxCommand<EventArgs>(DoSelecionaDtHrEntregaPed);
            }
        }

        /// <summary>
        /// Only open orders can change the delivery date and time. Handled is set to true for the
        /// others so the touch is consumed there. The value changes only when both the date prompt
        /// and the time prompt are confirmed.
        /// </summary>
        private async void DoSelecionaDtHrEntregaPed(EventArgs obj)
        {
            if (!obj.TouchDown) return;

            if (Pedido == null || Pedido.Situacao != (int)EnumPedidoSituacao.Aberto)
            {
                obj.Handled = true;
                return;
            }
            obj.Handled = false;

            var result = await _userDialogs.DatePromptAsync(new DatePromptConfig()
            {
                Title = "Data Entrega",
                CancelText = "Cancelar",
                SelectedDate = (Pedido.DtHrEntregaPed == null || Pedido.DtHrEntregaPed == DateTime.MinValue.Date) ? DateTime.Today :
                    Pedido.DtHrEntregaPed,
            });
            if (result.Ok)
            {
                var resultTime = await _userDialogs.TimePromptAsync(new TimePromptConfig()
                {
                    Title = "Hora Entrega",
                    IsCancellable = true,
                    CancelText = "Cancelar",
                    SelectedTime = (Pedido.DtHrEntregaPed == null || Pedido.DtHrEntregaPed == DateTime.MinValue.Date) ? DateTime.Now.TimeOfDay :
                        Pedido.DtHrEntregaPed.Value.TimeOfDay,
                });
                if (resultTime.Ok)
                {
                    // Adding the chosen time of day to the chosen date, whose time is midnight,
                    // gives one DateTime. Example: a date of the 10th plus 14:30 gives 14:30 on
                    // the 10th.
                    Pedido.DtHrEntregaPed = result.SelectedDate + resultTime.SelectedTime;
                }
            }
        }

        public IMvxCommand LimpaDtHrEntrega
        {
            get
            {
                return new MvxCommand<EventArgs>(DoLimpaDtHrEntrega);
            }
        }

        /// <summary>
        /// Clears the delivery date and time only while the order is open. Other states ignore the
        /// command.
        /// </summary>
        public void DoLimpaDtHrEntrega(EventArgs e)
        {
            if (Pedido == null || Pedido.Situacao != (int)EnumPedidoSituacao.Aberto)
            {
                return;
            }
            Pedido.DtHrEntregaPed = null;
        }

        public IMvxCommand LimpaTipoVenda
        {
            get
            {
                return new MvxCommand<EventArgs>(DoLimpaTipoVenda);
            }
        }

        /// <summary>
        /// Clears the price table in the selection and in the order's object and code. Salvar
        /// copies SelectedTabelaPreco back into the order, so leaving any of them set would bring
        /// the table back.
        /// </summary>
        public void DoLimpaTipoVenda(EventArgs e)
        {
            if (Pedido == null || Pedido.Situacao != (int)EnumPedidoSituacao.Aberto)
            {
                return;
            }
            SelectedTabelaPreco = null;
            Pedido.TabelaPreco = null;
            Pedido.CdTabelaPreco = 0;
        }

        public IMvxCommand LimpaFormaPagto
        {
            get
            {
                return new MvxCommand<EventArgs>(DoLimpaFormaPagto);
            }
        }

        /// <summary>
        /// Same three-part clearing as the price table, applied to the payment form.
        /// </summary>
        public void DoLimpaFormaPagto(EventArgs e)
        {
            if (Pedido == null || Pedido.Situacao != (int)EnumPedidoSituacao.Aberto)
            {
                return;
            }
            SelectedFormaPagto = null;
            Pedido.FormaPagamento = null;
            Pedido.CdFormaPagamento = 0;
        }

        private ObservableDictionary<string, string> _errors;
        public ObservableDictionary<string, string> Errors
        {
            get
            {
                return _errors;
            }
            set
            {
                _errors = value;
                RaisePropertyChanged(() => Errors);
            }
        }

        /// <summary>
        /// Builds fresh rules on each call and replaces Errors with the result. A customer is
        /// always required. The condition rule applies only when the order is already finalized. In
        /// DoSave this runs before Situacao is changed, so a first finalization relies on
        /// ValidaPedido's condition check in DoFinaliza.
        /// </summary>
        private bool Validate(bool validarDesconto = true)
        {
            var validationHelper = new ValidationHelper();
            validationHelper.AddRule(() => Pedido.Pessoa, () => RuleResult.Assert(SelectedPessoa != null, "Pessoa é obrigatório."));

            if (_pedido.Situacao == (int)EnumPedidoSituacao.Finalizado)
            {
                validationHelper.AddRule(() => Pedido.CondicaoPagamento, () => RuleResult.Assert(SelectedCondicao != null, "Condição de Pagamento é obrigatório."));
            }

            if (validarDesconto)
            {
                string complemento = "Pedido";
                if (Pedido.TrocaAtiva)
                {
                    complemento = Global.ExibeOrcamento ? "Orçamento" : "Troca";
                }

                if (Pedido.OrdemCompraAtiva)
                {
                    complemento = "Ordem de compra";
                }
                // The rule is keyed to ValorDesconto so the message is shown beside the discount
                // field, since a negative order value comes from too large a discount. The
                // add-item commands pass false to skip it.
                validationHelper.AddRule("ValorDesconto", () => RuleResult.Assert(Pedido.ValorPedido >= 0, complemento + " com valor negativo, verifique o desconto."));
            }

            ValidationResult validation = validationHelper.ValidateAll();
            Errors = validation.AsObservableDictionary();
            return validation.IsValid;
        }

        public IMvxCommand ExibeAdicaoProduto
        {
            get
            {
                return new MvxCommand(async () => await DoExibeAdicaoProduto());
            }
        }

        /// <summary>
        /// Only open orders accept new items. With a typed code and the quantity field shown, the
        /// item is inserted directly. Otherwise the order goes into search mode, the discount is
        /// kept as text for Inicio to restore, and the product list screen opens on this same
        /// Pedido.
        /// </summary>
        public async Task DoExibeAdicaoProduto()
        {
            if (Pedido == null || Pedido.Situacao != (int)EnumPedidoSituacao.Aberto)
            {
                string psOuOrc = (this.Pedido.TrocaAtiva && Global.ExibeOrcamento) ? "orçamento" : "pedido";
                string msgAlerta = "Não é possível adicionar itens em um " + psOuOrc + " '" + (this.Pedido?.SituacaoExtenso ?? "Indefinido") + "'. Apenas " + psOuOrc + "s 'Abertos' podem ser alterados.";
                if ((Pedido?.TrocaAtiva ?? false) && !Global.ExibeOrcamento)
                {
                    msgAlerta = "Não é possível adicionar itens em uma troca 'A Enviar' ou 'Enviada'. Apenas trocas 'Abertas' podem ser alteradas.";
                }

                if (Pedido?.OrdemCompraAtiva ?? false)
                {
                    msgAlerta = "Não é possível adicionar itens em uma ordem de compra 'A Enviar' ou 'Enviada'. Apenas ordens de compra 'Abertas' podem ser alteradas.";
                }

                _dialogService.Alert(msgAlerta, "Não permitido", "OK");
                return;
            }

            if (!Validate(false))
            {
                return;
            }

            if (!await ValidacoesEspecificas())
            {
                return;
            }

            if (!string.IsNullOrEmpty(Pedido.CodigoProduto) && ExibirQuantidadeProduto)
            {
                // InserirProduto is async void, so this return happens before the lookup finishes.
                // Alerts and the field reset follow later.
                InserirProduto();
                return;
            }

            Pedido.ModoPesquisa = true;
            Pedido.ValorDescontoString = Pedido.ValorDesconto.ToString();
            await NavigationService.Navigate<ProdutoListaAdicaoViewModel, Pedido>(_pedido);
        }

        public IMvxCommand ExibeLeitorBarras
        {
            get
            {
                return new MvxCommand(async () => await DoExibeLeitorBarras());
            }
        }

        /// <summary>
        /// Same state and validation gates as the search screen. The reader screen receives a
        /// Produto used only to carry the callback, the purchase-order flag and the two reader
        /// options.
        /// </summary>
        public async Task DoExibeLeitorBarras()
        {
            if (Pedido == null || Pedido.Situacao != (int)EnumPedidoSituacao.Aberto)
            {
                string psOuOrc = (this.Pedido.TrocaAtiva && Global.ExibeOrcamento) ? "orçamento" : "pedido";
                string msgAlerta = "Não é possível adicionar itens em um " + psOuOrc + " '" + (this.Pedido?.SituacaoExtenso ?? "Indefinido") + "'. Apenas " + psOuOrc + "s 'Abertos' podem ser alterados.";
                if (Pedido.TrocaAtiva && !Global.ExibeOrcamento)
                {
                    msgAlerta = "Não é possível adicionar itens em uma troca 'A Enviar' ou 'Enviada'. Apenas trocas 'Abertas' podem ser alteradas.";
                }

                if (Pedido.OrdemCompraAtiva)
                {
                    msgAlerta = "Não é possível adicionar itens em uma ordem de compra 'A Enviar' ou 'Enviada'. Apenas ordens de compra 'Abertas' podem ser alteradas.";
                }

                _dialogService.Alert(msgAlerta, "Não permitido", "OK");
                return;
            }

            if (!Validate(false))
            {
                return;
            }

            if (!await ValidacoesEspecificas())
            {
                return;
            }

            await NavigationService.Navigate<LeitorBarrasViewModel, Produto>(new Produto()
            {
                CallbackLeitorBarras = async (p) => await DoCallbackLeitorBarras(p),
                OrdemCompra = Pedido.OrdemCompra,
                AddProdutoDireto = InserirProdutoDireto,
                ManterLeitorAberto = ManterLeitorAberto,
            });
        }

        /// <summary>
        /// Adds the product returned by the reader, or by a typed code through
        /// InserirProdutoLeitora. Quantity, fractional and stock rules are checked first. A product
        /// already on the order gets its quantity and balance increased; otherwise a new item is
        /// created. The order is then re-indexed, saved and handed to the view.
        /// </summary>
        public async Task DoCallbackLeitorBarras(Produto produto)
        {
            if (produto == null)
                return;


            if (produto.QuantidadePedido == 0)
            {
                InvokeOnMainThread(() =>
                {
                    _dialogService.Alert("A quantidade deve ser maior do que zero.", "Quantidade inválida", "OK");
                });
                return;
            }

            if (!produto.FracionaUnidade && (produto.QuantidadePedido % 1 != 0))
            {
                _dialogService.Alert("A quantidade não pode ser fracionada para este produto.", "Quantidade inválida", "OK");
                return;
            }

            // The two placeholders are, in order, the current order's internal key and the
            // product's external code. Quantities on other orders with Situacao above 4 are
            // summed, and null becomes 0.
            string s = @"SELECT SUM(ip.Quantidade) AS ColDecimal 
                                FROM ItemPedido ip 
                                INNER JOIN pedido p ON p.CdPedidoInterno = ip.CdPedido AND p.Situacao > 4 AND p.CdPedidoInterno <> ?
                                WHERE ip.CdProduto = ?";
            decimal qtdEstTotComPedido = (await _dataService.Query<Scalar>(s, _pedido.CdPedidoInterno, produto.CdProdutoExterno))?.FirstOrDefault()?.ColDecimal ?? 0;

            // Example: stock 10 with 7 already on other orders leaves 3 available, so a request
            // for 4 is refused when negative stock is not allowed. Purchase orders skip this
            // check.
            if (!Pedido.OrdemCompra && Global.NaoPermitirNegativarPedido && produto.QuantidadePedido > 0 && produto.QuantidadePedido > (produto.QuantidadeEstoque - qtdEstTotComPedido))
            {
                string mensagem = string.Format("O estoque seria negativado, a quantidade em estoque disponível é de {0}.\nDisponível: {1} - Em pedido: {2}.\nA quantidade de pedido para este produto foi zerada.", (produto.QuantidadeEstoque - qtdEstTotComPedido), produto.QuantidadeEstoque, qtdEstTotComPedido);
                InvokeOnMainThread(() =>
                {
                    _dialogService.Alert(mensagem, "Não permitido", "Ok");
                });
                return;
            }

            // A missing price counts as 0 and is refused. The hint to change the price first is
            // added only when the seller is allowed to edit prices.
            if ((produto.PrVendaPedidoAdicao ?? 0) <= 0)
            {
                string msgval = "O preço do produto deve ser maior que 0 para adicionar.";
                if (!Global.Vendedor.BloqueiaPreco)
                {
                    msgval += " Altere o preço antes de adicionar";
                }

                InvokeOnMainThread(() =>
                {
                    _dialogService.Alert(msgval, "Não permitido", "Ok");
                });
                return;
            }

            try
            {
                ItemPedido itemPed = null;
                if (_pedido.ItemPedidoList != null && _pedido.ItemPedidoList.Count > 0)
                {
                    // Items are matched by product Codigo. If two items share a code,
                    // SingleOrDefault throws and the catch shows the message. A merged item keeps
                    // its existing unit price; only quantity and balance grow.
                    itemPed = _pedido.ItemPedidoList.Where(w => w.Produto.Codigo == produto.Codigo).SingleOrDefault();
                }

                if (itemPed != null)
                {
                    itemPed.Quantidade = itemPed.Quantidade + produto.QuantidadePedido;
                    itemPed.Saldo = itemPed.Saldo + produto.QuantidadePedido;
                }
                else
                {
                    var itemNovo = new ItemPedido()
                    {
                        CdProduto = produto.CdProdutoExterno,
                        Produto = produto,
                        PercDesconto = 0,
                        CdTabelaPrecoProduto = produto?.TabelaPreco?.CdTabelaPrecoProduto ?? 0,
                        PrUnitario = produto.PrVendaPedidoAdicao ?? 0,
                        Quantidade = produto.QuantidadePedido,
                        Saldo = produto.QuantidadePedido,
                        Observacao = produto.ObservacaoItemAdicao,
                        CdFuncionario = Global.Vendedor.CdFuncionario
                    };
                    itemNovo.CdPedido = _pedido.CdPedidoInterno;
                    // For an order already stored, the server code is read back from storage, so a
                    // CdPedidoExterno set by an earlier sync is not lost when this in-memory order
                    // is saved.
                    if (_pedido.CdPedidoInterno > 0)
                    {
                        Pedido pedidoTemp = await _dataService.Get(_pedido.CdPedidoInterno);
                        if (pedidoTemp.CdPedidoExterno > 0)
                        {
                            _pedido.CdPedidoExterno = pedidoTemp.CdPedidoExterno;
                        }
                    }
                    _pedido.ItemPedidoList.Add(itemNovo);

                    ItemPedidoList = _pedido.ItemPedidoList;
                }

                // ToList stores a separate snapshot of the items in Global.ItensPedido, so later
                // changes to the collection are not reflected there.
                Global.ItensPedido = _pedido.ItemPedidoList.ToList();

                // Raises a notification for every property, so totals derived from the items are
                // redrawn.
                _pedido.RaiseAllPropertiesChanged();
                // Each item's Produto is replaced with a fresh copy from storage by CdProduto,
                // including the product just passed in.
                foreach (var itemPedido in _pedido.ItemPedidoList)
                {
                    if (itemPedido.CdProduto > 0)
                    {
                        ItemPedido item = itemPedido;
                        item.Produto = await _dataServiceProduto.Get(itemPedido.CdProduto);
                    }
                }

                produto.AdicionadoPeloLeitor = true;
                AplicarIndice(_pedido);
                await Salvar();
                // AplicarIndice runs before saving so the index percentages are stored with the
                // new item. The view is notified only after Salvar completes.
                InicioItensPedido.Invoke(_pedido, _pedido.ItemPedidoList);
            }
            catch (Exception ex)
            {
                InvokeOnMainThread(() =>
                {
                    _dialogService.Alert(ex.Message, "Problemas ao salvar o item", "OK");
                });
            }
        }

        /// <summary>
        /// With the quantity field shown, leaving the field only checks that the code exists,
        /// clearing it if not, and insertion waits for the add command. Otherwise the code is
        /// inserted at once with quantity 1.
        /// </summary>
        public async Task DoBuscaCodigoProdutoLostFocus()
        {
            if (_inserindoProdutoLeitora)
                return;

            if (string.IsNullOrEmpty(Pedido.CodigoProduto))
            {
                return;
            }

            if (ExibirQuantidadeProduto)
            {
                // Codigo is compared case-insensitively. When enabled by the globals, the same
                // text is also matched exactly against barcode and tributary EAN, with one
                // parameter added for each OR. More than one match makes SingleOrDefault throw.
                string query = "SELECT * FROM Produto WHERE UPPER(Codigo) = UPPER(?)";
                List<object> parametros = new List<object> { Pedido.CodigoProduto };
                if (Global.LiberaCodigoBarras)
                {
                    query += " OR CodigoBarras = ?";
                    parametros.Add(Pedido.CodigoProduto);
                }
                if (Global.InserirEanTrib)
                {
                    query += " OR EanTrib = ?";
                    parametros.Add(Pedido.CodigoProduto);
                }
                Produto produto = (await _dataServiceProduto.Query<Produto>(query, parametros.ToArray())).SingleOrDefault();
                if (produto == null)
                {
                    _dialogService.Alert("Nenhum produto encontrado com o código informado.", "Produto não encontrado", "OK");

                    Pedido.CodigoProduto = string.Empty;
                    Pedido.RaisePropertyChanged("CodigoProduto");
                }
                return;
            }

            await InserirProdutoLeitora(Pedido.CodigoProduto);
        }

        public async Task DoBuscaCodigoProdutoTextChange(string codigo)
        {
            if (_inserindoProdutoLeitora)
                return;

            if (string.IsNullOrEmpty(codigo))
                return;

            //detectar return do leitor de codigo de barras
            if (!codigo.Contains("\n"))
                return;

            // Example: "789123\r\n" becomes "789123" before the lookup.
            string codigoFormatado = codigo.Replace("\n", "").Replace("\r", "");

            if (ExibirQuantidadeProduto)
            {
                // With the quantity field shown, a scanned code only fills the field, so the user
                // can still set the quantity before adding.
                Pedido.CodigoProduto = codigoFormatado;
                Pedido.RaisePropertyChanged("CodigoProduto");
                return;
            }

            await InserirProdutoLeitora(codigoFormatado);
        }

        /// <summary>
        /// Each refusal clears CodigoProduto so the next scan starts empty. A found product is
        /// inserted with quantity 1, and the insertion flag is set around the callback.
        /// </summary>
        public async Task InserirProdutoLeitora(string codigo)
        {
            string pedidoOuOrcamento = ((this.Pedido.Troca) && Global.ExibeOrcamento) ? "orçamento" : "pedido";
            string msgAlerta = "Não é possível adicionar itens em um " + pedidoOuOrcamento + " '" + (this.Pedido?.SituacaoExtenso ?? "Indefinido") + "'. Apenas " + pedidoOuOrcamento + "s 'Abertos' podem ser alterados.";
            if (Pedido.TrocaAtiva && !Global.ExibeOrcamento)
            {
                msgAlerta = "Não é possível adicionar itens em uma troca 'A Enviar' ou 'Enviada'. Apenas trocas 'Abertas' podem ser alteradas.";
            }

            if (Pedido.OrdemCompraAtiva)
            {
                msgAlerta = "Não é possível adicionar itens em uma ordem de compra 'A Enviar' ou 'Enviada'. Apenas ordens de compra 'Abertas' podem ser alteradas.";
            }
            // The alert text is built above before this null check, so it uses Pedido before
            // confirming that Pedido is set.
            if (Pedido == null || Pedido.Situacao != (int)EnumPedidoSituacao.Aberto)
            {
                _dialogService.Alert(msgAlerta, "Não permitido", "OK");
                Pedido.CodigoProduto = string.Empty;
                Pedido.RaisePropertyChanged("CodigoProduto");
                return;
            }
            if (!Validate(false))
            {
                Pedido.CodigoProduto = string.Empty;
                Pedido.RaisePropertyChanged("CodigoProduto");
                return;
            }

            if (!await ValidacoesEspecificas())
            {
                Pedido.CodigoProduto = string.Empty;
                Pedido.RaisePropertyChanged("CodigoProduto");
                return;
            }

            string query = "SELECT * FROM Produto WHERE UPPER(Codigo) = UPPER(?)";
            List<object> parametros = new List<object> { codigo };

            if (Global.LiberaCodigoBarras)
            {
                query += " OR CodigoBarras = ?";
                parametros.Add(codigo);
            }

            if (Global.InserirEanTrib)
            {
                query += " OR EanTrib = ?";
                parametros.Add(codigo);
            }

            var produto = (await _dataServiceProduto.Query<Produto>(query, parametros.ToArray())).SingleOrDefault();
            if (produto == null)
            {
                _dialogService.Alert("Nenhum produto encontrado com o código informado.", "Produto não encontrado", "OK");

                Pedido.CodigoProduto = string.Empty;
                Pedido.RaisePropertyChanged("CodigoProduto");
                return;
            }

            produto.QuantidadePedido = 1;

            // Set before the callback and cleared only after CodigoProduto has been emptied and
            // announced, so the change events for that reset are ignored by both lookup handlers.
            _inserindoProdutoLeitora = true;
            try
            {
                await DoCallbackLeitorBarras(produto);

                Pedido.CodigoProduto = string.Empty;
                Pedido.RaisePropertyChanged("CodigoProduto");
                _inserindoProdutoLeitora = false;
            }
            catch (Exception ex)
            {
                // On an exception the flag is released but CodigoProduto is left as typed.
                _inserindoProdutoLeitora = false;
            }
        }

        /// <summary>
        /// Typed-code path that uses the quantity chosen on screen. The zero-quantity and
        /// fractional checks return before the try, so the finally reset does not run and both
        /// fields keep their values. The stock check compares only against the product's own stock,
        /// without counting other orders, and sets the quantity to 0.
        /// </summary>
        private async void InserirProduto()
        {
            string query = "SELECT * FROM Produto WHERE UPPER(Codigo) = UPPER(?)";
            List<object> parametros = new List<object> { Pedido.CodigoProduto };
            if (Global.LiberaCodigoBarras)
            {
                query += " OR CodigoBarras = ?";
                parametros.Add(Pedido.CodigoProduto);
            }
            if (Global.InserirEanTrib)
            {
                query += " OR EanTrib = ?";
                parametros.Add(Pedido.CodigoProduto);
            }

            List<Produto> produtoTempList = await _dataServiceProduto.Query<Produto>(query, parametros.ToArray());
            var produto = produtoTempList.SingleOrDefault();
            if (produto == null)
            {
                _dialogService.Alert("Nenhum produto encontrado com o código informado.", "Produto não encontrado", "OK");

                Pedido.CodigoProduto = string.Empty;
                Pedido.RaisePropertyChanged("CodigoProduto");
                return;
            }
            if (Pedido.QuantidadeProduto == 0)
            {
                _dialogService.Alert("A quantidade deve ser maior do que zero.", "Quantidade inválida", "OK");
                return;
            }

            if (!produto.FracionaUnidade && (Pedido.QuantidadeProduto % 1 != 0))
            {
                _dialogService.Alert("A quantidade não pode ser fracionada para este produto.", "Quantidade inválida", "OK");
                return;
            }

            if (Global.NaoPermitirNegativarPedido && Pedido.QuantidadeProduto > 0 && Pedido.QuantidadeProduto > produto.QuantidadeEstoque)
            {
                string mensagem = string.Format("O estoque seria negativado, a quantidade em estoque é de {0}.\nA quantidade de pedido para este produto foi zerada.", produto.QuantidadeEstoque);
                _dialogService.Alert(mensagem, "Não permitido", "Ok");

                Pedido.QuantidadeProduto = 0;
                return;
            }

            try
            {
                ItemPedido itemPed = null;
                // With AdicaoSeparadaTablet on, each insertion creates a separate item even for a
                // product already on the order. Otherwise items are matched by external product
                // code.
                if (!Global.AdicaoSeparadaTablet)
                {
                    itemPed = _pedido.ItemPedidoList.Where(w => w.Produto.CdProdutoExterno == produto.CdProdutoExterno).SingleOrDefault();
                }

                if (itemPed == null)
                {
                    // The new item takes the product's PrPraticado as unit price and is inserted
                    // into storage at once, before it is added to the order's list.
                    var itemNovo = new ItemPedido()
                    {
                        CdProduto = produto.CdProdutoExterno,
                        Produto = _pedido.ProdutoSelecionado,
                        PercDesconto = 0,
                        PrUnitario = produto.PrPraticado,
                        Quantidade = Pedido.QuantidadeProduto,
                        Saldo = Pedido.QuantidadeProduto,
                        CdFuncionario = Global.Vendedor.CdFuncionario
                    };
                    itemNovo.CdPedido = _pedido.CdPedidoInterno;
                    if (_pedido.CdPedidoInterno > 0)
                    {
                        Pedido pedidoTemp = await _dataService.Get(_pedido.CdPedidoInterno);
                        if (pedidoTemp.CdPedidoExterno > 0)
                        {
                            _pedido.CdPedidoExterno = pedidoTemp.CdPedidoExterno;
                        }
                    }
                    await _dataServiceItem.Insert(itemNovo);
                    _pedido.ItemPedidoList.Add(itemNovo);
                }
                else
                {
                    await _dataServiceItem.Update(itemPed);
                    itemPed.Quantidade = itemPed.Quantidade + Pedido.QuantidadeProduto;
                }

                // Both collections are rebuilt from the snapshot. Afterwards ItemPedidoList and
                // Pedido.ItemPedidoList are separate instances with the same items, so adding to
                // one no longer changes the other.
                Global.ItensPedido = _pedido.ItemPedidoList.ToList();
                ItemPedidoList = new MvxObservableCollection<ItemPedido>(Global.ItensPedido);
                _pedido.ItemPedidoList = new MvxObservableCollection<ItemPedido>(ItemPedidoList);

                foreach (var itemPedido in _pedido.ItemPedidoList)
                {
                    if (itemPedido.CdProduto > 0)
                    {
                        ItemPedido item = itemPedido;
                        item.Produto = await _dataServiceProduto.Get(itemPedido.CdProduto);
                    }
                }

                InicioItensPedido?.Invoke(Pedido, _pedido.ItemPedidoList);

                _dialogService.ShortToastAlert("Produto inserido");
            }
            catch (Exception ex)
            {
                _dialogService.Alert(ex.Message, "Problemas ao salvar o item", "OK");
            }
            finally
            {
                // Runs on success and on error: the code is cleared, the quantity goes back to 1,
                // the total is redrawn and focus returns to the code field.
                Pedido.CodigoProduto = string.Empty;
                Pedido.QuantidadeProduto = 1;
                Pedido.RaisePropertyChanged("QuantidadeProduto");
                Pedido.RaisePropertyChanged("CodigoProduto");
                Pedido.RaisePropertyChanged("ValorTotal");

                FocoProduto?.Invoke();
            }
        }

        public IMvxCommand NaoFiscal
        {
            get
            {
                return new MvxCommand(DoNaoFiscal);
            }
        }

        /// <summary>
        /// Uses the same checks as PDF generation. TipoImpressao 0 sends the non-fiscal document to
        /// ImprimePdf; any other value opens it with AbrePdf. The page size comes from the first
        /// configuration row, and without configuration the document opens with the service's
        /// default size.
        /// </summary>
        public async void DoNaoFiscal()
        {
            if (!ValidaPedido(true))
            {
                return;
            }

            var configList = await _dataServiceConfiguracao.Query<Configuracao>("SELECT * FROM Configuracao");
            if (configList != null && configList.Count > 0)
            {
                if (configList.First().TipoImpressao == 0)
                {
                    _fileService.ImprimePdf(await _montaDocumentoService.MontaDocNaoFiscal(_pedido, _dataServiceFactory, configList.First().TamanhoImpressao));
                }
                else
                {
                    _fileService.AbrePdf(await _montaDocumentoService.MontaDocNaoFiscal(_pedido, _dataServiceFactory, configList.First().TamanhoImpressao));
                }
            }
            else
            {
                _fileService.AbrePdf(await _montaDocumentoService.MontaDocNaoFiscal(_pedido, _dataServiceFactory));
            }
        }

        public IMvxCommand GerarPdf
        {
            get
            {
                return new MvxCommand(DoGerarPdf);
            }
        }

        /// <summary>
        /// Asks how to deliver the PDF. E-mail opens a prompt prefilled with the customer's address
        /// and sends through EnviaEmail. Arquivo builds the document and opens it. The prefill
        /// reads Pedido.Pessoa.Email directly.
        /// </summary>
        public void DoGerarPdf()
        {
            if (!ValidaPedido(true))
            {
                return;
            }

            _dialogService.Alert("Selecione a forma como pretende gerar o PDF.", "Como deseja gerar o PDF?", "E-mail", "Arquivo", new Action<object>((object o) =>
            {
                _dialogService.AlertEmail(Pedido.Pessoa.Email, new Action<string, string, string>(async (string p, string a, string c) =>
                {
                    await EnviaEmail(p, a, c);
                }));
            }), new Action<object>(async (object o) =>
            {
                _fileService.AbrePdf(await _montaDocumentoService.MontaDocumento(_pedido, _dataServiceFactory));
            }), "Cancelar");
        }

        /// <summary>
        /// The document is built and then sent. A blank or whitespace return counts as success, and
        /// any other text is shown as the failure reason.
        /// </summary>
        private async Task EnviaEmail(string para, string assunto, string corpo)
        {
            var loading = _userDialogs.Loading("Enviando");
            loading.Show();

            string s = await _montaDocumentoService.EnviaEmail(await _montaDocumentoService.MontaDocumento(_pedido, _dataServiceFactory), _dataServiceFactory, _pedido, para, assunto, corpo, true, false);

            loading.Hide();

            if (string.IsNullOrWhiteSpace(s))
            {
                _dialogService.Alert("E-mail enviado com sucesso", "Enviado", "Ok");
            }
            else
            {
                _dialogService.Alert(s, "Não enviado", "Ok");
            }
        }

        public IMvxCommand ExibeSelecaoCondicao
        {
            get
            {
                return new MvxCommand<EventArgs>(DoExibeSelecaoCondicao);
            }
        }

        /// <summary>
        /// Pattern shared by the condition, payment-form, price-table and customer pickers: outside
        /// the open state the touch is consumed. Otherwise the order enters search mode, so
        /// AplicarIndice applies when the screen returns, and the discount is stored as text for
        /// Inicio to restore. The picker receives this same Pedido instance.
        /// </summary>
        public void DoExibeSelecaoCondicao(EventArgs e)
        {
            if (Pedido == null || Pedido.Situacao != (int)EnumPedidoSituacao.Aberto)
            {
                e.Handled = true;
                return;
            }
            e.Handled = false;
            Pedido.ModoPesquisa = true;
            Pedido.ValorDescontoString = Pedido.ValorDesconto.ToString();
            NavigationService.Navigate<CondicaoListViewModel, Pedido>(
                Pedido);
        }

        public IMvxCommand ExibeSelecaoFormaPagto
        {
            get
            {
                return new MvxCommand<EventArgs>(DoExibeSelecaoFormaPagto);
            }
        }

        public void DoExibeSelecaoFormaPagto(EventArgs e)
        {
            if (Pedido == null || Pedido.Situacao != (int)EnumPedidoSituacao.Aberto)
            {
                e.Handled = true;
                return;
            }
            e.Handled = false;
            Pedido.ModoPesquisa = true;
            Pedido.ValorDescontoString = Pedido.ValorDesconto.ToString();
            NavigationService.Navigate<FormaPagamentoListViewModel, Pedido>(
                Pedido);
        }

        public IMvxCommand ExibeSelecaoTabelaPreco
        {
            get
            {
                return new MvxCommand<EventArgs>(DoExibeSelecaoTabelaPreco);
            }
        }

        public void DoExibeSelecaoTabelaPreco(EventArgs e)
        {
            if (Pedido == null || Pedido.Situacao != (int)EnumPedidoSituacao.Aberto)
            {
                e.Handled = true;
                return;
            }
            e.Handled = false;
            Pedido.ModoPesquisa = true;
            Pedido.ValorDescontoString = Pedido.ValorDesconto.ToString();
            NavigationService.Navigate<TabelaPrecoListViewModel, Pedido>(
                Pedido);
        }

        public IMvxCommand ExibeAdicaoPessoa
        {
            get
            {
                return new MvxCommand<EventArgs>(DoExibeAdicaoPessoa);
            }
        }

        public void DoExibeAdicaoPessoa(EventArgs e)
        {
            if (Pedido == null || Pedido.Situacao != (int)EnumPedidoSituacao.Aberto)
            {
                e.Handled = true;
                return;
            }
            e.Handled = false;
            Pedido.ModoPesquisa = true;
            Pedido.ValorDescontoString = Pedido.ValorDesconto.ToString();
            NavigationService.Navigate<PessoaListViewModel, Pedido>(
                Pedido);
        }

        public IMvxCommand TouchDesconto
        {
            get
            {
                return new MvxCommand<EventArgs>(DoTouchDesconto);
            }
        }

        /// <summary>
        /// The touch is consumed whenever the order is not open. A null Pedido also compares as not
        /// open, so the discount field stays locked then.
        /// </summary>
        public void DoTouchDesconto(EventArgs e)
        {
            e.Handled = Pedido?.Situacao != (int)EnumPedidoSituacao.Aberto;
        }

        public IMvxCommand TouchContasAbertas
        {
            get
            {
                return new MvxCommand(async () => await DoTouchContasAbertas());
            }
        }

        /// <summary>
        /// Opens the open-accounts screen filtered by the order's CdPessoa, which Salvar fills with
        /// the customer's internal code.
        /// </summary>
        private async Task DoTouchContasAbertas()
        {
            await _navigationService.Navigate<ContasAbertasViewModel, MovCpr>(new MovCpr { CdPessoa = _pedido.CdPessoa });
        }

        public IMvxCommand SomaClick
        {
            get
            {
                return new MvxCommand<EventArgs>(DoSomaClick);
            }
        }

        /// <summary>
        /// Adds one unit per click up to 999999.
        /// </summary>
        public void DoSomaClick(EventArgs e)
        {
            if (Pedido == null || Pedido.QuantidadeProduto == 999999)
            {
                return;
            }
            Pedido.QuantidadeProduto += 1;
            Pedido.RaisePropertyChanged("QuantidadeProduto");
        }

        public IMvxCommand SubtraiClick
        {
            get
            {
                return new MvxCommand<EventArgs>(DoSubtraiClick);
            }
        }

        /// <summary>
        /// Removes one unit per click but stops at 1, so the on-screen quantity does not drop to
        /// zero.
        /// </summary>
        public void DoSubtraiClick(EventArgs e)
        {
            if (Pedido == null || Pedido.QuantidadeProduto == 1)
            {
                return;
            }
            Pedido.QuantidadeProduto -= 1;
            Pedido.RaisePropertyChanged("QuantidadeProduto");
        }

        /// <summary>
        /// Asked before the screen is left. It returns true only when the user confirms with Sim,
        /// and the wording follows the same mode precedence as the other messages.
        /// </summary>
        public override async Task<bool> PermiteSair()
        {
            string msgPedido = (this.Pedido.TrocaAtiva && Global.ExibeOrcamento) ? "Deseja sair do orçamento?" : "Deseja sair do pedido?";
            if (Pedido.TrocaAtiva && !Global.ExibeOrcamento)
            {
                msgPedido = "Deseja sair da troca?";
            }

            if (Pedido.OrdemCompraAtiva)
            {
                msgPedido = "Deseja sair da ordem de compra?";
            }
            return await _userDialogs.ConfirmAsync(
                new ConfirmConfig()
                {
                    CancelText = "Não",
                    OkText = "Sim",
                    Message = "Quaisquer alterações não salvas serão perdidas.",
                    Title = msgPedido
                }
            );
        }

        /// <summary>
        /// The list label is built from a singular word plus "s". Choosing Sim calls
        /// VoltarParaLista, and unsaved changes are dropped.
        /// </summary>
        public override void VoltarPressionado()
        {
            string textMsg = "pedido";
            if (Pedido.TrocaAtiva)
            {
                textMsg = Global.ExibeOrcamento ? "orçamento" : "troca";
            }

            if (Pedido.OrdemCompraAtiva)
            {
                textMsg = "ordens de compra";
            }

            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", "Deseja voltar para a lista de " + textMsg + "s?", "Sim", "Não", VoltarParaLista);
        }

        /// <summary>
        /// Marks the navigation as coming from an order. It passes the list's date range and
        /// customer search text back so the list can reopen with the same filters.
        /// </summary>
        private void VoltarParaLista(object obj)
        {
            Global.OrigemPedido = true;
            NavigationService.Navigate<
                PedidoListViewModel, Pedido>(
                new Pedido()
                {
                    TrocaAtiva = this._pedido.TrocaAtiva,
                    OrdemCompraAtiva = this._pedido.OrdemCompraAtiva,
                    DataInicioString = _pedido.DataInicioString,
                    DataFimString = _pedido.DataFimString,
                    DescricaoPesquisaPessoa = _pedido.DescricaoPesquisaPessoa
                }
            );
        }

        /// <summary>
        /// Solves a rule of three with exactly one missing value, and any other count of nulls
        /// throws. Examples: total missing, 25 at 10% gives 250; percentage missing, 50 of 200
        /// gives 25; value missing, 15% of 200 gives 30. A zero divisor throws
        /// DivideByZeroException.
        /// </summary>
        public static decimal RegraDeTres(decimal? total, decimal? variavel, decimal? percentual)
        {
            if (((total.HasValue ? 0 : 1) + (variavel.HasValue ? 0 : 1) + (percentual.HasValue ? 0 : 1)) != 1)
                throw new ArgumentException("Apenas 1 parâmetro pode ser nulo/vazio");

            if (!total.HasValue && percentual.HasValue && variavel.HasValue)
                return (variavel.Value * 100) / percentual.Value;
            if (!percentual.HasValue && total.HasValue && variavel.HasValue)
                return (variavel.Value * 100) / total.Value;
            if (!variavel.HasValue && total.HasValue && percentual.HasValue)
                return (percentual.Value * total.Value) / 100;

            return 0;
        }

        /// <summary>
        /// Looks for a row of the same price table for the product's group and uses its
        /// IndicePrecoProduto, falling back to the given table's index. The price is PrVenda times
        /// the index, rounded to two decimals with ties to even: 10.05 × 1.15 = 11.5575 gives
        /// 11.56, and 12.345 gives 12.34.
        /// </summary>
        private async Task<decimal> DefinePrecoTabela(TabelaPreco tabelaPreco, Produto produto)
        {
            var tabelaPrecoPrincipal = await _dataService.Query<TabelaPreco>(
                $@"SELECT IndicePrecoProduto FROM TabelaPreco 
                WHERE CdTabelaPreco = {tabelaPreco.CdTabelaPreco} AND CdGrupoProduto = {produto.CdGrupo}");

            TabelaPreco tabelaPrecoCoIndice = tabelaPrecoPrincipal?.FirstOrDefault() ?? tabelaPreco;

            return decimal.Round(produto.PrVenda * tabelaPrecoCoIndice.IndicePrecoProduto, 2, MidpointRounding.ToEven);

        }
    }
}
