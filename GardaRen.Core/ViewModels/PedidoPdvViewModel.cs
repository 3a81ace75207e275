/*
 * Runs the point-of-sale order screen. It loads an order with its customer, payment condition and
 * price table, and checks prices, quantities and discounts. It saves the order and its items
 * through the data services, and emits, cancels, deletes, reprints or e-mails it through the
 * fetch-data service. Inicio must run before the commands, because it sets Pedido, ItemPedidoList
 * and Errors and hooks the discount check to the order's PropertyChanged. Saving first copies the
 * Selected* choices back into the order. For web orders being finalized, Salvar may create a
 * charge on a POS terminal and wait for the payment screen before emission. Several steps hand the
 * same Pedido to other screens and carry the discount as text in ValorDescontoString.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using MvvmValidation;
using MvvmCross.Navigation;
using Plugin.FilePicker.Abstractions;
using Sender.ApiPos;
using Sender.ApiPos.Model;
using System.Globalization;
using Plugin.FilePicker;
using Sender.ApiPos.Model.Returns;

namespace GardaRen.Core.ViewModels
{
    /// <summary>
    /// Keeps the order being edited in Pedido and its lines in ItemPedidoList, which usually refers
    /// to the same collection as Pedido.ItemPedidoList. The Selected* properties hold the customer,
    /// condition and price table that Salvar writes back into the order.
    /// </summary>
    public class PedidoPdvViewModel : BaseViewModel<Pedido>
    {
        IDialogService _dialogService;
        IFileService _fileService;
        IMontaDocumentoService _montaDocumentoService;
        IDataServiceFactory _dataServiceFactory;
        private readonly IDataService<Pedido> _dataService;
        private readonly IDataService<ItemPedido> _dataServiceItem;
        private readonly IDataService<Pessoa> _dataServicePessoa;
        private readonly IDataService<Produto> _dataServiceProduto;
        private readonly IDataService<CondicaoPagamento> _dataServiceCondicao;
        private readonly IDataService<TabelaPreco> _dataServiceTabelaPreco;
        private readonly IDataService<Configuracao> _dataServiceConfig;
        private readonly IDataService<Empresa> _dataServiceEmp;
        private readonly IDataService<PosCadastrados> _dataServicePosControle;
        IUserDialogs _userDialogs;
        IFetchDataService _fetchDataService;
        IMvxNavigationService _navigationService;

        private string FonteBase { get; set; }
        private float TamanhoFonte { get; set; }
        private float[] Widths { get; set; }

        public Action FocoPessoa { get; set; }
        public Action InformarAutorizacao { get; set; }

        /// <summary>
        /// Builds one data service per entity from the factory, so every query and write below goes
        /// through these per-type services.
        /// </summary>
        public PedidoPdvViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IUserDialogs userDialogs, IMontaDocumentoService montaDocumentoService, IMvxNavigationService navigationService, IFetchDataService fetchDataService, IFileService fileService) : base(navigationService)
        {
            _dataServiceFactory = dataServiceFactory;
            _dataService = dataServiceFactory.CreateFactory<Pedido>();
            _dataServiceItem = dataServiceFactory.CreateFactory<ItemPedido>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
            _dataServiceProduto = dataServiceFactory.CreateFactory<Produto>();
            _dataServiceCondicao = dataServiceFactory.CreateFactory<CondicaoPagamento>();
            _dataServiceTabelaPreco = dataServiceFactory.CreateFactory<TabelaPreco>();
            _dataServiceConfig = dataServiceFactory.CreateFactory<Configuracao>();
            _dataServiceEmp = dataServiceFactory.CreateFactory<Empresa>();
            _dataServicePosControle = dataServiceFactory.CreateFactory<PosCadastrados>();

            _dialogService = dialogService;
            _userDialogs = userDialogs;
            _montaDocumentoService = montaDocumentoService;
            _fetchDataService = fetchDataService;
            _fileService = fileService;
            _navigationService = navigationService;
        }

        /// <summary>
        /// Prepares the screen for an order coming from the list or back from another screen. It
        /// resolves codes into objects, falls back to defaults, restores the discount text and
        /// binds the item collection. Any exception is swallowed, so a failure leaves whatever
        /// state was set before it.
        /// </summary>
        public async Task Inicio(Pedido pedido, MvxObservableCollection<ItemPedido> itensPedido)
        {
            try
            {
                // Without a logged-in vendor nothing is loaded. The alert's callback returns to
                // the list once the user dismisses it.
                if (Global.CdVendedor == 0)
                {
                    _dialogService.Alert("É necessário estar logado com um usuário diferente de 0.", "Vendedor inválido", "OK", null, async (o) =>
                    {
                        // _pedido still holds the previous order at this point and may be null on
                        // a fresh instance, hence the null-conditional flags with false as
                        // default.
                        await NavigationService.Navigate<PedidoPdvListViewModel, Models.Pedido>(new Models.Pedido() { TrocaAtiva = _pedido?.TrocaAtiva ?? false, OrdemCompraAtiva = _pedido?.OrdemCompraAtiva ?? false });
                    });
                    return;
                }

                // Looks for active price tables with a non-zero internal code. The picker is shown
                // only when at least one exists and the vendor isn't barred from changing the
                // price table.
                var _ = (await _dataService.Query<TabelaPreco>("SELECT DISTINCT CdTabelaPrecoInterno FROM TabelaPreco WHERE (Inativo = 0 OR Inativo IS NULL) AND CdTabelaPrecoInterno <> 0")).ToList();
                ExibeTabelaPreco = _.Count > 0 && !Global.Vendedor.BloqueiaTabelaPreco;
                Homologacao = Global.EmpresaAtual.Homologacao;

                // Replaces the error dictionary so that messages from an earlier order don't stay
                // on screen.
                Errors = new ObservableDictionary<string, string>();

                // An unset date (DateTime.MinValue) becomes today. Dates that are already set are
                // kept.
                if (pedido.DtPedido == DateTime.MinValue)
                {
                    pedido.DtPedido = DateTime.Today;
                }

                this.Pedido = pedido;

                // The customer is fetched only when the order has a code but no object attached.
                // The SelectedPessoa setter also fills DescricaoPessoa, with an empty string for
                // null.
                if (pedido.CdPessoa > 0)
                {
                    if (pedido.Pessoa == null)
                    {
                        pedido.Pessoa = await _dataServicePessoa.Get(pedido.CdPessoa);
                    }

                    SelectedPessoa = pedido.Pessoa;
                }
                else
                {
                    SelectedPessoa = null;
                }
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

                // When no condition was resolved from the order, the global default condition is
                // applied and stored in the order itself, so it gets saved.
                if (SelectedCondicao == null && Global.CondicaoPagamentoPadrao > 0)
                {
                    pedido.CdCondicaoPagamento = Global.CondicaoPagamentoPadrao;
                    pedido.CondicaoPagamento = await _dataServiceCondicao.Get(pedido.CdCondicaoPagamento);

                    SelectedCondicao = pedido.CondicaoPagamento;
                }

                // Precedence of the price table: the order's own table, then the customer's table,
                // then none. A table fetched here is cached on the order.
                if (pedido.CdTabelaPreco > 0)
                {
                    if (pedido.TabelaPreco == null)
                    {
                        pedido.TabelaPreco = await _dataServiceTabelaPreco.Get(pedido.CdTabelaPreco);
                    }

                    SelectedTabelaPreco = pedido.TabelaPreco;
                }
                else if (pedido?.Pessoa?.CdTabelaPreco > 0)
                {
                    // Reached only when the order has no table code of its own but its customer
                    // has one.
                    if (pedido.TabelaPreco == null)
                    {
                        pedido.TabelaPreco = await _dataServiceTabelaPreco.Get(pedido.Pessoa.CdTabelaPreco);
                    }

                    SelectedTabelaPreco = pedido.TabelaPreco;
                }
                else
                {
                    SelectedTabelaPreco = null;
                }

                // The vendor is always overwritten with the logged-in vendor, whatever the order
                // held before.
                pedido.CdVendedor = Global.CdVendedor;
                // Situations 4 and 8 are the ones this class treats as finished. Salvar recomputes
                // the same test after emission.
                Finalizado = pedido.Situacao == 4 || pedido.Situacao == 8;

                // An order that arrives with items, for example back from the product or scanner
                // screens, is saved at once with Salvar(false). That writes the order and its
                // items but skips emission.
                if (pedido.ItemPedidoList.Count > 0)
                {
                    // ValorDescontoString carries the discount while the order visits other
                    // screens. It is turned back into a decimal with the current culture and then
                    // cleared, so a later pass doesn't apply it again.
                    if (!string.IsNullOrWhiteSpace(pedido.ValorDescontoString))
                    {
                        pedido.ValorDesconto = Convert.ToDecimal(pedido.ValorDescontoString);
                        pedido.ValorDescontoString = null;
                    }
                    ItemPedidoList = pedido.ItemPedidoList;

                    await Salvar(false);
                }
                else
                {
                    // With no items yet, the collection passed in is adopted, and the same
                    // instance is set on the order so both references see the same additions.
                    ItemPedidoList = itensPedido;
                    pedido.ItemPedidoList = ItemPedidoList;
                    if (!string.IsNullOrWhiteSpace(pedido.ValorDescontoString))
                    {
                        pedido.ValorDesconto = Convert.ToDecimal(pedido.ValorDescontoString);
                        pedido.ValorDescontoString = null;
                    }
                }

                // Removing the handler before adding it keeps a single subscription when Inicio
                // runs again on the same Pedido, so ValidaDesconto doesn't fire twice per change.
                Pedido.PropertyChanged -= Pedido_PropertyChanged;
                Pedido.PropertyChanged += Pedido_PropertyChanged;
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Only ValorDesconto changes trigger the limit check. Other property changes on the order
        /// are ignored.
        /// </summary>
        private void Pedido_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_pedido.ValorDesconto))
            {
                ValidaDesconto();
            }
        }

        /// <summary>
        /// Returns false and clamps the general discount when it exceeds what the vendor may still
        /// grant. DoSave also calls it as its third gate.
        /// </summary>
        private bool ValidaDesconto()
        {
            // The allowed general discount is the vendor's percentage of ValorProdutos minus the
            // discounts already on items. Example: ValorProdutos 200, LimiteDesconto 100 and item
            // discounts of 30 give 200 * (100 / 100) - 30 = 170.
            var descontoMaximo = (_pedido.ValorProdutos * (Global.Vendedor.LimiteDesconto / 100)) - Pedido.ItemPedidoList.Sum(s => s.ValorDesconto);
            if (descontoMaximo < Pedido.ValorDesconto)
            {
                var msg = string.Format("O funcionário atual não tem permissão para dar desconto superior ao limite máximo. Limite: {0}%", Global.Vendedor.LimiteDesconto);
                _dialogService.Alert(msg, "Desconto geral superior ao limite máximo", "Ok");
                // Clamps to the limit, rounded toward zero to two places, so the stored value
                // never rounds above it. Example: a limit of 12.349 becomes 12.34.
                Pedido.ValorDesconto = Math.Round(descontoMaximo, 2, MidpointRounding.ToZero);
                return false;
            }
            return true;
        }

        public override void Start()
        {
            base.Start();
        }
        /// <summary>
        /// Has a private setter. Inicio and Salvar set it from the order's situation (4 or 8), so
        /// the view can reflect a finished order.
        /// </summary>
        private bool _finalizado;
        public bool Finalizado
        {
            get => _finalizado;
            private set
            {
                _finalizado = value;
                RaisePropertyChanged(() => Finalizado);
            }
        }
        /// <summary>
        /// Like the other Selected* properties, this has a private setter that also refreshes the
        /// matching description text, using an empty string when the value is null.
        /// </summary>
        private CondicaoPagamento _selectedCondicao;
        public CondicaoPagamento SelectedCondicao
        {
            get { return _selectedCondicao; }
            private set
            {
                _selectedCondicao = value;
                RaisePropertyChanged(() => SelectedCondicao);
                DescricaoCondicao = SelectedCondicao != null ? SelectedCondicao.Descricao : string.Empty;
            }
        }
        private TabelaPreco _selectedTabelaPreco;
        public TabelaPreco SelectedTabelaPreco
        {
            get { return _selectedTabelaPreco; }
            private set
            {
                _selectedTabelaPreco = value;
                RaisePropertyChanged(() => SelectedTabelaPreco);
                DescricaoTabelaPreco = SelectedTabelaPreco != null ? SelectedTabelaPreco.Descricao : string.Empty;
            }
        }
        private Produto _selectedProduto;
        public Produto SelectedProduto
        {
            get { return _selectedProduto; }
            private set
            {
                _selectedProduto = value;
                RaisePropertyChanged(() => SelectedProduto);
                DescricaoProduto = SelectedProduto != null ? SelectedProduto.Descricao : string.Empty;
            }
        }

        private string _descricaoPessoa;
        public string DescricaoPessoa
        {
            get => _descricaoPessoa;
            set
            {
                _descricaoPessoa = value;
                RaisePropertyChanged(() => DescricaoPessoa);
            }
        }

        private string _descricaoCondicao;
        public string DescricaoCondicao
        {
            get => _descricaoCondicao;
            set
            {
                _descricaoCondicao = value;
                RaisePropertyChanged(() => DescricaoCondicao);
            }
        }

        private bool _exibeTabelaPreco;
        public bool ExibeTabelaPreco
        {
            get => _exibeTabelaPreco;
            set
            {
                _exibeTabelaPreco = value;
                RaisePropertyChanged(() => ExibeTabelaPreco);
            }
        }
        private string _descricaoTabelaPreco;
        public string DescricaoTabelaPreco
        {
            get => _descricaoTabelaPreco;
            set
            {
                _descricaoTabelaPreco = value;
                RaisePropertyChanged(() => DescricaoTabelaPreco);
            }
        }
        private string _descricaoProduto;
        public string DescricaoProduto
        {
            get => _descricaoProduto;
            set
            {
                _descricaoProduto = value;
                RaisePropertyChanged(() => DescricaoProduto);
            }
        }

        private bool _homologacao;
        public bool Homologacao
        {
            get => _homologacao;
            set
            {
                _homologacao = value;
                RaisePropertyChanged(() => Homologacao);
            }
        }

        private Pessoa _selectedPessoa;
        public Pessoa SelectedPessoa
        {
            get { return _selectedPessoa; }
            private set
            {
                _selectedPessoa = value;
                RaisePropertyChanged(() => SelectedPessoa);
                DescricaoPessoa = SelectedPessoa != null ? SelectedPessoa.Nome : string.Empty;
            }
        }

        private bool _isWeb;
        public bool IsWeb { get => _isWeb; set => this.RaiseAndSetIfChanged(ref _isWeb, value); }
        private Pedido _pedido;
        public Pedido Pedido
        {
            get { return _pedido; }
            set { this.RaiseAndSetIfChanged(ref _pedido, value); }
        }

        private Pessoa _pessoa;
        public Pessoa Pessoa
        {
            get { return _pessoa; }
            set { this.RaiseAndSetIfChanged(ref _pessoa, value); }
        }
        private Funcionario _funcionario;
        public Funcionario Funcionario
        {
            get { return _funcionario; }
            set { this.RaiseAndSetIfChanged(ref _funcionario, value); }
        }
        private CondicaoPagamento _condicaoPagamento;
        public CondicaoPagamento CondicaoPagamento
        {
            get { return _condicaoPagamento; }
            set
            {
                _condicaoPagamento = value;
                RaisePropertyChanged(() => CondicaoPagamento);
            }
        }
        private TabelaPreco _tabelaPreco;
        public TabelaPreco TabelaPreco
        {
            get { return _tabelaPreco; }
            set
            {
                _tabelaPreco = value;
                RaisePropertyChanged(() => TabelaPreco);
            }
        }
        /// <summary>
        /// The collection that Salvar iterates to insert or update items and that the validations
        /// scan. It is normally the same instance as Pedido.ItemPedidoList.
        /// </summary>
        private MvxObservableCollection<ItemPedido> _itemPedidoList;
        public MvxObservableCollection<ItemPedido> ItemPedidoList
        {
            get { return _itemPedidoList; }
            set { this.RaiseAndSetIfChanged(ref _itemPedidoList, value); }
        }
        /// <summary>
        /// Each command getter below builds a new MvxCommand on every read.
        /// </summary>
        public MvxCommand LimpaPessoa
        {
            get
            {
                return new MvxCommand(DoLimpaPessoa);
            }
        }
        /// <summary>
        /// Clears both the code and the object. Salvar recomputes CdPessoa from SelectedPessoa
        /// anyway, so the customer stays cleared on the next save.
        /// </summary>
        private void DoLimpaPessoa()
        {
            _pedido.CdPessoa = 0;
            SelectedPessoa = null;
            _pedido.Pessoa = SelectedPessoa;
        }

        public MvxCommand Save
        {
            get
            {
                return new MvxCommand(async () => await DoSave());
            }
        }
        /// <summary>
        /// Runs the form rules, then the customer and price checks, then the discount limit. If any
        /// of them fails, nothing is written. With finalizar true, Salvar also runs the remote
        /// emission or cancellation step.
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
            if (!ValidaDesconto())
            {
                return;
            }
            // Marks the order for emission unless a cancellation is in progress. This keeps the 10
            // set by CancelarPedido, so Salvar takes the cancellation route.
            if (finalizar && _pedido.Situacao != 10)
            {
                _pedido.Situacao = 7;
            }

            // A mobile GUID is created only once. Later saves keep the existing value.
            if (string.IsNullOrWhiteSpace(_pedido.GuidMovel))
            {
                var g = Guid.NewGuid();
                _pedido.GuidMovel = g.ToString();
            }

            await Salvar(finalizar);

            // Returns to the list once Salvar returns, whether it finished the emission or stopped
            // early at one of its own checks.
            await NavigationService.Navigate<PedidoPdvListViewModel, Models.Pedido>(new Models.Pedido() { TrocaAtiva = _pedido.TrocaAtiva, OrdemCompraAtiva = _pedido.OrdemCompraAtiva });
        }

        /// <summary>
        /// Returns false when the customer is blocked, when a quantity is fractional where the unit
        /// forbids it, or when a price had to be reset. As side effects it rewrites each product's
        /// PrVendaPedidoDefinido and possibly item prices.
        /// </summary>
        private async Task<bool> ValidacoesEspecificas()
        {
            //Verifica Restricao de Venda do Cliente
            if (SelectedPessoa != null)
            {
                // TipoVenda 0 blocks the sale. TipoVenda 1 only shows the customer's note and lets
                // validation continue.
                if (SelectedPessoa.TipoVenda == 0)
                {
                    _dialogService.Alert("A venda para esse cliente está bloqueada.", "Não permitido", "Ok");
                    return false;
                }
                else if (SelectedPessoa.TipoVenda == 1)
                {
                    if (!string.IsNullOrWhiteSpace(SelectedPessoa.Observacao))
                    {
                        _dialogService.Alert(SelectedPessoa.Observacao, "Cliente com observação", "Ok");
                    }
                }
            }

            // Nothing below runs when there is no item collection, and validation then passes.
            if (ItemPedidoList != null)
            {
                //Fracionar produtos que não podem fracionar.
                var itensFracionados = ItemPedidoList
                   .Where(w => (w.Quantidade % 1) != 0 && !w.Produto.FracionaUnidade)
                   .ToList();

                // A quantity such as 2.5 gives 2.5 % 1 = 0.5, so its item is listed unless the
                // product's unit allows fractions.
                if (itensFracionados.Count > 0)
                {
                    _dialogService.Alert("Alguns itens estão com quantidade fracionadas em unidades que não permitem, verifique.\n" +
                        "Código(s) do(s) produto(s): " + string.Join(", ", itensFracionados.Select(s => s.Produto.Codigo + " - " + s.Produto.SimboloUnidade)), "Não permitido", "Ok");
                    return false;
                }
                // Set when any item's unit price is reset to the reference price, so the user is
                // told after the loop and the save is stopped.
                var alterado = false;
                foreach (var item in ItemPedidoList)
                {
                    // The reference price is rebuilt on every validation. The price table applies
                    // first, then TipoVenda 2 uses the special price and TipoVenda 5 the
                    // promotional price, each only when it is non-zero.
                    if (_pedido.TabelaPreco != null)
                    {
                        item.Produto.PrVendaPedidoDefinido = await DefinePrecoTabela(_pedido.TabelaPreco, item.Produto);
                    }

                    if (_pedido.Pessoa != null)
                    {
                        if (_pedido.Pessoa.TipoVenda == 2)
                        {
                            if (item.Produto.PrEspecial != 0)
                            {
                                item.Produto.PrVendaPedidoDefinido = item.Produto.PrEspecial;
                            }
                        }
                    }

                    if (_pedido.Pessoa != null)
                    {
                        if (_pedido.Pessoa.TipoVenda == 5)
                        {
                            if (item.Produto.PrPromocao != 0)
                            {
                                item.Produto.PrVendaPedidoDefinido = item.Produto.PrPromocao;
                            }
                        }
                    }

                    // The reference is PrVendaPedidoDefinido, or PrPraticado when that is null.
                    // Example: reference 10 and PrUnitario 12 make maior true, and with
                    // BloqueiaPrecoMaior the item is reset to 10.
                    var maior = item.PrUnitario > (item.Produto.PrVendaPedidoDefinido ?? item.Produto.PrPraticado);
                    var menor = item.PrUnitario < (item.Produto.PrVendaPedidoDefinido ?? item.Produto.PrPraticado);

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

                // When the vendor has both flags, the higher-price message is checked first, so it
                // is the one shown, whichever way an item moved.
                if (alterado)
                {
                    if (Global.Vendedor?.BloqueiaPrecoMaior ?? false)
                    {
                        _dialogService.Alert($"Não é possível aplicar um preço unitário maior que o praticado. Um ou mais itens tiveram os seus preços ajustados, verifique.", "Não permitido", "OK");
                        return false;
                    }
                }
                if (alterado)
                {
                    if (Global.Vendedor?.BloqueiaPrecoMenor ?? false)
                    {
                        _dialogService.Alert($"Não é possível aplicar um preço unitário menor que o praticado. Um ou mais itens tiveram os seus preços ajustados, verifique.", "Não permitido", "OK");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the order and its items to the local store. With sincronizar on a web order it
        /// then cancels or emits remotely, possibly after charging through a POS terminal, and
        /// shows the result with RetornoEmissao.
        /// </summary>
        private async Task Salvar(bool sincronizar = false)
        {
            // Same vendor guard as Inicio, but here it only alerts and doesn't navigate.
            if (Global.CdVendedor == 0)
            {
                _dialogService.Alert("É necessário estar logado com um usuário diferente de 0.", "Vendedor inválido", "OK");
                return;
            }
            // pedidoTela refers to the same object as _pedido, so every assignment below changes
            // the bound order as well.
            var pedidoTela = _pedido;
            pedidoTela.CondicaoPagamento = SelectedCondicao;
            // The condition's external code and the customer's and price table's internal codes
            // become the order's codes. A null selection gives 0.
            pedidoTela.CdCondicaoPagamento = pedidoTela?.CondicaoPagamento?.CdCondicaoPagamentoExterno ?? 0;
            pedidoTela.Pessoa = SelectedPessoa;
            pedidoTela.CdPessoa = pedidoTela?.Pessoa?.CdPessoaInterno ?? 0;
            pedidoTela.TabelaPreco = SelectedTabelaPreco;
            pedidoTela.CdTabelaPreco = pedidoTela?.TabelaPreco?.CdTabelaPrecoInterno ?? 0;
            var cdPedido = 0;
            // An internal code of 0 means the order was never stored, so it is inserted. Otherwise
            // its date is set to today if unset, or cut to midnight, before the update.
            if (pedidoTela.CdPedidoInterno == 0)
            {
                await _dataService.Insert(pedidoTela);
            }
            else
            {
                if (pedidoTela.DtPedido == DateTime.MinValue)
                {
                    pedidoTela.DtPedido = DateTime.Today;
                }
                else
                {
                    pedidoTela.DtPedido = pedidoTela.DtPedido.Date;
                }
                await _dataService.Update(pedidoTela);
            }
            // Read only after the insert or update, so any key the insert assigns reaches the
            // items.
            cdPedido = pedidoTela.CdPedidoInterno;
            // Each item is linked to the order, then inserted when its internal code is 0 and
            // updated otherwise.
            foreach (var item in ItemPedidoList)
            {
                item.CdPedido = cdPedido;
                item.Pedido = pedidoTela;
                if (item.CdItemPedidoInterno == 0)
                {
                    await _dataServiceItem.Insert(item);
                }
                else
                {
                    await _dataServiceItem.Update(item);
                }
            }
            // The remote step runs only when the caller asked to synchronize and the configured
            // order type is Web. Otherwise the save stays local.
            if (sincronizar && Global.TipoPedido == TipoPedido.Web)
            {
                string res = null;
                // Situation 10 takes the cancellation route. The stored file and emission XML are
                // cleared on the order before it is sent.
                if (pedidoTela.Situacao == 10)
                {
                    pedidoTela.ItemPedidoList = ItemPedidoList;
                    pedidoTela.CdPessoaExterno = pedidoTela.Pessoa?.CdPessoaExterno ?? 0;
                    pedidoTela.Arquivo = null;
                    pedidoTela.XmlEmissao = null;
                    var loading = _userDialogs.Loading("Cancelando...");
                    loading.Show();
                    res = await _fetchDataService.SincronizarCancelamento(pedidoTela, _dataServiceFactory, _fileService);
                    loading.Hide();
                }
                else
                {
                    pedidoTela.ItemPedidoList = ItemPedidoList;
                    pedidoTela.CdPessoaExterno = pedidoTela.Pessoa?.CdPessoaExterno ?? 0;
                    var l = _userDialogs.Loading("Emitindo...");
                    l.Show();
                    // The POS branch runs only when the condition integrates with the POS, the
                    // order has no POS order id yet, and the company stored under key 1 has the
                    // POS module. Otherwise emission goes straight to SincronizarMovimento.
                    Empresa e = await _dataServiceEmp.Get(1);

                    //Emitindo a partir do POS
                    if (pedidoTela.CondicaoPagamento?.IntegracaoPos == true && pedidoTela.IdPedidoPos == null && e?.ModuloPos == true)
                    {
                        // The order and items are already saved locally, so stopping here leaves a
                        // stored but unemitted order.
                        var listaPos = await _dataServicePosControle.Get();

                        if (listaPos.Count == 0)
                        {
                            l.Hide();
                            _dialogService.Alert($"Nenhum POS configurado. Verifique e tente novamente.", "POS não configurado","OK");
                            return;
                        }
                        PosCadastrados posSelecionado;
                        // With several terminals the user picks one on a list screen, and the
                        // loading dialog is hidden first. Cancelling the pick stops the emission.
                        if (listaPos.Count > 1)
                        {
                            l.Hide();
                            posSelecionado = await _navigationService.Navigate<ViewModels.PosControle.ListaPosViewModel, List<PosCadastrados>, PosCadastrados>(listaPos);
                            if (posSelecionado != null)
                            {
                                // The chosen terminal's settings are copied into ConfigPos, where
                                // CriaRequisicao and saveId read the serial, charge id and
                                // sequence.
                                ConfigPos.UsuarioPos = posSelecionado.UsuarioPos;
                                ConfigPos.SenhaPos = posSelecionado.SenhaPos;
                                ConfigPos.ChaveAssinatura = posSelecionado.ChaveAssinatura;
                                ConfigPos.EmiteNfcePos = posSelecionado.EmiteNfcePos;
                                ConfigPos.SerialPos = posSelecionado.SerialPos;
                                ConfigPos.SeqCobranca = posSelecionado.SeqCobranca;
                                ConfigPos.IDCobranca = posSelecionado.IdCobranca;
                            }
                            else
                            {
                                _dialogService.Alert($"É necessário selecionar um POS para continuar.", "POS não selecionado", "OK");
                                return;
                            }
                        }
                        else
                        {
                            ConfigPos.UsuarioPos = listaPos[0].UsuarioPos;
                            ConfigPos.SenhaPos = listaPos[0].SenhaPos;
                            ConfigPos.ChaveAssinatura = listaPos[0].ChaveAssinatura;
                            ConfigPos.EmiteNfcePos = listaPos[0].EmiteNfcePos;
                            ConfigPos.SerialPos = listaPos[0].SerialPos;
                            ConfigPos.SeqCobranca = listaPos[0].SeqCobranca;
                            ConfigPos.IDCobranca = listaPos[0].IdCobranca;
                            posSelecionado = listaPos[0];
                        }
                        l.Show();
                        // Read from the chosen terminal. It decides both how CriaRequisicao builds
                        // items and what flag goes to SincronizarMovimento.
                        var emitePeloPos = ConfigPos.EmiteNfcePos;

                        // All four credentials are required before any request is made.
                        if (string.IsNullOrEmpty(ConfigPos.UsuarioPos) || string.IsNullOrEmpty(ConfigPos.SenhaPos) || string.IsNullOrEmpty(ConfigPos.SerialPos)
                            || string.IsNullOrEmpty(ConfigPos.ChaveAssinatura))
                        {
                            l.Hide();
                            _dialogService.Alert("As configurações do POS não estão completas, verifique.", "POS não configurado","OK");
                            return;
                        }
                        bool isSucc = false;
                        AuthToken authToken = new AuthToken();
                        var now = DateTime.Now;
                        var tempo = now - ConfigPos.TokenGeneratedTime;
                        // The token is reused for up to 45 minutes after
                        // ConfigPos.TokenGeneratedTime. After 50 minutes, for example, it is
                        // requested again.
                        if (tempo.TotalMinutes > 45)
                        {
                            // The refreshed time and token are copied onto the terminal record,
                            // which the Update after a successful charge stores.
                            await authToken.MakeRequest();
                            posSelecionado.TokenGeneratedTime = ConfigPos.TokenGeneratedTime;
                            posSelecionado.TokenPos = ConfigPos.TokenPos;
                        }

                        l.Hide();
                        l = _userDialogs.Loading("Criando pedido no POS...");
                        l.Show();

                        // When the terminal emits the invoice, every product must carry a POS
                        // product id. The missing ones are listed by code and name, with a
                        // singular or plural message.
                        if (emitePeloPos)
                        {
                            string noIdCodProdutos = string.Empty;
                            if (pedidoTela.ItemPedidoList.Any(a => a.Produto.IdPosControle == null))
                            {
                                foreach (var p in pedidoTela.ItemPedidoList.Where(w => w.Produto.IdPosControle == null).ToList())
                                {
                                    noIdCodProdutos += p.CodigoProduto + " - " + p.NomeProduto + "\n";
                                }
                                l.Hide();
                                if (pedidoTela.ItemPedidoList.Where(w => w.Produto.IdPosControle == null).Count() == 1)
                                {
                                    _dialogService.Alert($"O produto não foi sincronizado com o painel do POS Controle. Verifique: \n{noIdCodProdutos}", "Erro ao criar pedido no POS.", "OK");
                                }
                                else
                                {
                                    _dialogService.Alert($"Os produtos não foram sincronizados com o painel do POS Controle. Verifique: \n{noIdCodProdutos}", "Erro ao criar pedido no POS.", "OK");
                                }
                                return;
                            }
                            // When the terminal emits, a general percentage discount can't be
                            // combined with item discounts.
                            if (pedidoTela.PercentualDesconto > 0)
                            {
                                var temDescontoNoItem = pedidoTela.ItemPedidoList.Any(a => a.ValorDesconto > 0);
                                if (temDescontoNoItem)
                                {
                                    l.Hide();
                                    _dialogService.Alert($"O pedido está com desconto geral e algum item também possui desconto, só é possível dar um desconto.", "Erro ao criar pedido no POS.", "OK");
                                    return;
                                }
                            }
                            // Marked before the request is made. DoFinaliza later refuses fiscal
                            // cancellation of orders with this flag.
                            pedidoTela.EmitidaPeloPos = true;
                        }

                        CreateRequest createRequest = new CreateRequest();
                        // CriaRequisicao also advances ConfigPos.SeqCobranca, and saveId below
                        // depends on that new value.
                        PosRequest request = CriaRequisicao(pedidoTela, emitePeloPos);
                        CreateRequest.CreateRequestResponse criarPedidoResult = await createRequest.CriarPedido(request);

                        // A null response leads to one token refresh and one retry. If the refresh
                        // fails, the method returns without a message. The retry must answer with
                        // msg "OK".
                        if (criarPedidoResult == null)
                        {
                            isSucc = await authToken.MakeRequest();

                            if (isSucc)
                            {
                                posSelecionado.TokenGeneratedTime = ConfigPos.TokenGeneratedTime;
                            }

                            else
                            {
                                l.Hide();
                                return;
                            }

                            if (isSucc)
                            {
                                criarPedidoResult = await createRequest.CriarPedido(request);
                                if (criarPedidoResult == null || criarPedidoResult.msg != "OK")
                                {
                                    l.Hide();
                                    _dialogService.Alert("Houve algum erro durante a solicitação." + (criarPedidoResult != null ? "\n" + criarPedidoResult.msg : ""), "Erro ao criar pedido no POS.", "OK");
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // A non-null first response must carry responseCode "200".
                            if (criarPedidoResult.responseCode != "200")
                            {
                                l.Hide();
                                _dialogService.Alert("Houve algum erro durante a solicitação." + (criarPedidoResult != null ? "\n" + criarPedidoResult.msg : ""), "Erro ao criar pedido no POS.", "OK");
                                return;
                            }
                        }
                        // Stores the advanced charge sequence on the terminal record, so the next
                        // charge uses a new id.
                        posSelecionado.SeqCobranca = ConfigPos.SeqCobranca;
                        await _dataServicePosControle.Update(posSelecionado);
                        // Built the same way as the IDCobranca in the request, so it matches the
                        // sale that the payment screen returns.
                        string saveId = ConfigPos.IDCobranca + "0000" + ConfigPos.SeqCobranca;
                        

                        // The payment screen receives the order and returns the payment, or null
                        // when none was made.
                        Sender.ApiPos.Model.Returns.Payment paymentResult = await _navigationService.Navigate<ViewModels.PagamentoPos.PagamentoPosViewModel, Pedido, Sender.ApiPos.Model.Returns.Payment>(pedidoTela);

                        // With no payment, the order goes back to situation 5 and is saved, and no
                        // emission follows.
                        if (paymentResult == null)
                        {
                            l.Hide();
                            _pedido.Situacao = 5;
                            await _dataService.Update(_pedido);
                            return;
                        }

                        // Picks the sale whose POS order number equals saveId. If none matches,
                        // the identifiers below become null.
                        Sender.ApiPos.Model.Returns.Sale salePedido = paymentResult.Sales.FirstOrDefault(sale => sale.NrPedidoPos == saveId);

                        // The authorization number comes from the sale's first payment type. For
                        // PIX it is also stored as the end-to-end id.
                        _pedido.NumeroAutorizacao = salePedido?.SalePaymentType[0].NrAutorizacao;
                        _pedido.IdPagtoPosControle = salePedido?.SaleID;
                        _pedido.IdVendaPosControle = salePedido?.SalePosCodeID;
                        _pedido.IdPedidoPos = saveId;
                        if (salePedido != null && salePedido.SalePaymentType[0].TEFCartao == "PIX")
                        {
                            _pedido.EndToEndId = salePedido?.SalePaymentType[0].NrAutorizacao;
                        }
                        await _dataService.Update(_pedido);
                        pedidoTela.IdVendaPosControle = _pedido.IdVendaPosControle;
                        pedidoTela.IdPagtoPosControle = _pedido.IdPagtoPosControle;
                        pedidoTela.EndToEndId = _pedido.EndToEndId;
                        pedidoTela.IdPedidoPos = saveId;
                        l.Hide();
                    }

                    // Emission runs on both paths, with the POS one after a successful charge. The
                    // last argument passes ConfigPos.EmiteNfcePos.
                    l = _userDialogs.Loading("Emitindo...");
                    l.Show();
                    res = await _fetchDataService.SincronizarMovimento(pedidoTela, _dataServiceFactory, _fileService, true, ConfigPos.EmiteNfcePos);
                    l.Hide();
                }

                // Recomputed from the situation the synchronization left on the order.
                Finalizado = pedidoTela.Situacao == 4 || pedidoTela.Situacao == 8;
                RetornoEmissao(res, pedidoTela);
            }
        }

        /// <summary>
        /// Shows the text returned by synchronization. An empty result shows nothing. For finished
        /// orders it offers, or with isEmail opens directly, the e-mail dialog addressed to the
        /// customer.
        /// </summary>
        private void RetornoEmissao(string res, Pedido pedidoTela, bool isEmail = false)
        {
            if (string.IsNullOrEmpty(res))
            {
                return;
            }
            if (pedidoTela.Situacao == 8 || pedidoTela.Situacao == 4)
            {
                if (isEmail)
                {
                    _dialogService.AlertEmail(Pedido?.Pessoa?.Email, async (p, a, c) => await EnviaEmail(p, a, c));
                }
                else
                {
                    _dialogService.Alert(res, "Retorno Emissão", "Ok", "Enviar e-mail", null, (o) =>
                    {
                        _dialogService.AlertEmail(Pedido?.Pessoa?.Email, async (p, a, c) => await EnviaEmail(p, a, c));
                    });
                }
            }
            else
            {
                _dialogService.Alert(res, "Retorno Emissão", "OK");
            }
            // A finished order that was charged on a POS gets a warning that the payment must be
            // refunded on the terminal. IdPedidoPos is then cleared in memory only.
            if (pedidoTela.Situacao == 4 && !string.IsNullOrEmpty(pedidoTela.IdPedidoPos))
            {
                _dialogService.Alert("O pagamento não foi estornado.", "Para estornar o pagamento, é necessário realizar o procedimento diretamente na POS.", "OK");
                pedidoTela.IdPedidoPos = string.Empty;
            }
        }

        public MvxCommand Delete
        {
            get
            {
                return new MvxCommand(DoDelete);
            }
        }
        /// <summary>
        /// Orders in situations 8, 4 or 10 can't be deleted. Others go through a confirmation whose
        /// accept button runs ExcluirPedido.
        /// </summary>
        private void DoDelete()
        {
            if (_pedido.Situacao == 8 || _pedido.Situacao == 4 || _pedido.Situacao == 10)
            {
                _dialogService.Alert("Não é possível excluir movimentos emitidos ou cancelados.", "Não permitido", "Ok");
                return;
            }
            _dialogService.Alert("A ação não poderá ser cancelada.",
                "Deseja excluir o movimento?",
                "Sim",
                "Não",
                ExcluirPedido);
        }

        /// <summary>
        /// An order never stored only navigates back. A stored order is flagged for web deletion.
        /// If it also has an external code, the server deletion must succeed (empty result) before
        /// the local delete.
        /// </summary>
        private async void ExcluirPedido(object obj)
        {
            var pedidoTela = _pedido;
            if (pedidoTela.CdPedidoInterno > 0)
            {
                _pedido.DeletarWeb = true;
                if (_pedido.CdPedidoExterno > 0)
                {
                    var loading = _userDialogs.Loading("Excluindo...");
                    loading.Show();
                    var res = await _fetchDataService.SincronizarMovimento(pedidoTela, _dataServiceFactory, _fileService, true);
                    loading.Hide();
                    if (!string.IsNullOrEmpty(res))
                    {
                        _dialogService.Alert(res, "Não foi possível excluir", "Ok");
                        return;
                    }
                }
                await _dataService.Delete(pedidoTela);
            }

            await NavigationService.Navigate<PedidoPdvListViewModel, Models.Pedido>(new Models.Pedido() { TrocaAtiva = _pedido.TrocaAtiva, OrdemCompraAtiva = _pedido.OrdemCompraAtiva });
        }

        public MvxCommand EnviarEmail
        {
            get
            {
                return new MvxCommand(async () => await DoReimprimir(true));
            }
        }

        public MvxCommand Reimprimir
        {
            get
            {
                return new MvxCommand(async () => await DoReimprimir());
            }
        }

        /// <summary>
        /// Prepares the order as for emission and calls SincronizarMovimento again. For e-mail the
        /// fourth argument is false. RetornoEmissao then shows the result or the e-mail dialog.
        /// </summary>
        private async Task DoReimprimir(bool isEmail = false)
        {
            _pedido.ItemPedidoList = ItemPedidoList;
            _pedido.CdPessoaExterno = _pedido.Pessoa?.CdPessoaExterno ?? 0;
            var loading = _userDialogs.Loading("Reimprimindo...");
            loading.Show();
            var res = await _fetchDataService.SincronizarMovimento(_pedido, _dataServiceFactory, _fileService, !isEmail);
            loading.Hide();
            RetornoEmissao(res, _pedido, isEmail);
        }

        public MvxCommand Finaliza
        {
            get
            {
                return new MvxCommand(DoFinaliza);
            }
        }

        /// <summary>
        /// Rules that must hold before finalizing: at least one item, no item with quantity 0, a
        /// total that isn't negative, and a customer when the total is 10000 or more.
        /// </summary>
        private bool ValidaPedido(bool pdf = false)
        {

            if (ItemPedidoList == null)
            {
                _dialogService.Alert("Não é possível finalizar um movimento sem itens.", "Não permitido", "Ok");
                return false;
            }
            else if (ItemPedidoList.Count == 0)
            {
                _dialogService.Alert("Não é possível finalizar um movimento sem itens.", "Não permitido", "Ok");
                return false;
            }

            if (ItemPedidoList.Any(a => a.Quantidade == 0))
            {
                _dialogService.Alert("Não é possível finalizar um movimento contendo itens com 0 de quantidade, remova-os ou ajuste a quantidade.", "Não permitido", "Ok");
                return false;
            }
            if (Pedido.ValorPedido < 0)
            {
                _dialogService.Alert("Não é possível finalizar um movimento contendo valor negativo, verifique o desconto.", "Não permitido", "Ok");
                return false;
            }

            // The limit includes exactly 10000. FocoPessoa lets the view move focus to the
            // customer field.
            if (Pedido.ValorPedido >= 10000 && Pedido.Pessoa == null)
            {
                _dialogService.Alert($"Para movimentos com o valor superior ou igual a R$10.000,00 é necessário informar o cliente.", "Informe o cliente", "Ok");
                FocoPessoa?.Invoke();

                return false;
            }
            return true;
        }

        /// <summary>
        /// Decides between fiscal cancellation and emission after the order checks and the optional
        /// authorization prompt. Each route confirms with a dialog whose callbacks end in
        /// DoSave(true).
        /// </summary>
        private async void DoFinaliza()
        {
            // Orders in other situations aren't finalized. The user is sent back to the list
            // without validation.
            var situacoesFinalizar = new[] { 5, 9, 8, 7, 10 };

            if (!situacoesFinalizar.Contains(_pedido.Situacao))
            {
                await NavigationService.Navigate<PedidoPdvListViewModel, Models.Pedido>(new Models.Pedido() { TrocaAtiva = _pedido.TrocaAtiva, OrdemCompraAtiva = _pedido.OrdemCompraAtiva });
                return;
            }
            if (!ValidaPedido())
            {
                return;
            }

            // Some conditions require an authorization number. The prompt is prefilled with the
            // current number and limited to 20 characters.
            if (_pedido.CondicaoPagamento?.InformarAutorizacao ?? false)
            {
                var config = new PromptConfig
                {
                    Message = "Informe o Número da Autorização",
                    InputType = InputType.Default,
                    OkText = "Ok",
                    CancelText = "Cancelar",
                    MaxLength = 20,
                    Text = _pedido.NumeroAutorizacao
                };

                var result = await _userDialogs.PromptAsync(config);

                // Accepting an empty prompt is rejected. Cancelling clears the number to null and
                // lets the flow continue.
                if (result.Ok && string.IsNullOrEmpty(result.Text))
                {
                    _dialogService.Alert("É necessário informar um número de autorização válido.", "Número da Autorização Inválido", "OK");
                    return;
                }
                _pedido.NumeroAutorizacao = result.Ok ? result.Text : null;
            }

            // Situation 8 leads to cancellation. Every other allowed situation leads to emission.
            if (_pedido.Situacao == 8)
            {
                if (_pedido.EmitidaPeloPos)
                {
                    _dialogService.Alert($"O movimento foi emitido pelo POS e o cancelamento da nota deve ser feito por ele.", "Não é possível cancelar o movimento.", "OK");
                    return;
                }

                _dialogService.Alert("O movimento será cancelado fiscalmente.", "Deseja cancelar o movimento?", "Sim", "Não", CancelarPedido);
            }
            else
            {
                // The buttons lead to FinalizarPedido or InformarCpfCnpj. Either one saves with
                // finalizar set.
                _dialogService.Alert("Não será possível editar o conteúdo do movimento após a emissão.", "Deseja emitir o movimento?", "Sim", "Informar CPF/CNPJ", FinalizarPedido, InformarCpfCnpj, "Não");
            }
        }

        /// <summary>
        /// Sets situation 10 before DoSave, so DoSave doesn't overwrite it with 7 and Salvar takes
        /// the cancellation route.
        /// </summary>
        private async void CancelarPedido(object obj)
        {
            _pedido.Situacao = 10;
            await DoSave(true);
        }
        private async void FinalizarPedido(object obj)
        {
            // The document for emission is the customer's CPF, else the CNPJ, else an empty string
            // when there is no customer.
            _pedido.DocumentoEmissao = _pedido?.Pessoa?.Cpf ?? string.Empty;
            if (string.IsNullOrWhiteSpace(_pedido.DocumentoEmissao))
            {
                _pedido.DocumentoEmissao = _pedido?.Pessoa?.Cnpj ?? string.Empty;
            }
            await DoSave(true);
        }

        /// <summary>
        /// Lets the user type the document for emission, prefilled from the customer. Cancelling
        /// the prompt leaves the order unsaved.
        /// </summary>
        private async void InformarCpfCnpj(object obj)
        {
            string doc = Pedido.Pessoa?.Cpf;
            if (string.IsNullOrWhiteSpace(doc))
            {
                doc = Pedido.Pessoa?.Cnpj ?? string.Empty;
            }
            var config = new PromptConfig
            {
                Message = "Informe o CPF/CNPJ",
                InputType = InputType.Number,
                OkText = "Ok",
                CancelText = "Cancelar",
                Text = doc
            };

            var result = await _userDialogs.PromptAsync(config);

            if (!result.Ok)
            {
                return;
            }
            // Blank input is accepted and clears the document. Non-blank input must pass either
            // the CNPJ or the CPF check.
            var text = (result?.Text ?? "").ToLower();

            if (!string.IsNullOrWhiteSpace(text))
            {
                if (!Validacao.IsValidCnpj(text) && !Validacao.IsValidCpf(text))
                {
                    _dialogService.Alert("Insira um CPF/CNPJ válido.", "CPF/CNPJ inválido", "OK");
                    return;
                }
            }
            _pedido.DocumentoEmissao = text;
            await DoSave(true);
        }

        #region Validation
        private ObservableDictionary<string, string> _errors;
        public ObservableDictionary<string, string> Errors
        {
            get => _errors;
            set
            {
                _errors = value;
                RaisePropertyChanged(() => Errors);
            }
        }
        /// <summary>
        /// Rebuilds Errors on every call, so only the current failures stay bound. validarDesconto
        /// false is used by the item-adding paths so that a negative total doesn't block adding
        /// items.
        /// </summary>
        private bool Validate(bool validarDesconto = true)
        {
            var helper = new ValidationHelper();
            // The payment condition is required only when the order is already in situation 7.
            if (_pedido.Situacao == 7)
            {
                helper.AddRule(() => Pedido.CondicaoPagamento, () =>
                    RuleResult.Assert(SelectedCondicao != null, "Condição de Pagamento é obrigatório."));
            }
            if (validarDesconto)
            {
                helper.AddRule(nameof(_pedido.ValorDesconto), () => RuleResult.Assert(Pedido.ValorPedido >= 0, "Movimento com valor negativo, verifique o desconto."));
            }
            ValidationResult result = helper.ValidateAll();
            Errors = result.AsObservableDictionary();

            return result.IsValid;
        }
        #endregion

        public IMvxCommand ExibeAdicaoProduto
        {
            get
            {
                return new MvxCommand(async () => await DoExibeAdicaoProduto());
            }
        }

        /// <summary>
        /// Only open orders (situation 5) that pass validation without the discount rule and the
        /// specific checks can go to the product list.
        /// </summary>
        public async Task DoExibeAdicaoProduto()
        {
            var pedido = Pedido;
            if (pedido == null || pedido.Situacao != 5)
            {
                _dialogService.Alert($"Não é possível adicionar itens em um movimento '{pedido?.SituacaoExtenso ?? "Indefinido"}'. Apenas movimentos 'Abertos' podem ser alterados.", "Não permitido", "OK");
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

            // The same order object is handed to the product list with its discount kept as text.
            // Inicio converts it back when the order returns.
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
        /// Same gates as DoExibeAdicaoProduto, then opens the barcode reader with a Produto
        /// carrying a callback that adds the scanned item.
        /// </summary>
        public async Task DoExibeLeitorBarras()
        {
            var pedido = Pedido;
            if (pedido == null || pedido.Situacao != 5)
            {
                _dialogService.Alert($"Não é possível adicionar itens em um movimento '{pedido?.SituacaoExtenso ?? "Indefinido"}'. Apenas movimentos 'Abertos' podem ser alterados.", "Não permitido", "OK");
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
                OrdemCompra = false
            });
        }

        /// <summary>
        /// Adds a scanned product as a new item after checking its quantity, fractional units and
        /// price. It then saves and asks the pager's order view model to reload. Errors while
        /// saving are shown to the user.
        /// </summary>
        public async Task DoCallbackLeitorBarras(Produto produto)
        {
            if (produto != null)
            {
                if (produto.QuantidadePedido == 0)
                {
                    _dialogService.Alert("A quantidade deve ser maior do que zero.", "Quantidade inválida", "OK");
                    return;
                }
                // Example: a quantity of 0.5 on a unit that can't be split is rejected.
                if (!produto.FracionaUnidade && ((produto.QuantidadePedido % 1) != 0))
                {
                    _dialogService.Alert("A quantidade não pode ser fracionada para este produto.", "Quantidade inválida", "OK");
                    return;
                }
                // A missing or non-positive price blocks the addition. The hint to change the
                // price is added only when the vendor may change prices.
                if ((produto.PrVendaPedidoAdicao ?? 0) <= 0)
                {
                    var msg = "O preço do produto deve ser maior que 0 para adicionar.";
                    if (!Global.Vendedor.BloqueiaPreco)
                    {
                        msg += " Altere o preço antes de adicionar";
                    }
                    _dialogService.Alert(msg, "Não permitido", "Ok");
                    return;
                }

                try
                {
                    // The item takes the product's price and quantity, starts with no discount and
                    // with Saldo equal to the quantity, and is tied to the logged-in vendor.
                    var itemPedido = new ItemPedido
                    {
                        CdProduto = produto.CdProdutoExterno,
                        Produto = produto,
                        PercDesconto = 0,
                        PrUnitario = produto.PrVendaPedidoAdicao ?? 0,
                        Quantidade = produto.QuantidadePedido,
                        Saldo = produto.QuantidadePedido,
                        Observacao = produto.ObservacaoItemAdicao,

                        CdFuncionario = Global.Vendedor.CdFuncionario
                    };

                    itemPedido.CdPedido = _pedido.CdPedidoInterno;
                    // For a stored order, the external code is refreshed from the database so the
                    // save keeps the link to the server copy.
                    if (_pedido.CdPedidoInterno > 0)
                    {
                        var pedido = await _dataService.Get(_pedido.CdPedidoInterno);
                        if (pedido.CdPedidoExterno > 0)
                        {
                            _pedido.CdPedidoExterno = pedido.CdPedidoExterno;
                        }
                    }

                    _pedido.ItemPedidoList.Add(itemPedido);
                    // Global.ItensPedido receives a copy of the list made with ToList, not the
                    // live collection.
                    Global.ItensPedido = _pedido.ItemPedidoList.ToList();
                    _pedido.RaiseAllPropertiesChanged();

                    // Each product with a non-zero CdProduto is reloaded from the store. Items
                    // whose CdProduto is 0 keep their current product object.
                    foreach (var ip in _pedido.ItemPedidoList)
                    {
                        if (ip.CdProduto > 0)
                        {
                            ip.Produto = await _dataServiceProduto.Get(ip.CdProduto);
                        }
                    }
                    // Called without synchronization, so the new item is stored locally but
                    // nothing is emitted.
                    await Salvar();
                    // Reruns Inicio on the pager's order view model, if present, so it shows the
                    // order with the new item.
                    Global.PedidoPagerPdvViewModel?.Second?.Inicio(_pedido, _pedido.ItemPedidoList);

                }
                catch (Exception e)
                {
                    _dialogService.Alert(e.Message, "Problemas ao salvar o item", "OK");
                }
            }
        }

        /// <summary>
        /// Sends the order's stored file by e-mail. Nothing is sent until a synchronization has
        /// filled Arquivo.
        /// </summary>
        private async Task EnviaEmail(string para, string assunto, string corpo)
        {
            if (_pedido.Arquivo == null)
            {
                _dialogService.Alert("O XML ainda não está disponível. Sincronize e tente novamente.", "Erro ao enviar email.", "OK");
                return;
            }
            var loading = _userDialogs.Loading("Enviando");
            loading.Show();
            var res = await _montaDocumentoService.EnviaEmail(_pedido.Arquivo, _dataServiceFactory, _pedido, para, assunto, corpo);
            loading.Hide();
            // An empty or whitespace result means the message went out. Any other text is shown as
            // the failure reason.
            if (string.IsNullOrWhiteSpace(res))
            {
                _dialogService.Alert("E-mail enviado com sucesso", "Enviado", "Ok");
            }
            else
            {
                _dialogService.Alert(res, "Não enviado", "Ok");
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
        /// When the order isn't open, the event is marked handled and no screen opens. Otherwise
        /// the condition list opens with the same order and the discount kept as text.
        /// </summary>
        public void DoExibeSelecaoCondicao(EventArgs e)
        {
            var pedido = Pedido;
            if (pedido == null || pedido.Situacao != 5)
            {
                e.Handled = true;
                return;
            }
            else
            {
                e.Handled = false;
                Pedido.ModoPesquisa = true;
                Pedido.ValorDescontoString = Pedido.ValorDesconto.ToString();
                NavigationService.Navigate<CondicaoListViewModel, Pedido>(Pedido);
            }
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
            var pedido = Pedido;
            // Also requires a touch-down event before opening the customer list.
            if (!e.TouchDown || pedido == null || pedido.Situacao != 5)
            {
                e.Handled = true;
                return;
            }
            else
            {
                e.Handled = false;
                Pedido.ModoPesquisa = true;
                Pedido.ValorDescontoString = Pedido.ValorDesconto.ToString();
                NavigationService.Navigate<PessoaListViewModel, Pedido>(Pedido);
            }
        }

        public IMvxCommand TouchDesconto
        {
            get
            {
                return new MvxCommand<EventArgs>(DoTouchDesconto);
            }
        }
        public void DoTouchDesconto(EventArgs e)
        {
            e.Handled = Pedido.Situacao != 5; //se estiver diferente de aberto o desconto fica desabilitado para alteração
        }

        /// <summary>
        /// Leaving is allowed only when the user confirms losing unsaved changes.
        /// </summary>
        public override async Task<bool> PermiteSair()
        {
            return await _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                CancelText = "Não",
                OkText = "Sim",
                Message = "Quaisquer alterações não salvas serão perdidas.",
                Title = "Deseja sair do movimento?"
            });
        }

        public override void VoltarPressionado()
        {
            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.",
                "Deseja voltar para a lista de movimentos?",
                "Sim",
                "Não",
                VoltarParaLista);
        }
        /// <summary>
        /// Marks that the list is being entered from an order, and passes the list's date and
        /// customer filters back so they are restored.
        /// </summary>
        private void VoltarParaLista(object obj)
        {
            Global.OrigemPedido = true;
            NavigationService.Navigate<PedidoPdvListViewModel, Models.Pedido>(new Models.Pedido() { TrocaAtiva = _pedido.TrocaAtiva, OrdemCompraAtiva = _pedido.OrdemCompraAtiva, DataInicioString = _pedido.DataInicioString, DataFimString = _pedido.DataFimString, DescricaoPesquisaPessoa = _pedido.DescricaoPesquisaPessoa });
        }

        /// <summary>
        /// Solves a rule of three from whichever one of the three values is null.
        /// </summary>
        public static decimal RegraDeTres(decimal? total, decimal? variavel, decimal? percentual)
        {
            // Exactly one argument must be null. None, or two or more, throws an
            // ArgumentException.
            if ((total == null ? 1 : 0) + (variavel == null ? 1 : 0) + (percentual == null ? 1 : 0) != 1)
                throw new ArgumentException("Apenas 1 parâmetro pode ser nulo/vazio");

            // Examples: variavel 25 and percentual 10 give a total of 250. variavel 25 and total
            // 200 give 12.5 percent. percentual 10 and total 200 give 20. A zero divisor throws
            // DivideByZeroException.
            if (total == null && percentual != null && variavel != null)
                return ((variavel.Value * 100) / percentual.Value);
            else if (percentual == null && total != null && variavel != null)
                return (variavel.Value * 100) / total.Value;
            else if (variavel == null && total != null && percentual != null)
                return ((percentual.Value * total.Value) / 100);

            return 0;
        }

        /// <summary>
        /// Computes a product's price from a price table, using the index of the table row for the
        /// product's group when one exists.
        /// </summary>
        private async Task<decimal> DefinePrecoTabela(TabelaPreco tabelaPreco, Produto produto)
        {
            var queryTabelaPrecoProduto = await _dataService.Query<TabelaPreco>(@"SELECT IndicePrecoProduto FROM TabelaPreco 
                WHERE CdTabelaPreco = ? AND CdGrupoProduto = ?", tabelaPreco.CdTabelaPreco, produto.CdGrupo);

            var tabelaPrecoProduto = queryTabelaPrecoProduto?.FirstOrDefault();

            // Without a group-specific row, the index of the table passed in is used.
            if (tabelaPrecoProduto == null)
                tabelaPrecoProduto = tabelaPreco;

            // Rounds half to even. Example: PrVenda 10.00 with index 1.0565 gives 10.565, which
            // becomes 10.56.
            var precoVenda = decimal.Round(produto.PrVenda * tabelaPrecoProduto.IndicePrecoProduto, 2, MidpointRounding.ToEven);
            return precoVenda;
        }
        #region metodos POS

        /// <summary>
        /// Builds the charge request for the POS terminal. It lists the real items when the
        /// terminal emits the invoice, and a single summary line otherwise.
        /// </summary>
        public PosRequest CriaRequisicao(Pedido pedido, bool emitePeloPos)
        {
            try
            {
                var itemRequests = new List<ItemRequest>();

                // The charge sequence advances on every call, before anything can fail, so each
                // request gets a new charge id.
                ConfigPos.SeqCobranca += 1;
                // Maps the condition's NFC-e position to a payment type: "03" becomes 2, "17"
                // becomes 0 and anything else becomes 1. The value 0 means IDPagamento is left
                // unset below.
                var padrao = pedido.CondicaoPagamento.PosicaoNfce == "03" ? 2 :
                                             pedido.CondicaoPagamento.PosicaoNfce == "17" ? 0 : 1;

                if (emitePeloPos)
                {
                    foreach (var item in pedido.ItemPedidoList)
                    {
                        // Quantities and prices are sent as text with the current culture's
                        // decimal comma replaced by a dot.
                        ItemRequest itemRequest = new ItemRequest()
                        {
                            ProductID = item.Produto.IdPosControle,
                            Quantidade = item.Quantidade.ToString().Replace(',', '.'),
                            Preco = item.PrUnitario.ToString().Replace(',', '.'),
                        };
                        // Example: ValorTotal 18 for quantity 2 sends 9 as the price, so the item
                        // discount is built into the unit price.
                        if (item.ValorDesconto > 0)
                        {
                            itemRequest.Preco = (item.ValorTotal / item.Quantidade).ToString().Replace(',', '.');
                        }
                        // The general percentage is applied to ValorTotal / Quantidade. Example: 9
                        // with 10 percent gives 9 * 90 / 100 = 8.1.
                        if (item.Pedido.PercentualDesconto > 0)
                        {
                            itemRequest.Preco = ((item.ValorTotal / item.Quantidade) * (100 - item.Pedido.PercentualDesconto) / 100).ToString().Replace(',', '.');
                        }
                        itemRequests.Add(itemRequest);
                    }
                }
                else
                {
                    // When the terminal doesn't emit, one line with product "1", quantity 1 and
                    // the order total, formatted with two decimals in en-US, stands for the whole
                    // order.
                    ItemRequest itemRequest = new ItemRequest()
                    {
                        ProductID = "1",
                        Quantidade = "1",
                        Preco = pedido.ValorPedido.ToString("0.00", CultureInfo.GetCultureInfo("en-US"))
                    };
                    itemRequests.Add(itemRequest);
                }
                // IDCobranca joins the charge id, "0000" and the sequence, then parses the text.
                // With 12 and 7 that gives 1200007. Parcel count: 0 gives 1, null gives 0, and any
                // other value passes through.
                PosRequest posRequest = new PosRequest()
                {
                    NumSerialPos = ConfigPos.SerialPos,
                    IDCobranca = int.Parse(ConfigPos.IDCobranca + "0000" + ConfigPos.SeqCobranca),
                    QtdParcelas = pedido.CondicaoPagamento.NrParcelasPos == 0 ? 1 : pedido.CondicaoPagamento.NrParcelasPos ?? 0,
                    Extras = new ExtrasRequest
                    {
                        CPF = string.IsNullOrEmpty(pedido.DocumentoEmissao) ? (string.IsNullOrEmpty(pedido.Pessoa?.Cpf) ? null : pedido.Pessoa?.Cpf) : pedido.DocumentoEmissao,
                        Nome = string.IsNullOrEmpty(pedido.Pessoa?.Nome) ? null : pedido.Pessoa?.Nome
                    },
                    Itens = itemRequests,
                    TypeREQ = 1
                };
                if (padrao != 0) 
                    posRequest.IDPagamento = padrao;
                return posRequest;
            }
            catch (Exception)
            {
                // Any exception while building the request, such as a failed int.Parse of the
                // charge id or a missing condition, returns null instead of a request.
                return null;
            }
        }
        #endregion
    }
}
