/*
 * Runs the screen for one internal order tied to a comanda number. Inicio prepares the order, its
 * item list and the screen fields. DoExibeAdicaoProduto either builds an item from a typed code or
 * opens the product list. DoSave persists the order through Salvar and then returns to the order
 * list. The comanda checks are repeated in DoExibeAdicaoProduto, DoBuscaComanda and DoSave: active
 * comanda, saved order cannot change number, another open order on the same number, and
 * confirmation of a change. Those checks share _numeroComandaOriginal and answer through
 * NavegaComanda, AlterarComanda and CancelaComanda, while guard flags drop calls that overlap a
 * running save, delete or navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmValidation;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    /// <summary>
    /// Most members read Pedido or _pedido without a null check, so they expect Inicio to have set
    /// the order first. The base class receives the same navigation service that is also kept in
    /// _navigationService.
    /// </summary>
    public class PedidoInternoViewModel : BaseViewModel<Pedido>
    {
        #region Campos

        /// <summary>
        /// Holds the same instance passed to the base constructor. It is used for every navigation
        /// here except the alert callback in Inicio, which goes through the base NavigationService.
        /// </summary>
        private readonly IMvxNavigationService _navigationService;

        #region Serviços

        private IDialogService _dialogService;
        /// <summary>
        /// _fetchDataService, _fileService and _dataServiceFactory are only used together, as the
        /// arguments of the SincronizarTudo calls in Salvar and ExcluirPedido.
        /// </summary>
        private IFetchDataService _fetchDataService;
        private IFileService _fileService;
        private IDataServiceFactory _dataServiceFactory;
        /// <summary>
        /// One typed data service per entity, each created once in the constructor. The Pedido
        /// service also runs raw SQL that maps to Ambiente and ItemPedido rows.
        /// </summary>
        private readonly IDataService<Pedido> _dataService;
        private readonly IDataService<Produto> _dataServiceProduto;
        private readonly IDataService<ItemPedido> _dataServiceItem;
        private readonly IDataService<Funcionario> _dataServiceFunc;
        private readonly IDataService<CondicaoPagamento> _dataServiceCondicao;
        private readonly IDataService<Comandas> _dataServiceComanda;
        private readonly IDataService<Ambiente> _dataServiceAmbiente;
        private readonly IDataService<Acompanhamento> _dataServiceAcompanhamento;
        private readonly IDataService<ItemAcompanhamento> _dataServiceItemAcompanhamento;

        #endregion

        /// <summary>
        /// Backing field of Pedido. The code reads _pedido and Pedido interchangeably, and both
        /// refer to the same object.
        /// </summary>
        private Pedido _pedido;

        /// <summary>
        /// The other open order found on the same comanda number. It is stored before the alert is
        /// shown, so NavegaComanda can navigate to it if the user answers yes.
        /// </summary>
        private Pedido _pedidoAberto;

        /// <summary>
        /// The last comanda number the screen accepted. It is set in Inicio, after each item
        /// insertion and in AlterarComanda. A differing Pedido.NumeroComanda counts as a change,
        /// and rejected changes are reverted to this value. Example: original 12, the user types 15
        /// on a saved order, so the number goes back to 12.
        /// </summary>
        private int _numeroComandaOriginal;
        /// <summary>
        /// A one-shot flag. When it is true, the next DoBuscaComanda returns true without any check
        /// and clears it. DoSave, DoExibeAdicaoProduto and its open-order alert set it, so the
        /// following comanda-field check does not prompt again.
        /// </summary>
        private bool _naoPerguntaComanda;
        /// <summary>
        /// _salvandoPedido and _excluindoPedido make DoSave and DoDelete return at once while a
        /// save or delete is in progress. Each path that sets them clears them again.
        /// </summary>
        private bool _salvandoPedido;
        private bool _excluindoPedido;
        /// <summary>
        /// Set while the copos screen is awaited, so a second tap does nothing until that
        /// navigation returns.
        /// </summary>
        private bool _abrindoListaCopos;

        /// <summary>
        /// Invoked after an item is added, with the order and the newly built item collection. A
        /// subscriber holding the old collection instance gets the new one this way.
        /// </summary>
        public Action<Pedido, MvxObservableCollection<ItemPedido>> InicioItensPedido;

        #endregion

        #region Tela

        /// <summary>
        /// Focus callbacks supplied by the view. Every call site uses ?. so an unset callback is
        /// simply skipped.
        /// </summary>
        public Action FocoComanda { get; set; }
        public Action FocoMesa { get; set; }
        public Action FocoProduto { get; set; }
        public Action FocoQuantidade { get; set; }

        #endregion

        #region Propriedades

        private string _descricaoAmbiente;

        private Ambiente _selectedAmbiente;
        private ObservableDictionary<string, string> _errors;
        private string _descricaoProduto;
        private string _observacaoItem;
        private string _codigoProduto;
        private Produto _selectedProduto;
        /// <summary>
        /// Taken from Global.PedidoInternoResumidoTablet in Inicio.
        /// </summary>
        private bool _isPedidoResumido;
        private bool _exibeAmbiente;
        /// <summary>
        /// Re-entry guard for DoExibeAdicaoProduto only, separate from the save guard. Every exit
        /// after it is set clears it again.
        /// </summary>
        private bool _salvando;
        private IUserDialogs _userDialogs;

        #endregion

        #region Ctor

		/// <summary>
		/// Only wires dependencies. One data service per entity is created from the factory and no
		/// data is read here.
		/// </summary>
		public PedidoInternoViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IFetchDataService fetchDataService,
            IUserDialogs userDialogs, IFileService fileService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Pedido>();
            _dataServiceProduto = dataServiceFactory.CreateFactory<Produto>();
            _dataServiceItem = dataServiceFactory.CreateFactory<ItemPedido>();
            _dataServiceFunc = dataServiceFactory.CreateFactory<Funcionario>();
            _dataServiceCondicao = dataServiceFactory.CreateFactory<CondicaoPagamento>();
            _dataServiceComanda = dataServiceFactory.CreateFactory<Comandas>();
            _dataServiceAmbiente = dataServiceFactory.CreateFactory<Ambiente>();
            _dataServiceAcompanhamento = dataServiceFactory.CreateFactory<Acompanhamento>();
            _dataServiceItemAcompanhamento = dataServiceFactory.CreateFactory<ItemAcompanhamento>();
            _fileService = fileService;
            _dataServiceFactory = dataServiceFactory;
            _fetchDataService = fetchDataService;
            _dialogService = dialogService;
            _userDialogs = userDialogs;
            _navigationService = navigationService;
        }

        /// <summary>
        /// Resets screen state for the given order, or for a new one when pedido is null. It fills
        /// defaults for new orders, links the seller, items and environment, and re-prices items.
        /// Any exception becomes an alert, and the loading indicator is hidden either way.
        /// </summary>
        public async Task Inicio(Pedido pedido, MvxObservableCollection<ItemPedido> itensPedido)
        {
            try
            {
                // With seller code 0 nothing else is initialised. The OK button of the alert
                // navigates back to the order list.
                if (Global.CdVendedor == 0)
                {
                    _dialogService.Alert("É necessário estar logado com um usuário diferente de 0.", "Vendedor inválido", "OK", null,
                        async o => await NavigationService.Navigate<PedidoInternoListViewModel>());
                    return;
                }

                // Only the row count matters: at least one distinct nonzero CdAmbienteExterno
                // makes the environment selector visible.
                var ambientes = (await _dataService.Query<Ambiente>("SELECT DISTINCT CdAmbienteExterno FROM Ambiente WHERE CdAmbienteExterno <> 0")).ToList();
                ExibeAmbiente = ambientes.Count > 0;

                // A fresh dictionary clears validation marks left over from the previous order.
                Errors = new ObservableDictionary<string, string>();
                _naoPerguntaComanda = false;
                _salvandoPedido = false;
                _excluindoPedido = false;

                // A null order is replaced by a new Pedido assigned to both the property and the
                // local variable. From here on, pedido, Pedido and _pedido are the same object.
                if (pedido == null)
                {
                    Pedido = pedido = new Pedido();
                }
                else
                {
                    Pedido = pedido;
                }

                // Baseline for every later comanda change check.
                _numeroComandaOriginal = Pedido.NumeroComanda;

                Pedido.AguardandoSairTela = false;

                // Clears the product entry fields and sets the default quantity of 1. Notification
                // for the quantity is raised by hand because the property is set on the model.
                Pedido.ProdutoSelecionado = null;
                Pedido.QuantidadeProduto = 1;
                _pedido.RaisePropertyChanged(() => _pedido.QuantidadeProduto);
                DescricaoProduto = string.Empty;
                ObservacaoItem = string.Empty;
                CodigoProduto = string.Empty;

                // Only a new order (CdPedidoInterno 0) gets a fresh removed-items list and a
                // default payment condition. The condition is the first returned one of type
                // AVista, and an empty result leaves the condition unchanged.
                if (pedido.CdPedidoInterno == 0)
                {
                    Global.ItensPedidoRemovidos = new List<ItemPedido>();
                    var condicao = await _dataServiceCondicao.Get(w => w.Tipo == CondicaoPagamentoTipo.AVista, o => o.CdCondicaoPagamentoExterno);
                    if (condicao != null && condicao.Count > 0)
                    {
                        pedido.CdCondicaoPagamento = condicao.First().CdCondicaoPagamentoExterno;
                    }
                }

                // An order without a seller takes the logged-in seller code, and the Funcionario
                // row is loaded below if it is missing.
                if (pedido.CdVendedor == 0)
                {
                    pedido.CdVendedor = Global.CdVendedor;
                }

                if (pedido.Vendedor == null)
                {
                    pedido.Vendedor = await _dataServiceFunc.Get(pedido.CdVendedor);
                }

                // The caller's collection is used only when the order has no items. An order that
                // arrives with items keeps its own list and itensPedido is ignored.
                if ((pedido.ItemPedidoList?.Count ?? 0) == 0)
                {
                    pedido.ItemPedidoList = itensPedido;
                }

                // The environment is loaded by code when missing. Assigning SelectedAmbiente also
                // refreshes DescricaoAmbiente, and an order with CdAmbiente 0 clears both.
                if (pedido.CdAmbiente > 0)
                {
                    if (pedido.Ambiente == null)
                    {
                        pedido.Ambiente = await _dataServiceAmbiente.Get(pedido.CdAmbiente);
                    }

                    SelectedAmbiente = pedido.Ambiente;
                }
                else
                {
                    SelectedAmbiente = null;
                }

                // Recomputes special prices for the loaded items, since quantities may have
                // crossed a threshold.
                AplicaPrEspecial();

                IsPedidoResumido = Global.PedidoInternoResumidoTablet;
            }
            catch (Exception ex)
            {
                _dialogService.Alert(ex.Message, "Problemas ao iniciar o pedido", "OK");
            }
            finally
            {
                // Runs on success and on failure, and hides the indicator only if it is currently
                // showing.
                if (_userDialogs.Loading().IsShowing)
                    _userDialogs.Loading().Hide();
            }
        }

        public override void Start()
        {
            base.Start();
        }

        #endregion

        #region Actions

        /// <summary>
        /// Wrapper with a dialog-callback signature (object argument). It runs the same save as the
        /// Save command.
        /// </summary>
        private async void FinalizarPedido(object obj)
        {
            await DoSave(false);
        }

        #endregion

        #region Bindings

        public Pedido Pedido
        {
            get => _pedido;
            // RaiseAndSetIfChanged notifies only when a different reference is assigned.
            set => this.RaiseAndSetIfChanged(ref _pedido, value);
        }

        public string DescricaoAmbiente
        {
            get
            {
                return _descricaoAmbiente;
            }
            set
            {
                _descricaoAmbiente = value;
                RaisePropertyChanged(() => DescricaoAmbiente);
            }
        }

        /// <summary>
        /// Private setter. Every assignment also rewrites DescricaoAmbiente, with an empty string
        /// when set to null.
        /// </summary>
        public Ambiente SelectedAmbiente
        {
            get
            {
                return _selectedAmbiente;
            }
            private set
            {
                _selectedAmbiente = value;
                RaisePropertyChanged(() => SelectedAmbiente);
                DescricaoAmbiente = SelectedAmbiente != null ? SelectedAmbiente.Descricao : string.Empty;
            }
        }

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
        /// The only rule is a nonzero NumeroComanda. On failure Errors gets the key NumeroComanda
        /// with the message Informar. Errors is replaced on every call, so a passing validation
        /// clears the old marks.
        /// </summary>
        private bool Validate(bool validarDesconto = true)
        {
            var vm = new ValidationHelper();
            vm.AddRule("NumeroComanda", () => RuleResult.Assert(Pedido.NumeroComanda != 0, "Informar"));

            var result = vm.ValidateAll();
            Errors = result.AsObservableDictionary();
            var isValid = result.IsValid;
            return isValid;
        }

        public string DescricaoProduto
        {
            get { return _descricaoProduto; }
            set
            {
                _descricaoProduto = value;
                RaisePropertyChanged(() => DescricaoProduto);
            }
        }

        public string ObservacaoItem
        {
            get { return _observacaoItem; }
            set
            {
                _observacaoItem = value;
                RaisePropertyChanged(() => ObservacaoItem);
            }
        }

        /// <summary>
        /// Whether this is empty decides the branch in DoExibeAdicaoProduto. Text adds an item
        /// directly, while empty opens the product list.
        /// </summary>
        public string CodigoProduto
        {
            get { return _codigoProduto; }
            set
            {
                _codigoProduto = value;
                RaisePropertyChanged(() => CodigoProduto);
            }
        }

        /// <summary>
        /// Clearing the code first makes DoExibeAdicaoProduto take the product-list branch once its
        /// comanda and status checks pass.
        /// </summary>
        public async Task DoExibeAdicaoProdutoFab()
        {
            CodigoProduto = null;
            await DoExibeAdicaoProduto();
        }

        public IMvxCommand ExibeAdicaoProduto
        {
            get
            {
                // A new command object is built on every read of the property.
                return new MvxCommand(async () =>
                {
                    await DoExibeAdicaoProduto();
                });
            }
        }

        /// <summary>
        /// Runs the comanda checks, the order status check and validation. With a code it builds
        /// and appends an item, possibly asking for accompaniments. Without a code it opens the
        /// product search list. Each rejection shows an alert and returns with the entry state
        /// restored.
        /// </summary>
        public async Task DoExibeAdicaoProduto()
        {
            if (_salvando)
            {
                return;
            }

            // With ValidaComandaAtiva on, the number must exist in the Comandas table. Otherwise
            // it is reverted to the baseline and nothing is added.
            if (Global.ValidaComandaAtiva)
            {
                var comandaAtiva = await _dataServiceComanda.Get<Comandas>(w => w.NrComanda == Pedido.NumeroComanda);

                if (comandaAtiva == null || comandaAtiva.Count == 0)
                {
                    _dialogService.Alert("Verifique se o número da comanda foi informado corretamente.\nCaso o número da comanda esteja correto, deve ser verificado a lista de comandas ativas.", "Comanda Inválida", "OK");
                    Pedido.NumeroComanda = _numeroComandaOriginal;
                    Pedido.RaisePropertyChanged(() => Pedido.NumeroComanda);
                    return;
                }
            }

            // A saved order cannot change its comanda. The revert happens only when the baseline
            // is above 0. With baseline 0 the typed number stays and only the notification is
            // raised.
            if (_numeroComandaOriginal != Pedido.NumeroComanda)
            {
                if (Pedido.CdPedidoInterno != 0)
                {
                    _dialogService.Alert("Não é possível alterar a comanda", "Comanda Salva", "OK");
                    if (_numeroComandaOriginal > 0)
                        Pedido.NumeroComanda = _numeroComandaOriginal;
                    Pedido.RaisePropertyChanged(() => Pedido.NumeroComanda);
                    return;
                }

                // Looks for another order on the same number that is not flagged Excluir and not
                // Finalizado, Cancelado or Faturado.
                var pAberto = await _dataService.Get<Pedido>(w => w.NumeroComanda == Pedido.NumeroComanda && w.Excluir == false && w.NumeroComanda != _numeroComandaOriginal && w.Situacao != (int)SituacaoPedido.Finalizado && w.Situacao != (int)SituacaoPedido.Cancelado && w.Situacao != (int)SituacaoPedido.Faturado);
                if (pAberto != null && pAberto.Count > 0)
                {
                    _pedidoAberto = pAberto.First();
                    // The alert does not block. NavegaComanda or CancelaComanda run later, and
                    // this call returns without adding anything.
                    _dialogService.Alert("Deseja navegar até o pedido da comanda?", "Comanda Aberta", "Sim", "Não", NavegaComanda, CancelaComanda);
                    _naoPerguntaComanda = true;
                    return;
                }
                else if (_numeroComandaOriginal != 0)
                {
                    _dialogService.Alert("Deseja realmente alterar o número da comanda?", "Alterar Comanda", "Sim", "Não", AlterarComanda, CancelaComanda);
                    return;
                }

            }

            // From here every early return clears _salvando again. _naoPerguntaComanda keeps the
            // comanda field from prompting while the item is being added.
            _salvando = true;
            _naoPerguntaComanda = true;

            // ValidaComanda reverts the number itself when it rejects.
            if (!await ValidaComanda())
            {
                _salvando = false;
                return;
            }

            // Items can only be added while the order is not Finalizado, Cancelado, Faturado or
            // FinalizadoComPedidoVendaNecessario.
            if (_pedido == null || _pedido.Situacao == (int)SituacaoPedido.Finalizado || _pedido.Situacao == (int)SituacaoPedido.Cancelado || _pedido.Situacao == (int)SituacaoPedido.Faturado ||
                _pedido.Situacao == (int)SituacaoPedido.FinalizadoComPedidoVendaNecessario)
            {
                _dialogService.Alert($"Não é possível adicionar itens em um pedido '{(Pedido != null ? Pedido.SituacaoExtenso : "inexistente")}'. Apenas pedidos 'Abertos' podem ser alterados.", "Não permitido", "OK");
                _salvando = false;
                return;
            }

            if (!Validate(false))
            {
                _salvando = false;
                return;
            }

            if (!string.IsNullOrEmpty(CodigoProduto))
            {
                // DoBuscaCodigoProduto may already have chosen the product. Otherwise the first
                // exact Codigo match is used, and no match stops the addition.
                if (Pedido.ProdutoSelecionado == null)
                {
                    var produtos = await _dataServiceProduto.Get<Produto>(w => w.Codigo.Equals(CodigoProduto));

                    if (produtos == null || produtos.Count == 0)
                    {
                        _dialogService.Alert("Produto não localizado a partir do código.", "Código não encontrado", "OK");
                        _salvando = false;
                        return;
                    }
                    else
                    {
                        Pedido.ProdutoSelecionado = produtos.First();
                    }
                }

                // A quantity of exactly zero is rejected here.
                if (Pedido.QuantidadeProduto == 0)
                {
                    _dialogService.Alert("A quantidade deve ser maior do que zero.", "Quantidade inválida", "OK");
                    _salvando = false;
                    return;
                }

                // x % 1 gives the fractional part. For example 1.5 % 1 = 0.5, so 1.5 units are
                // refused for a product without FracionaUnidade, while 2.0 passes.
                if (!Pedido.ProdutoSelecionado.FracionaUnidade && Pedido.QuantidadeProduto % 1 != 0)
                {
                    _dialogService.Alert("A quantidade não pode ser fracionada para este produto.", "Quantidade inválida", "OK");
                    _salvando = false;
                    return;
                }

                // This check runs before the try block, so the finally reset does not run.
                // Example: stock 3 and quantity 5 give the alert, and the quantity shown stays at
                // 0 until the user changes it.
                if (Global.NaoPermitirNegativarPedido && Pedido.QuantidadeProduto > 0 && Pedido.QuantidadeProduto > Pedido.ProdutoSelecionado.QuantidadeEstoque)
                {
                    var msgDialog = $"O estoque seria negativado, a quantidade em estoque é de {Pedido.ProdutoSelecionado.QuantidadeEstoque}.\nA quantidade de pedido para este produto foi zerada.";
                    _dialogService.Alert(msgDialog, "Não permitido", "Ok");
                    Pedido.QuantidadeProduto = 0;
                    _salvando = false;
                    return;
                }

                try
                {
                    // A new line starts at the product's PrPraticado with no discount. Saldo
                    // equals the quantity, and the line is attributed to the session seller.
                    var itemNovo = new ItemPedido
                    {
                        CdProduto = _pedido.ProdutoSelecionado.CdProdutoExterno,
                        Produto = _pedido.ProdutoSelecionado,
                        PercDesconto = 0,
                        PrUnitario = _pedido.ProdutoSelecionado.PrPraticado,
                        Quantidade = Pedido.QuantidadeProduto,
                        Saldo = Pedido.QuantidadeProduto,
                        Observacao = ObservacaoItem,
                        CdFuncionario = Global.Vendedor.CdFuncionario,
                    };

                    // CdPedido is 0 for an order not yet saved, and Salvar fills it in for new
                    // orders. For a saved order, the stored row's external id is copied when it
                    // has been assigned one.
                    itemNovo.CdPedido = _pedido.CdPedidoInterno;
                    if (_pedido.CdPedidoInterno > 0)
                    {
                        var pedAtual = await _dataService.Get(_pedido.CdPedidoInterno);
                        if (pedAtual.CdPedidoExterno > 0)
                        {
                            _pedido.CdPedidoExterno = pedAtual.CdPedidoExterno;
                        }
                    }

                    var qtdItem = _pedido.ItemPedidoList.Where(w => w.CdProduto == itemNovo.CdProduto).Sum(s => s.Quantidade) + itemNovo.Quantidade;

                    if (_pedido.ProdutoSelecionado.PrEspecial > 0 && _pedido.ProdutoSelecionado.QtdPrEspecial > 0 && qtdItem >= _pedido.ProdutoSelecionado.QtdPrEspecial)
                    {
                        foreach (var itemPed in _pedido.ItemPedidoList.Where(w => w.CdProduto == itemNovo.CdProduto))
                        {
                            if (itemPed.PrUnitario != _pedido.ProdutoSelecionado.PrEspecial)
                            {
                                itemPed.PrUnitario = _pedido.ProdutoSelecionado.PrEspecial;
                                itemPed.PrecoAlterado = true;
                            }
                        }

                        itemNovo.PrUnitario = _pedido.ProdutoSelecionado.PrEspecial;
                    }

                    // After appending, the list is copied to Global.ItensPedido and the order
                    // receives a new collection built from that copy. That is why
                    // InicioItensPedido passes the new instance on.
                    _pedido.ItemPedidoList.Add(itemNovo);
                    Global.ItensPedido = _pedido.ItemPedidoList.ToList();
                    _pedido.ItemPedidoList = new MvxObservableCollection<ItemPedido>(Global.ItensPedido);
                    _pedido.RaisePropertyChanged(() => _pedido.ValorComanda);
                    _pedido.RaisePropertyChanged(() => _pedido.ValorPedido);

                    // Reloads Produto for every line with a product code, one query per line, so
                    // each line carries the current product row.
                    foreach (var itemped in _pedido.ItemPedidoList)
                    {
                        if (itemped.CdProduto > 0)
                            itemped.Produto = await _dataServiceProduto.Get(itemped.CdProduto);
                    }

                    InicioItensPedido?.Invoke(Pedido, _pedido.ItemPedidoList);

                    // When the product has accompaniments, the item is handed to
                    // AcompanhamentoViewModel and the boolean result is awaited before continuing.
                    var acomp = await _dataServiceAcompanhamento.Get<List<Acompanhamento>>(w => w.CdProdutoExterno == itemNovo.CdProduto);
                    if (acomp != null && acomp.Count > 0)
                    {
                        var acompParam = new Acompanhamento
                        {
                            ItemPedido = itemNovo
                        };

                        var refres = await _navigationService.Navigate<AcompanhamentoViewModel, Acompanhamento, bool>(acompParam);

                        if (refres)
                        {
                            if (itemNovo.ItemAcompanhamentos != null)
                            {
                                itemNovo.RaiseAllPropertiesChanged();
                                foreach (var acmp in itemNovo.ItemAcompanhamentos)
                                {
                                    acmp.Acompanhamento.RaisePropertyChanged(() => acmp.Acompanhamento.Descricao);
                                    acmp.Acompanhamento.RaisePropertyChanged(() => acmp.Acompanhamento.Valor);
                                }
                                // The item's accompaniment value is each accompaniment's Valor
                                // times the item quantity. Example: 2.00 and 1.50 with quantity 3
                                // give (2.00+1.50)×3 = 10.50. The order value is then the sum over
                                // all lines.
                                itemNovo.ValorAcompanhamentos = itemNovo.ItemAcompanhamentos.Sum(s => s.Valor * itemNovo.Quantidade);
                                itemNovo.RaisePropertyChanged(() => itemNovo.ValorAcompanhamentos);
                                _pedido.ValorAcompanhamentos = _pedido.ItemPedidoList.Sum(s => s.ValorAcompanhamentos);
                                _pedido.RaisePropertyChanged(() => _pedido.ValorAcompanhamentos);
                                _pedido.RaisePropertyChanged(() => _pedido.ValorComanda);
                                _pedido.RaisePropertyChanged(() => _pedido.ValorPedido);
                            }
                        }
                    }

                    _dialogService.ShortToastAlert("Produto inserido");
                }
                catch (Exception ex)
                {
                    // The return in this catch still runs the finally block below, so the entry
                    // fields are reset after a failure too.
                    _dialogService.Alert(ex.Message, "Problemas ao salvar o item", "OK");
                    _salvando = false;
                    return;
                }
                finally
                {
                    // Resets the entry fields and makes the current comanda number the new
                    // baseline, which fixes it for the later checks, then focuses the product
                    // field.
                    _salvando = false;
                    Pedido.ProdutoSelecionado = null;
                    Pedido.QuantidadeProduto = 1;
                    _pedido.RaisePropertyChanged(() => _pedido.QuantidadeProduto);
                    DescricaoProduto = string.Empty;
                    ObservacaoItem = string.Empty;
                    CodigoProduto = string.Empty;
                    _numeroComandaOriginal = Pedido.NumeroComanda;

                    FocoProduto?.Invoke();
                }
            }
            else
            {
                _salvando = false;
                // With no code, the item list is copied to Global.ItensPedido and product rows are
                // reloaded. The order is then opened in the product search list with ModoPesquisa
                // set.
                Global.ItensPedido = new List<ItemPedido>(_pedido.ItemPedidoList);
                foreach (var item in _pedido.ItemPedidoList)
                {
                    if (item.CdProduto > 0)
                        item.Produto = await _dataServiceProduto.Get(item.CdProduto);
                }
                _pedido.ModoPesquisa = true;
                await _navigationService.Navigate<ProdutoListaAdicaoPedidoInternoViewModel, Pedido>(_pedido);
            }
        }

        /// <summary>
        /// Private setter that keeps DescricaoProduto in step with the assigned product, using an
        /// empty string for null.
        /// </summary>
        public Produto SelectedProduto
        {
            get
            {
                return _selectedProduto;
            }
            private set
            {
                _selectedProduto = value;
                RaisePropertyChanged(() => SelectedProduto);
                DescricaoProduto = SelectedProduto != null ? SelectedProduto.Descricao : string.Empty;
            }
        }

        /// <summary>
        /// Resolves the typed code to one product. A zero quantity is set back to 1 first.
        /// </summary>
        public async Task DoBuscaCodigoProduto()
        {
            if (Pedido.QuantidadeProduto == 0)
            {
                Pedido.QuantidadeProduto = 1;
            }
            _pedido.RaisePropertyChanged(() => _pedido.QuantidadeProduto);

            if (Pedido == null || string.IsNullOrEmpty(CodigoProduto))
            {
                DescricaoProduto = string.Empty;
                ObservacaoItem = string.Empty;
                return;
            }

            // Each optional OR adds one placeholder and one more copy of the code, so placeholders
            // and parameters stay in order. Example: with both flags on, the SQL has three ? and
            // the array holds the code three times.
            var parametros = new List<object> { CodigoProduto };
            var texto = "SELECT * FROM Produto WHERE UPPER(Codigo) = UPPER(?)";
            if (Global.LiberaCodigoBarras)
            {
                texto += " OR CodigoBarras = ?";
                parametros.Add(CodigoProduto);
            }
            if (Global.InserirEanTrib)
            {
                texto += " OR EanTrib = ?";
                parametros.Add(CodigoProduto);
            }

            // SingleOrDefault throws when more than one row matches, for example a code equal to
            // another product's barcode. Zero rows lead to the not-found alert.
            var produto = (await _dataServiceProduto.Query<Produto>(texto, parametros.ToArray())).SingleOrDefault();
            if (produto != null)
            {
                DescricaoProduto = produto.Descricao;
                Pedido.ProdutoSelecionado = produto;
            }
            else
            {
                // When no product is found, the selection, code and description are all cleared.
                Pedido.ProdutoSelecionado = null;
                CodigoProduto = string.Empty;
                DescricaoProduto = string.Empty;
                _dialogService.Alert("Produto não localizado a partir do código.", "Código não encontrado", "OK");
            }
        }

        public bool IsPedidoResumido
        {
            get { return _isPedidoResumido; }
            set { this.RaiseAndSetIfChanged(ref _isPedidoResumido, value); }
        }

        /// <summary>
        /// Returns true when the flow may go on and false when the number was rejected or another
        /// order was offered. For a confirmation it returns true at once, and the user's answer
        /// arrives later through AlterarComanda or CancelaComanda.
        /// </summary>
        public async Task<bool> DoBuscaComanda()
        {
            if (Pedido == null)
            {
                return true;
            }

            if (Pedido.NumeroComanda == _numeroComandaOriginal)
            {
                return true;
            }

            // AguardandoSairTela and _naoPerguntaComanda are one-shot: each is cleared when it
            // short-circuits a check.
            if (Pedido.AguardandoSairTela)
            {
                Pedido.AguardandoSairTela = false;
                return true;
            }

            if (_naoPerguntaComanda)
            {
                _naoPerguntaComanda = false;
                return true;
            }

            // On a saved order the number is reverted when the baseline is above 0. The method
            // still returns true.
            if (Pedido.CdPedidoInterno != 0)
            {
                _dialogService.Alert("Não é possível alterar a comanda", "Comanda Salva", "OK");
                if (_numeroComandaOriginal > 0)
                    Pedido.NumeroComanda = _numeroComandaOriginal;
                Pedido.RaisePropertyChanged(() => Pedido.NumeroComanda);
                return true;
            }

            if (Global.ValidaComandaAtiva)
            {
                var comandaAtiva = await _dataServiceComanda.Get<Comandas>(w => w.NrComanda == Pedido.NumeroComanda);

                if (comandaAtiva == null || comandaAtiva.Count == 0)
                {
                    _dialogService.Alert("Verifique se o número da comanda foi informado corretamente.\nCaso o número da comanda esteja correto, deve ser verificado a lista de comandas ativas.", "Comanda Inválida", "OK");
                    Pedido.NumeroComanda = _numeroComandaOriginal;
                    Pedido.RaisePropertyChanged(() => Pedido.NumeroComanda);
                    return false;
                }
            }

            // Same open-order query as the other comanda checks. A match stores the order and
            // offers to navigate to it.
            var pAberto = await _dataService.Get<Pedido>(w => w.NumeroComanda == Pedido.NumeroComanda && w.Excluir == false && w.NumeroComanda != _numeroComandaOriginal && w.Situacao != (int)SituacaoPedido.Finalizado && w.Situacao != (int)SituacaoPedido.Cancelado && w.Situacao != (int)SituacaoPedido.Faturado);
            if (pAberto != null && pAberto.Count > 0)
            {
                _pedidoAberto = pAberto.First();
                _dialogService.Alert("Deseja navegar até o pedido da comanda?", "Comanda Aberta", "Sim", "Não", NavegaComanda, CancelaComanda);
                return false;
            }
            else if (_numeroComandaOriginal != 0)
            {
                _dialogService.Alert("Deseja realmente alterar o número da comanda?", "Alterar Comanda", "Sim", "Não", AlterarComanda, CancelaComanda);
            }

            return true;
        }

        /// <summary>
        /// Opens the pager screen for the order stored by the last open-order check.
        /// </summary>
        private void NavegaComanda(object obj)
        {
            _navigationService.Navigate<PedidoInternoPagerViewModel, Pedido>(_pedidoAberto);
        }

        /// <summary>
        /// The user confirmed the change, so the current number becomes the baseline and later
        /// checks treat it as unchanged.
        /// </summary>
        private void AlterarComanda(object obj)
        {
            _numeroComandaOriginal = Pedido.NumeroComanda;
        }

        /// <summary>
        /// Restores the baseline number and returns focus to the comanda field.
        /// </summary>
        private void CancelaComanda(object obj)
        {
            Pedido.NumeroComanda = _numeroComandaOriginal;
            Pedido.RaisePropertyChanged(() => Pedido.NumeroComanda);
            FocoComanda?.Invoke();
        }

        /// <summary>
        /// Raises only notifications, so bindings re-read the computed totals after items change
        /// elsewhere.
        /// </summary>
        public void AtualizaValores()
        {
            Pedido.RaisePropertyChanged(() => Pedido.ValorComanda);
            Pedido.RaisePropertyChanged(() => Pedido.ValorPedido);
        }

        public IMvxCommand TouchCampos
        {
            get
            {
                return new MvxCommand<EventArgs>(DoTouchCampos);
            }
        }

        /// <summary>
        /// Any status other than Aberto marks the touch as handled, so the fields of such an order
        /// do not react.
        /// </summary>
        public void DoTouchCampos(EventArgs e)
        {
            e.Handled = Pedido.Situacao != (int)SituacaoPedido.Aberto;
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

        /// <summary>
        /// Focuses the comanda field, then opens the generic scanner. The result comes back through
        /// the callback, not the awaited navigation.
        /// </summary>
        public async Task DoLeitorBarrasProduto()
        {
            FocoComanda?.Invoke();

            await _navigationService.Navigate<LeitorBarrasViewModel, Produto>(new Produto
            {
                LeitorGenerico = true,
                CallbackLeitorBarras = p =>
                {
                    DoCallbackLeitorBarras(p);
                }
            });
        }

        /// <summary>
        /// Scanned text becomes the comanda number. The first run of digits is kept, and up to 8
        /// digits always fit an Int32 (at most 99,999,999). Example: "CMD-0042" becomes "0042",
        /// then 42, and focus moves to the table field. A null product or an empty code does
        /// nothing.
        /// </summary>
        private void DoCallbackLeitorBarras(Produto p)
        {
            if (p == null || string.IsNullOrEmpty(p.CodigoBarras))
                return;

            var cbNumeros = OnlyKeepNumbers(p.CodigoBarras);

            if (IsNumeric(cbNumeros) && cbNumeros.Length <= 8)
            {
                Pedido.NumeroComanda = Convert.ToInt32(cbNumeros);
                Pedido.RaisePropertyChanged(() => Pedido.NumeroComanda);
                FocoMesa?.Invoke();
            }
        }

        private string OnlyKeepNumbers(string value)
        {
            // Returns only the first contiguous run of digits, not all of them. For example
            // "A12B34" gives "12". When nothing matches, Match.Value is an empty string.
            return Regex.Match(value, @"([\d])+").Value;
        }

        private bool IsNumeric(string data)
        {
            // Once a non-digit is seen the result stays false. An empty string yields true.
            var numeric = true;
            foreach (var c in data.ToCharArray())
                numeric = numeric ? char.IsDigit(c) : numeric;
            return numeric;
        }

        /// <summary>
        /// Recomputes each line's price against the product's special-price threshold, raising or
        /// lowering it. The method returns early for an empty or null list, when any line lacks its
        /// Produto, or when no product has a threshold.
        /// </summary>
        private void AplicaPrEspecial()
        {
            if (_pedido?.ItemPedidoList == null || _pedido?.ItemPedidoList.Count == 0)
                return;

            if (_pedido.ItemPedidoList.Any(a => a.Produto == null) || !_pedido.ItemPedidoList.Any(a => a.Produto.QtdPrEspecial > 0))
                return;

            foreach (var itemPed in _pedido.ItemPedidoList.Where(w => w.Produto.QtdPrEspecial > 0 && w.Produto.PrEspecial > 0))
            {
                var qtdItem = _pedido.ItemPedidoList.Where(w => w.CdProduto == itemPed.CdProduto).Sum(s => s.Quantidade);

                if (itemPed.Produto.PrEspecial > 0 && itemPed.Produto.QtdPrEspecial > 0)
                {
                    if (qtdItem >= itemPed.Produto.QtdPrEspecial)
                    {
                        if (itemPed.PrUnitario != itemPed.Produto.PrEspecial)
                        {
                            itemPed.PrUnitario = itemPed.Produto.PrEspecial;
                            itemPed.PrecoAlterado = true;
                        }
                    }
                    else
                    {
                        if (itemPed.PrUnitario != itemPed.Produto.PrPraticado)
                        {
                            itemPed.PrUnitario = itemPed.Produto.PrPraticado;
                            itemPed.PrecoAlterado = true;
                        }
                    }
                }
            }
        }

        public IMvxCommand LimpaAmbiente
        {
            get
            {
                return new MvxCommand<EventArgs>(DoLimpaAmbiente);
            }
        }

        /// <summary>
        /// Clears the screen selection and both the order's Ambiente and CdAmbiente. Salvar later
        /// writes CdAmbiente from SelectedAmbiente, which is now null.
        /// </summary>
        public void DoLimpaAmbiente(EventArgs e)
        {
            if (Pedido == null)
                return;

            SelectedAmbiente = null;
            Pedido.Ambiente = null;
            Pedido.CdAmbiente = 0;
        }

        public bool ExibeAmbiente
        {
            get { return _exibeAmbiente; }
            set
            {
                _exibeAmbiente = value;
                RaisePropertyChanged(() => ExibeAmbiente);
            }
        }

        public IMvxCommand ExibeSelecaoAmbiente
        {
            get
            {
                return new MvxCommand<EventArgs>(DoExibeSelecaoAmbiente);
            }
        }

        /// <summary>
        /// With no order the event is consumed and nothing opens. Otherwise the order goes to the
        /// environment list in search mode.
        /// </summary>
        public void DoExibeSelecaoAmbiente(EventArgs e)
        {
            if (Pedido == null)
            {
                e.Handled = true;
                return;
            }

            e.Handled = false;
            Pedido.ModoPesquisa = true;
            _navigationService.Navigate<AmbienteListViewModel, Pedido>(Pedido);
        }

        public IMvxCommand SomaClick
        {
            get
            {
                return new MvxCommand<EventArgs>(DoSomaClick);
            }
        }

        public IMvxCommand SubtraiClick
        {
            get
            {
                return new MvxCommand<EventArgs>(DoSubtraiClick);
            }
        }

        /// <summary>
        /// The upper stop is a quantity equal to 999999. Each step refreshes the binding and
        /// refocuses the quantity field.
        /// </summary>
        public void DoSomaClick(EventArgs e)
        {
            if (Pedido == null || Pedido.QuantidadeProduto == 999999)
                return;

            Pedido.QuantidadeProduto++;
            Pedido.RaisePropertyChanged(() => Pedido.QuantidadeProduto);
            FocoQuantidade?.Invoke();
        }

        /// <summary>
        /// The lower stop is 1, so the buttons never take the quantity to zero.
        /// </summary>
        public void DoSubtraiClick(EventArgs e)
        {
            if (Pedido == null || Pedido.QuantidadeProduto == 1)
                return;

            Pedido.QuantidadeProduto--;
            Pedido.RaisePropertyChanged(() => Pedido.QuantidadeProduto);
            FocoQuantidade?.Invoke();
        }

        public IMvxCommand AbreListaCopos
        {
            get
            {
                return new MvxCommand<EventArgs>(DoAbreListaCopos);
            }
        }
        /// <summary>
        /// Opens the copos screen and awaits its list. A non-null result sets the total cup count
        /// and a description sorted by TipoCopo. Example: type 2 quantity 1 and type 1 quantity 3
        /// give 4 and "1|3;2|1;". A failure leaves the order as it was, and finally always releases
        /// the guard.
        /// </summary>
        public async void DoAbreListaCopos(EventArgs e)
        {
            try
            {
                if (Pedido == null || _abrindoListaCopos)
                {
                    return;
                }

                _abrindoListaCopos = true;

                var retorno = await _navigationService.Navigate<CoposViewModel, Pedido, List<CoposWrapper>>(Pedido);

                if (retorno != null)
                {
                    Pedido.QuantidadeCopos = retorno.Sum(s => s.Copo.Quantidade);
                    Pedido.RaisePropertyChanged(() => Pedido.QuantidadeCopos);

                    var retCopos = string.Empty;
                    foreach (var c in retorno.OrderBy(o => o.Copo.TipoCopo))
                    {
                        retCopos += c.Copo.TipoCopo + "|" + c.Copo.Quantidade + ";";
                    }
                    Pedido.DescricaoCopos = retCopos;
                }
            }
            catch (Exception ex)
            {
                
            }
            finally
            {
                _abrindoListaCopos = false;
            }
        }

        /// <summary>
        /// A new command object is built on every read, and it runs the same save as
        /// FinalizarPedido.
        /// </summary>
        public MvxCommand Save => new MvxCommand(async () =>
        {
            await DoSave(false);
        });

        /// <summary>
        /// Saves the order and returns to the list, after the comanda checks, validation and the
        /// empty-order rule. Every exit clears _salvandoPedido and hides the loading indicator.
        /// </summary>
        private async Task DoSave(bool finalizar = false)
        {
            if (_salvandoPedido || _excluindoPedido)
            {
                return;
            }

            _salvandoPedido = true;

            _userDialogs.Loading("Aguarde, salvando!");

            if (Global.ValidaComandaAtiva)
            {
                var comandaAtiva = await _dataServiceComanda.Get<Comandas>(w => w.NrComanda == Pedido.NumeroComanda);

                if (comandaAtiva == null || comandaAtiva.Count == 0)
                {
                    _dialogService.Alert("Verifique se o número da comanda foi informado corretamente.\nCaso o número da comanda esteja correto, deve ser verificado a lista de comandas ativas.", "Comanda Inválida", "OK");
                    Pedido.NumeroComanda = _numeroComandaOriginal;
                    Pedido.RaisePropertyChanged(() => Pedido.NumeroComanda);
                    _salvandoPedido = false;
                    _userDialogs.Loading().Hide();
                    return;
                }
            }

            // Unlike DoExibeAdicaoProduto, the confirmation branch also returns here. The user
            // must confirm and then save again.
            if (_numeroComandaOriginal != Pedido.NumeroComanda)
            {
                if (Pedido.CdPedidoInterno != 0)
                {
                    _dialogService.Alert("Não é possível alterar a comanda", "Comanda Salva", "OK");
                    if (_numeroComandaOriginal > 0)
                        Pedido.NumeroComanda = _numeroComandaOriginal;
                    Pedido.RaisePropertyChanged(() => Pedido.NumeroComanda);
                    _salvandoPedido = false;
                    _userDialogs.Loading().Hide();
                    return;
                }

                var pAberto = await _dataService.Get<Pedido>(w => w.NumeroComanda == Pedido.NumeroComanda && w.Excluir == false && w.NumeroComanda != _numeroComandaOriginal && w.Situacao != (int)SituacaoPedido.Finalizado && w.Situacao != (int)SituacaoPedido.Cancelado && w.Situacao != (int)SituacaoPedido.Faturado);
                if (pAberto != null && pAberto.Count > 0)
                {
                    _pedidoAberto = pAberto.First();
                    _dialogService.Alert("Deseja navegar até o pedido da comanda?", "Comanda Aberta", "Sim", "Não", NavegaComanda, CancelaComanda);
                    _salvandoPedido = false;
                    _userDialogs.Loading().Hide();
                    return;
                }
                else if (_numeroComandaOriginal != 0)
                {
                    _dialogService.Alert("Deseja realmente alterar o número da comanda?", "Alterar Comanda", "Sim", "Não", AlterarComanda, CancelaComanda);
                    _salvandoPedido = false;
                    _userDialogs.Loading().Hide();
                    return;
                }
            }

            if (!Validate())
            {
                _salvandoPedido = false;
                _userDialogs.Loading().Hide();
                return;
            }

            if (!await ValidaComanda())
            {
                _salvandoPedido = false;
                _userDialogs.Loading().Hide();
                return;
            }

            // An order without items is refused unless PedidoInternoSemItensTablet allows it, and
            // then only after the user confirms.
            if (_pedido.ItemPedidoList == null || _pedido.ItemPedidoList.Count == 0)
            {
                if (Global.PedidoInternoSemItensTablet)
                {
                    var resp = await _userDialogs.ConfirmAsync(new ConfirmConfig
                    {
                        CancelText = "Não",
                        OkText = "Sim",
                        Message = "Deseja realmente salvar o pedido sem itens?",
                        Title = "Pedido sem itens"
                    });

                    if (!resp)
                    {
                        _salvandoPedido = false;
                        _userDialogs.Loading().Hide();
                        return;
                    }
                }
                else
                {
                    _salvandoPedido = false;
                    _userDialogs.Loading().Hide();
                    _dialogService.Alert("Não é possíver salvar um pedido sem itens.", "Não é possível salvar o pedido", "Ok");
                    return;
                }
            }

            // The flag keeps the comanda field from prompting during the save. If Salvar or the
            // navigation throws, finally still clears the guard and hides the indicator before the
            // exception leaves the method.
            _naoPerguntaComanda = true;
            try
            {
                await Salvar(true);
                await _navigationService.Navigate<PedidoInternoListViewModel>();
            }
            finally
            {
                _salvandoPedido = false;
                _userDialogs.Loading().Hide();
            }
        }

        /// <summary>
        /// Returns false and reverts the number when another open order uses it. A query failure
        /// also returns false. The != baseline term means an unchanged number always passes.
        /// Example: baseline 5 and current 5 match no row, so the result is true.
        /// </summary>
        private async Task<bool> ValidaComanda()
        {
            try
            {
                var pAberto = await _dataService.Get<Pedido>(w => w.NumeroComanda == Pedido.NumeroComanda && w.Excluir == false && w.NumeroComanda != _numeroComandaOriginal && w.Situacao != (int)SituacaoPedido.Finalizado && w.Situacao != (int)SituacaoPedido.Cancelado && w.Situacao != (int)SituacaoPedido.Faturado);
                if (pAberto != null && pAberto.Count > 0)
                {
                    _pedidoAberto = pAberto.First();
                    _dialogService.Alert("Não é possível salvar o pedido", "Comanda Aberta", "Ok");
                    Pedido.NumeroComanda = _numeroComandaOriginal;
                    Pedido.RaisePropertyChanged(() => Pedido.NumeroComanda);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            
        }

        /// <summary>
        /// Writes the order, the removed lines, the current lines and their accompaniments, then
        /// may start a sync. A seller code of 0 shows an alert and writes nothing.
        /// </summary>
        private async Task Salvar(bool sincronizar = false)
        {
            if (Global.CdVendedor == 0)
            {
                _salvandoPedido = false;
                _dialogService.Alert("É necessário estar logado com um usuário diferente de 0.", "Vendedor inválido", "OK");
                return;
            }

            var pedido = _pedido;
            var cdPedido = 0;

            // DateTime.MinValue means no date has been set, so the creation date is filled only
            // once. The last-change time and DadosAlterados are set on every save.
            if (pedido.DtPedido == DateTime.MinValue)
            {
                pedido.DtPedido = DateTime.Now;
            }

            pedido.DHUltAlteracao = DateTime.Now;
            pedido.DadosAlterados = true;
            _pedido.DadosAlterados = true;

            bool novo = false;
            // The order's environment always follows the screen selection. No selection gives
            // CdAmbiente 0.
            pedido.Ambiente = SelectedAmbiente;
            pedido.CdAmbiente = pedido?.Ambiente?.CdAmbienteExterno ?? 0;

            if (pedido.CdPedidoInterno == 0)
            {
                novo = true;
                await _dataService.Insert(pedido);
            }
            else
            {
                // Before updating an order with no external id, the stored row is checked. If it
                // has gained an external id, that id, Situacao and NumeroPedido are copied so
                // Update keeps them.
                if (Pedido.CdPedidoExterno == 0)
                {
                    var pedExt = (await _dataService.Query<Pedido>("SELECT CdPedidoExterno, Situacao, NumeroPedido FROM Pedido WHERE CdPedidoInterno = ?", pedido.CdPedidoInterno)).FirstOrDefault();
                    if (pedExt != null && pedExt.CdPedidoExterno > 0)
                    {
                        pedido.CdPedidoExterno = pedExt.CdPedidoExterno;
                        pedido.Situacao = pedExt.Situacao;
                        pedido.NumeroPedido = pedExt.NumeroPedido;
                    }
                }

                await _dataService.Update(pedido);
            }

            // The internal key is read after the insert or update. It links the lines of a new
            // order and is passed to the sync.
            cdPedido = pedido.CdPedidoInterno;

            // Removed lines are unlinked (CdPedido 0) and stamped with the removing seller, then
            // updated rather than deleted. They are also removed from the current list before that
            // list is written.
            foreach (var item in Global.ItensPedidoRemovidos)
            {
                item.CdPedido = 0;
                item.CdFuncionarioExclusao = Global.CdVendedor;
                _pedido.ItemPedidoList.Remove(item);
                await _dataServiceItem.Update(item);
            }

            foreach (var item in _pedido.ItemPedidoList)
            {
                if (novo)
                {
                    item.CdPedido = pedido.CdPedidoInterno;
                }

                item.Pedido = pedido;

                // New lines are inserted. Existing lines without an external id first pick up the
                // stored external ids, as the order does above.
                if (item.CdItemPedidoInterno == 0)
                {
                    await _dataServiceItem.Insert(item);
                }
                else
                {
                    if (item.CdItemPedidoExterno == 0)
                    {
                        var itemPedExt = (await _dataService.Query<ItemPedido>("SELECT CdItemPedidoExterno, CdPedidoExterno FROM ItemPedido WHERE CdItemPedidoInterno = ?", item.CdItemPedidoInterno)).FirstOrDefault();
                        if (itemPedExt != null && itemPedExt.CdItemPedidoExterno > 0)
                        {
                            item.CdPedidoExterno = itemPedExt.CdPedidoExterno;
                            item.CdItemPedidoExterno = itemPedExt.CdItemPedidoExterno;
                        }
                    }

                    await _dataServiceItem.Update(item);
                }

                // Stored accompaniments whose CdAcompanhamento no longer appears on the line are
                // unlinked. In-memory ones with no line link are inserted with the line's key.
                // Example: stored {A, B} and in-memory {B, new C}: A is unlinked, C is inserted, B
                // is untouched.
                MvxObservableCollection<ItemAcompanhamento> acompBases = new MvxObservableCollection<ItemAcompanhamento>(await _dataServiceItemAcompanhamento.Get<ItemAcompanhamento>(g => g.CdItemPedidoInterno == item.CdItemPedidoInterno));
                if (acompBases != null && acompBases.Count > 0)
                {
                    foreach (var acompBase in acompBases)
                    {
                        if (item.ItemAcompanhamentos == null || item.ItemAcompanhamentos.Count == 0 || !item.ItemAcompanhamentos.Any(a => a.CdAcompanhamento == acompBase.CdAcompanhamento))
                        {
                            acompBase.CdItemPedidoInterno = 0;
                            await _dataServiceItemAcompanhamento.Update(acompBase);
                        }
                    }
                }

                if (item.ItemAcompanhamentos != null && item.ItemAcompanhamentos.Count > 0)
                {
                    foreach (var acomp in item.ItemAcompanhamentos)
                    {
                        if (acomp.CdItemPedidoInterno == 0)
                        {
                            acomp.CdItemPedidoInterno = item.CdItemPedidoInterno;
                            await _dataServiceItemAcompanhamento.Insert(acomp);
                        }
                    }
                }
            }
            // The removed list is emptied only after every line has been written.
            Global.ItensPedidoRemovidos = new List<ItemPedido>();

            // The sync runs only when requested and when no other sync is in progress, and it
            // receives this order's key.
            if (sincronizar && !Global.Sincronizando)
            {
                await _fetchDataService.SincronizarTudo(_dataServiceFactory, null, _fileService, false, cdPedido);
            }
            _salvandoPedido = false;
        }

        public MvxCommand Delete => new MvxCommand(DoDelete);

        /// <summary>
        /// Rejects the request during a save or delete, when the seller may not delete saved
        /// orders, or when the status is not Aberto, Pendente or Enviado. Otherwise it asks for
        /// confirmation, and ExcluirPedido runs only on yes.
        /// </summary>
        private void DoDelete()
        {
            if (_salvandoPedido || _excluindoPedido)
            {
                return;
            }

            if (Global.Vendedor.BloqueiaExclusaoPedidos && Pedido.CdPedidoInterno > 0)
            {
                _dialogService.Alert("O usuário atual não tem permissão para excluir pedidos", "Usuário sem permissão", "OK");
                return;
            }

            // && binds tighter than ||, so this reads as "no order, or a status outside all three
            // allowed ones".
            if (Pedido == null || Pedido.Situacao != (int)SituacaoPedido.Aberto && Pedido.Situacao != (int)SituacaoPedido.Pendente && Pedido.Situacao != (int)SituacaoPedido.Enviado)
            {
                _dialogService.Alert($"Não é possível deletar um pedido '{Pedido?.SituacaoExtenso ?? "Indefinido"}'. Apenas pedidos 'Abertos', 'Pendentes' e 'Enviados' podem ser excluídos.", "Não permitido", "OK");
                return;
            }

            _dialogService.Alert("A ação não poderá ser cancelada.", "Deseja excluir o pedido?", "Sim", "Não", ExcluirPedido);
        }

        /// <summary>
        /// An order with no internal id has nothing stored and only returns to the list. A stored
        /// order without an external id is deleted outright. One with an external id is flagged
        /// Excluir with the excluding seller and synced.
        /// </summary>
        private async void ExcluirPedido(object obj)
        {
            _userDialogs.Loading("Aguarde, excluindo!");

            _excluindoPedido = true;

            if (_pedido.CdPedidoInterno > 0)
            {
                var pedido = await _dataService.Get(_pedido.CdPedidoInterno);

                if (pedido.CdPedidoExterno == 0)
                {
                    // Passes _pedido, so the deleted lines are those held in memory, not a
                    // reloaded set.
                    await DeletarPedido(_pedido, _dataService, _dataServiceItem);
                }
                else if (pedido.CdPedidoInterno > 0)
                {
                    pedido.Excluir = true;
                    pedido.CdFuncionarioExclusao = Global.CdVendedor;
                    await _dataService.Update(pedido);
                    if (!Global.Sincronizando)
                    {
                        await _fetchDataService.SincronizarTudo(_dataServiceFactory, null, _fileService, false, 0);
                    }
                }
            }

            await _navigationService.Navigate<PedidoInternoListViewModel>();
            _excluindoPedido = false;
            _userDialogs.Loading().Hide();
        }

        /// <summary>
        /// Deletes each line before the order row.
        /// </summary>
        private async Task DeletarPedido(Pedido pedido, IDataService<Pedido> dsPedido, IDataService<ItemPedido> dsItensPedido)
        {
            foreach (var item in pedido.ItemPedidoList)
            {
                await dsItensPedido.Delete(item);
            }

            await dsPedido.Delete(pedido);
        }

        /// <summary>
        /// Leaving is allowed only when the user answers Sim.
        /// </summary>
        public override async Task<bool> PermiteSair()
        {
            var resp = await _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                CancelText = "Não",
                OkText = "Sim",
                Message = "Quaisquer alterações não salvas serão perdidas.",
                Title = "Deseja sair do pedido?"
            });

            return resp;
        }

        /// <summary>
        /// The alert does not block. VoltarParaLista runs only if the user answers Sim.
        /// </summary>
        public override void VoltarPressionado()
        {
            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", "Deseja voltar para a lista de pedidos?", "Sim", "Não", VoltarParaLista);
        }

        private void VoltarParaLista(object obj)
        {
            // The session flag is set before navigating, so it is in place when the list screen
            // starts.
            Global.OrigemPedido = true;
            _navigationService.Navigate<PedidoInternoListViewModel>();
        }

        public void DoExibeSelecaoAtendente()
        {
            // Opens the employee list with the current order.
            _navigationService.Navigate<FuncionarioListViewModel, Pedido>(Pedido);
        }

        #endregion
    }
}
