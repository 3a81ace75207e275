/*
 * Drives the screen that edits one NF-e movement, a Pedido saved with Nfe set to true. Inicio must
 * run first: it assigns Pedido, ItemPedidoList and Errors, resolves the customer, payment
 * condition, movement type and price table into the Selected* properties, and restores the
 * discount carried through navigation. The commands then validate, and Salvar copies the Selected*
 * values back into the same Pedido before writing it and its items through the data services. When
 * a save is finalizing and Global.TipoPedido is Web, the order goes to IFetchDataService for
 * emission or cancellation, and RetornoEmissao shows the result and offers e-mail or reversal.
 */
using Acr.UserDialogs;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmValidation;
using Newtonsoft.Json;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Serialization;
using static GardaRen.Core.Helpers.Global;

namespace GardaRen.Core.ViewModels
{
    /// <summary>
    /// Most members read and write the one Pedido held in _pedido, so changes made by one command
    /// are seen by the next.
    /// </summary>
    public class PedidoNfeViewModel : BaseViewModel<Pedido>
    {
        IDialogService _dialogService;
        IFileService _fileService;
        /// <summary>
        /// Its Inicio is called again after a scanned item is added, so the item list screen
        /// reflects the new item.
        /// </summary>
        ItensPedidoNfeViewModel _itensPedidoNfeViewModel;
        IMontaDocumentoService _montaDocumentoService;
        /// <summary>
        /// Kept only to hand on to the sync and e-mail services, which take the factory as an
        /// argument.
        /// </summary>
        IDataServiceFactory _dataServiceFactory;
        /// <summary>
        /// These data services are each created once, in the constructor, one per entity type.
        /// </summary>
        readonly IDataService<Pedido> _dataService;
        readonly IDataService<ItemPedido> _dataServiceItem;
        readonly IDataService<Pessoa> _dataServicePessoa;
        readonly IDataService<Produto> _dataServiceProduto;
        readonly IDataService<CondicaoPagamento> _dataServiceCondicao;
        readonly IDataService<TipoMovimento> _dataServiceTipoMovimento;
        readonly IDataService<TabelaPreco> _dataServiceTabelaPreco;
        readonly IDataService<EmpresaInscricoes> _dataServiceEmpresaInscricoes;
        IUserDialogs _userDialogs;
        IFetchDataService _fetchDataService;
        IMvxNavigationService _navigationService;

        #region ViewProperties

        private string FonteBase { get; set; }
        private float TamanhoFonte { get; set; }
        private float[] Widths { get; set; }

        /// <summary>
        /// Only assigns dependencies; nothing is loaded here, so the view model has no order until
        /// Inicio runs.
        /// </summary>
        public PedidoNfeViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService,
            IUserDialogs userDialogs, IMontaDocumentoService montaDocumentoService,
            IMvxNavigationService navigationService,
            IFetchDataService fetchDataService,
            IFileService fileService,
            ItensPedidoNfeViewModel itensPedidoNfeViewModel) : base(navigationService)
        {
            _dataServiceFactory = dataServiceFactory;
            _dataService = dataServiceFactory.CreateFactory<Pedido>();
            _dataServiceItem = dataServiceFactory.CreateFactory<ItemPedido>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
            _dataServiceProduto = dataServiceFactory.CreateFactory<Produto>();
            _dataServiceCondicao = dataServiceFactory.CreateFactory<CondicaoPagamento>();
            _dataServiceTipoMovimento = dataServiceFactory.CreateFactory<TipoMovimento>();
            _dataServiceTabelaPreco = dataServiceFactory.CreateFactory<TabelaPreco>();
            _dataServiceEmpresaInscricoes = dataServiceFactory.CreateFactory<EmpresaInscricoes>();

            _dialogService = dialogService;
            _userDialogs = userDialogs;
            _montaDocumentoService = montaDocumentoService;
            _fetchDataService = fetchDataService;
            _fileService = fileService;
            _itensPedidoNfeViewModel = itensPedidoNfeViewModel;
            _navigationService = navigationService;
        }

        /// <summary>
        /// Loads the order into the screen. Lookups already attached to the order are reused, and
        /// an entity is read from storage only when its code is set and the related object is still
        /// null. Any exception stops loading and is reported in an alert, so the screen may be left
        /// partly filled.
        /// </summary>
        public async Task Inicio(Pedido pedido, MvxObservableCollection<ItemPedido> itensPedido)
        {
            try
            {
                // A seller code of 0 stops loading at once. Pedido may still be null here on a
                // first call, which is why the lambda reads the flags with null-conditionals and
                // falls back to false.
                if (Global.CdVendedor == 0)
                {
                    _dialogService.Alert("É necessário estar logado com um usuário diferente de 0.", "Vendedor inválido", "OK", null, async o =>
                     {
                         await NavigationService.Navigate<PedidoNfeListViewModel, Pedido>(
                             new Pedido {
                                TrocaAtiva = _pedido?.TrocaAtiva ?? false,
                                OrdemCompraAtiva = _pedido?.OrdemCompraAtiva ?? false
                             });
                     });
                    return;
                }

                // Counts distinct internal codes of active price tables, where active means
                // Inativo is 0 or null, and skips code 0. The selector is shown only when at least
                // one such table exists and the seller is not barred from changing it.
                var tabelasPreco = (await _dataService.Query<TabelaPreco>("SELECT DISTINCT CdTabelaPrecoInterno FROM TabelaPreco WHERE (Inativo = 0 OR Inativo IS NULL) AND CdTabelaPrecoInterno <> 0")).ToList();
                ExibeTabelaPreco = tabelasPreco.Count > 0 && !Vendedor.BloqueiaTabelaPreco;

                var buscaInscricoesEstaduais = await _dataServiceEmpresaInscricoes.Get<EmpresaInscricoes>(null, null, null, null, true);
                // The company's own registration always goes first, and any EmpresaInscricoes
                // records are added after it. That order makes inscricoes.First() the company's
                // own registration further down.
                var inscricoes = new List<string> { EmpresaAtual.InscricaoEstadual };
                if (buscaInscricoesEstaduais != null && buscaInscricoesEstaduais.Count > 0)
                {
                    foreach (EmpresaInscricoes empresaInscricoes in buscaInscricoesEstaduais)
                    {
                        inscricoes.Add(empresaInscricoes.InscricaoEstadual);
                    }
                }
                // The picker appears only with two or more registrations, for example the
                // company's own plus one extra record.
                InscricaoVisivel = inscricoes != null && inscricoes.Count() > 1;
                Homologacao = EmpresaAtual.Homologacao;

                // A fresh dictionary keeps errors from an earlier order from showing on this one.
                Errors = new ObservableDictionary<string, string>();
                // DateTime.MinValue is treated as an unset date.
                if (pedido.DtPedido == DateTime.MinValue)
                {
                    pedido.DtPedido = DateTime.Today;
                }

                Pedido = pedido;

                #region Pessoa

                // Customer, payment condition, movement type and price table follow the same
                // pattern: a code above 0 loads the entity if needed and mirrors it into the
                // Selected* property, whose setter also refreshes the description text, and a code
                // of 0 clears it.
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

                #endregion

                #region CondicaoPagamento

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

                // When no payment condition was resolved, the default from Global is written into
                // the order's code and loaded, so new orders start with it.
                if(SelectedCondicao == null && CondicaoPagamentoPadrao > 0)
                {
                    pedido.CdCondicaoPagamento = CondicaoPagamentoPadrao;
                    pedido.CondicaoPagamento = await _dataServiceCondicao.Get(pedido.CdCondicaoPagamento);
                    SelectedCondicao = pedido.CondicaoPagamento;
                }

                #endregion

                #region TipoMovimento

                if (pedido.CdTipoMovimento > 0)
                {
                    if (pedido.TipoMovimento == null)
                    {
                        pedido.TipoMovimento = await _dataServiceTipoMovimento.Get(pedido.CdTipoMovimento);
                    }

                    SelectedTipoMovimento = pedido.TipoMovimento;
                }
                else
                {
                    SelectedTipoMovimento = null;
                }

                #endregion

                #region TabelaPreco

                // The order's own price table wins. Otherwise the customer's table is used, but
                // only as an object; CdTabelaPreco stays as it was until Salvar writes
                // CdTabelaPrecoInterno.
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

                #endregion

                #region InscricaoEstadual

                // The company's own registration is filled in only for an open order that has none
                // yet and only when the picker is visible.
                if (InscricaoVisivel && inscricoes != null && inscricoes.Count() > 0 && string.IsNullOrEmpty(pedido.InscricaoEstadualPedido) && pedido.Situacao == Situacao.Aberto)
                {
                    pedido.InscricaoEstadualPedido = inscricoes.First();
                }

                #endregion

                // The logged-in seller replaces whatever seller the order had every time it is
                // opened.
                pedido.CdVendedor = Global.CdVendedor;
                // Emitido counts as finalized along with Finalizado.
                Finalizado = pedido.Situacao == Situacao.Finalizado || pedido.Situacao == Situacao.Emitido;

                // An order that already carries items is taken as it is and saved at once without
                // sync. Otherwise the collection passed in becomes both ItemPedidoList and
                // pedido.ItemPedidoList, so both names refer to the same list.
                if (pedido.ItemPedidoList.Count > 0)
                {
                    // The selection screens carry the discount through navigation in
                    // ValorDescontoString. It is parsed back here and then cleared, so it is not
                    // applied a second time on a later Inicio.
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
                    ItemPedidoList = itensPedido;
                    pedido.ItemPedidoList = ItemPedidoList;

                    if (!string.IsNullOrWhiteSpace(pedido.ValorDescontoString))
                    {
                        pedido.ValorDesconto = Convert.ToDecimal(pedido.ValorDescontoString);
                        pedido.ValorDescontoString = null;
                    }
                }

                // Removing the handler first stops repeated Inicio calls on the same order from
                // attaching it twice, which would run the discount check twice per change.
                Pedido.PropertyChanged -= Pedido_PropertyChanged;
                Pedido.PropertyChanged += Pedido_PropertyChanged;
            }
            catch(Exception e)
            {
                _dialogService.Alert(e.Message, "Problemas ao carregar o movimento", "OK");
            }
        }

        /// <summary>
        /// Only discount changes are checked; other properties are ignored.
        /// </summary>
        private void Pedido_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Pedido.ValorDesconto))
            {
                ValidaDesconto();
            }
        }

        /// <summary>
        /// The allowed overall discount is the seller's percentage limit applied to ValorProdutos,
        /// minus discounts already given on items. If the limit amount comes to 100 and the items
        /// already carry 30, the ceiling is 70; entering 80 shows the alert, resets the discount to
        /// 70.00 and returns false.
        /// </summary>
        private bool ValidaDesconto()
        {
            decimal valorMaximoDesconto = (_pedido.ValorProdutos * (Vendedor.LimiteDesconto / 100))
                - (Pedido.ItemPedidoList.Sum(s => s.ValorDesconto));
            if (valorMaximoDesconto < Pedido.ValorDesconto)
            {
                string msgDesconto = string.Format("O funcionário atual não tem permissão para dar desconto superior ao limite máximo. Limite: {0}%",
                    Vendedor.LimiteDesconto);
                _dialogService.Alert(msgDesconto, "Desconto geral superior ao limite máximo", "Ok");
                // Setting ValorDesconto raises PropertyChanged, which runs this check again.
                // Rounding toward zero keeps the new value at or below the ceiling, for example
                // 70.456 becomes 70.45, so the second pass succeeds and the recursion stops.
                Pedido.ValorDesconto = Math.Round(valorMaximoDesconto, 2, MidpointRounding.ToZero);
                return false;
            }

            return true;
        }

        public override void Start()
        {
            base.Start();
        }

        #endregion

        #region Propriedades

        bool _finalizado;
        /// <summary>
        /// Recomputed after Inicio, Salvar's sync and a reversal, from whether the order is
        /// Finalizado or Emitido.
        /// </summary>
        public bool Finalizado
        {
            get => _finalizado;
            private set
            {
                _finalizado = value;
                RaisePropertyChanged(() => Finalizado);
            }
        }

        #region Lookup

        CondicaoPagamento _selectedCondicao;
        /// <summary>
        /// Only this view model sets it. The setter also keeps DescricaoCondicao in step, using an
        /// empty string when cleared; the other Selected* setters below do the same for their own
        /// description.
        /// </summary>
        public CondicaoPagamento SelectedCondicao
        {
            get => _selectedCondicao;
            private set
            {
                _selectedCondicao = value;
                RaisePropertyChanged(() => SelectedCondicao);
                DescricaoCondicao = SelectedCondicao != null ? SelectedCondicao.Descricao : string.Empty;
            }
        }

        TipoMovimento _selectedTipoMovimento;
        public TipoMovimento SelectedTipoMovimento
        {
            get => _selectedTipoMovimento;
            private set
            {
                _selectedTipoMovimento = value;
                RaisePropertyChanged(() => SelectedTipoMovimento);
                DescricaoTipoMovimento = SelectedTipoMovimento != null ? SelectedTipoMovimento.Descricao : string.Empty;
            }
        }

        TabelaPreco _selectedTabelaPreco;
        public TabelaPreco SelectedTabelaPreco
        {
            get => _selectedTabelaPreco;
            private set
            {
                _selectedTabelaPreco = value;
                RaisePropertyChanged(() => SelectedTabelaPreco);
                DescricaoTabelaPreco = SelectedTabelaPreco != null ? SelectedTabelaPreco.Descricao : string.Empty;
            }
        }

        Produto _selectedProduto;
        public Produto SelectedProduto
        {
            get => _selectedProduto;
            private set
            {
                _selectedProduto = value;
                RaisePropertyChanged(() => SelectedProduto);
                DescricaoProduto = SelectedProduto != null ? SelectedProduto.Descricao : string.Empty;
            }
        }

        string _descricaoPessoa;
        public string DescricaoPessoa
        {
            get => _descricaoPessoa;
            set
            {
                _descricaoPessoa = value;
                RaisePropertyChanged(() => DescricaoPessoa);
            }
        }

        string _descricaoTipoMovimento;
        public string DescricaoTipoMovimento
        {
            get => _descricaoTipoMovimento;
            set
            {
                _descricaoTipoMovimento = value;
                RaisePropertyChanged(() => DescricaoTipoMovimento);
            }
        }

        string _descricaoCondicao;
        public string DescricaoCondicao
        {
            get => _descricaoCondicao;
            set
            {
                _descricaoCondicao = value;
                RaisePropertyChanged(() => DescricaoCondicao);
            }
        }

        bool _exibeTabelaPreco;
        public bool ExibeTabelaPreco
        {
            get => _exibeTabelaPreco;
            set
            {
                _exibeTabelaPreco = value;
                RaisePropertyChanged(() => ExibeTabelaPreco);
            }
        }

        bool _inscricaoVisivel;
        public bool InscricaoVisivel
        {
            get => _inscricaoVisivel;
            set
            {
                _inscricaoVisivel = value;
                RaisePropertyChanged(() => InscricaoVisivel);
            }
        }

        bool _homologacao;
        public bool Homologacao
        {
            get => _homologacao;
            set
            {
                _homologacao = value;
                RaisePropertyChanged(() => Homologacao);
            }
        }

        string _descricaoTabelaPreco;
        public string DescricaoTabelaPreco
        {
            get => _descricaoTabelaPreco;
            set
            {
                _descricaoTabelaPreco = value;
                RaisePropertyChanged(() => DescricaoTabelaPreco);
            }
        }

        string _descricaoProduto;
        public string DescricaoProduto
        {
            get => _descricaoProduto;
            set
            {
                _descricaoProduto = value;
                RaisePropertyChanged(() => DescricaoProduto);
            }
        }

        Pessoa _selectedPessoa;
        public Pessoa SelectedPessoa
        {
            get => _selectedPessoa;
            private set
            {
                _selectedPessoa = value;
                RaisePropertyChanged(() => SelectedPessoa);
                DescricaoPessoa = SelectedPessoa != null ? SelectedPessoa.Nome : string.Empty;
            }
        }

        bool _isWeb;

        public bool IsWeb
        {
            get => _isWeb;
            set => this.RaiseAndSetIfChanged(ref _isWeb, value);
        }

        Pedido _pedido;
        /// <summary>
        /// RaiseAndSetIfChanged notifies only when a different Pedido object is assigned. Changes
        /// inside the same order are raised by the order itself.
        /// </summary>
        public Pedido Pedido
        {
            get => _pedido;
            set => this.RaiseAndSetIfChanged(ref _pedido, value);
        }

        Pessoa _pessoa;
        public Pessoa Pessoa
        {
            get => _pessoa;
            set => this.RaiseAndSetIfChanged(ref _pessoa, value);
        }

        Funcionario _funcionario;
        public Funcionario Funcionario
        {
            get => _funcionario;
            set => this.RaiseAndSetIfChanged(ref _funcionario, value);
        }

        CondicaoPagamento _condicaoPagamento;
        public CondicaoPagamento CondicaoPagamento
        {
            get => _condicaoPagamento;
            set
            {
                _condicaoPagamento = value;
                RaisePropertyChanged(() => CondicaoPagamento);
            }
        }

        TipoMovimento _tipoMovimento;
        public TipoMovimento TipoMovimento
        {
            get => _tipoMovimento;
            set
            {
                _tipoMovimento = value;
                RaisePropertyChanged(() => TipoMovimento);
            }
        }

        TabelaPreco _tabelaPreco;
        public TabelaPreco TabelaPreco
        {
            get => _tabelaPreco;
            set
            {
                _tabelaPreco = value;
                RaisePropertyChanged(() => TabelaPreco);
            }
        }

        MvxObservableCollection<ItemPedido> _itemPedidoList;
        /// <summary>
        /// After Inicio this is the same collection as Pedido.ItemPedidoList.
        /// </summary>
        public MvxObservableCollection<ItemPedido> ItemPedidoList
        {
            get => _itemPedidoList;
            set => this.RaiseAndSetIfChanged(ref _itemPedidoList, value);
        }

        #endregion

        #endregion

        #region Ações

        #region Save

        /// <summary>
        /// A new command is built on each read, and it saves without finalizing.
        /// </summary>
        public MvxCommand Save => new MvxCommand(async () => await DoSave());

        /// <summary>
        /// The checks run in a fixed order: form rules, then customer, quantity and price rules,
        /// which may rewrite unit prices, then the discount ceiling. Any failure returns before
        /// anything is written. After saving, the screen always goes back to the list, carrying the
        /// exchange and purchase-order flags.
        /// </summary>
        async Task DoSave(bool finalizar=false)
        {
            if(!Validate())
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

            // A fiscal cancellation keeps its CanceladoFiscal state so Salvar takes the
            // cancellation branch. Any other finalizing save is marked AEmitir.
            if(finalizar && _pedido.Situacao != Situacao.CanceladoFiscal)
            {
                _pedido.Situacao = Situacao.AEmitir;
            }

            //se ainda não tem Guid do movimento, é gerado um novo
            if (string.IsNullOrWhiteSpace(_pedido.GuidMovel))
            {
                var g = Guid.NewGuid();
                _pedido.GuidMovel = g.ToString();
            }

            // Only a finalizing save asks Salvar to sync with the server.
            await Salvar(finalizar);

            await NavigationService.Navigate<PedidoNfeListViewModel, Pedido>(new Pedido
            {
                TrocaAtiva = _pedido.TrocaAtiva,
                OrdemCompraAtiva = _pedido.OrdemCompraAtiva
            });
        }

        /// <summary>
        /// Returns false after showing the first blocking problem. TipoVenda 0 blocks the sale.
        /// TipoVenda 1 only shows the customer's note and lets the save go on.
        /// </summary>
        async Task<bool> ValidacoesEspecificas()
        {
            if (SelectedPessoa != null)
            {
                if (SelectedPessoa.TipoVenda == 0)//Bloqueada
                {
                    _dialogService.Alert("A venda para esse cliente está bloqueada.", "Não permitido", "Ok");
                    return false;
                }
                else if (SelectedPessoa.TipoVenda == 1)//a vista
                {
                    if (!string.IsNullOrWhiteSpace(SelectedPessoa.Observacao))
                    {
                        _dialogService.Alert(SelectedPessoa.Observacao, "Cliente com observação", "Ok");
                    }
                }
            }

            if (ItemPedidoList != null)
            {
                #region Unidade fracionada

                // Quantidade % 1 is the fractional part, so 2.5 gives 0.5 and is rejected when the
                // product does not allow fractions, while 3.0 gives 0 and passes. Each item must
                // have its Produto loaded.
                var itensFrac = ItemPedidoList.Where(w => w.Quantidade % 1 != 0 && !w.Produto.FracionaUnidade).ToList();
                if (itensFrac.Count > 0)
                {
                    _dialogService.Alert("Alguns itens estão com quantidade fracionadas em unidades que não permitem, verifique." +
                        "\nCódigo(s) do(s) produto(s): " + string.Join(", ", itensFrac.Select(s => s.Produto.Codigo + " - " + s.Produto.SimboloUnidade)),
                        "Não permitido", "Ok");
                    return false;
                }

                #endregion

                #region Preço abaixo do mínimo/ preço máximo

                // Each item gets a reference price written into its product. It starts from the
                // price table when the order has one, is replaced by PrEspecial for TipoVenda 2
                // and by PrPromocao for TipoVenda 5 when those are nonzero, and falls back to
                // PrPraticado when nothing was defined.
                bool alterado = false;
                foreach (var item in ItemPedidoList)
                {
                    if (_pedido.TabelaPreco != null)
                    {
                        item.Produto.PrVendaPedidoDefinido = await DefinePrecoTabela(_pedido.TabelaPreco, item.Produto);
                    }

                    if (_pedido.Pessoa != null && _pedido.Pessoa.TipoVenda == 2 && item.Produto.PrEspecial != 0)
                    {
                        item.Produto.PrVendaPedidoDefinido = item.Produto.PrEspecial;
                    }

                    if (_pedido.Pessoa != null && _pedido.Pessoa.TipoVenda == 5 && item.Produto.PrPromocao != 0)
                    {
                        item.Produto.PrVendaPedidoDefinido = item.Produto.PrPromocao;
                    }

                    // With a reference of 10.00, a unit price of 12.00 is higher, 8.00 is lower
                    // and 10.00 is neither. A blocked direction puts the reference price back on
                    // the item and marks it as changed.
                    bool maior = item.PrUnitario > (item.Produto.PrVendaPedidoDefinido ?? item.Produto.PrPraticado);
                    bool menor = item.PrUnitario < (item.Produto.PrVendaPedidoDefinido ?? item.Produto.PrPraticado);

                    if (maior)
                    {
                        if (Vendedor?.BloqueiaPrecoMaior ?? false)
                        {
                            item.PrUnitario = item.Produto.PrVendaPedidoDefinido ?? item.Produto.PrPraticado;
                            alterado = true;
                        }
                    }

                    if (menor)
                    {
                        if (Vendedor?.BloqueiaPrecoMenor ?? false)
                        {
                            item.PrUnitario = item.Produto.PrVendaPedidoDefinido ?? item.Produto.PrPraticado;
                            alterado = true;
                        }
                    }
                }

                // The adjusted prices stay on the items, so a retry after this alert passes. The
                // message depends on which block flags the seller has, not on the direction that
                // triggered it; when both are set, the higher-price message is shown.
                if (alterado)
                {
                    if (Vendedor?.BloqueiaPrecoMaior ?? false)
                    {
                        _dialogService.Alert("Não é possível aplicar um preço unitário maior que o praticado. Um ou mais itens tiveram os seus preços ajustados, verifique.", "Não permitido", "OK");
                        return false;
                    }
                }
                if (alterado)
                {
                    if (Vendedor?.BloqueiaPrecoMenor ?? false)
                    {
                        _dialogService.Alert("Não é possível aplicar um preço unitário menor que o praticado. Um ou mais itens tiveram os seus preços ajustados, verifique.", "Não permitido", "OK");
                        return false;
                    }
                }

                #endregion
            }

            return true;
        }

        /// <summary>
        /// Copies the selections into the order, writes the order and then every item, and only
        /// when asked, and for web order types, sends it to the server. The payment condition code
        /// comes from CdCondicaoPagamentoExterno, the customer and price table from their internal
        /// codes, and the movement type from CdTipoMovimento; a missing selection becomes 0.
        /// </summary>
        async Task Salvar(bool sincronizar=false)
        {
            if (Global.CdVendedor == 0)
            {
                _dialogService.Alert("É necessário estar logado com um usuário diferente de 0.", "Vendedor inválido", "OK");
                return;
            }
            Pedido pedidoTela = _pedido;
            pedidoTela.CondicaoPagamento = SelectedCondicao;
            pedidoTela.CdCondicaoPagamento = pedidoTela?.CondicaoPagamento?.CdCondicaoPagamentoExterno ?? 0; 
            pedidoTela.TipoMovimento = SelectedTipoMovimento;
            pedidoTela.CdTipoMovimento = pedidoTela?.TipoMovimento?.CdTipoMovimento ?? 0;
            pedidoTela.Pessoa = SelectedPessoa;
            pedidoTela.CdPessoa = pedidoTela?.Pessoa?.CdPessoaInterno ?? 0;
            pedidoTela.TabelaPreco = SelectedTabelaPreco;
            pedidoTela.CdTabelaPreco = pedidoTela?.TabelaPreco?.CdTabelaPrecoInterno ?? 0;
            pedidoTela.Nfe = true;

            int cdPedido = 0;

            // CdPedidoInterno 0 means the order has never been stored. On update, the date is set
            // to today if unset or cut down to its date part.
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

            // The key is read after the insert or update and stamped onto every item, so items
            // added before the first save are linked too.
            cdPedido = pedidoTela.CdPedidoInterno;

            foreach (var item in ItemPedidoList)
            {
                item.CdPedido = cdPedido;
                item.Pedido = pedidoTela;
                // The same 0-key rule chooses between inserting and updating each item.
                if (item.CdItemPedidoInterno == 0)
                {
                    await _dataServiceItem.Insert(item);
                }
                else
                {
                    await _dataServiceItem.Update(item);
                }
            }

            //chama o retorno de emissão na integração
            if (sincronizar && Global.TipoPedido == TipoPedido.Web)
            {
                string res = null;
                // Both branches send the current items and the external codes of the customer and
                // carrier. Before a cancellation, Arquivo and XmlEmissao are cleared.
                if (pedidoTela.Situacao == Situacao.CanceladoFiscal)
                {
                    pedidoTela.ItemPedidoList = ItemPedidoList;
                    pedidoTela.CdPessoaExterno = pedidoTela.Pessoa?.CdPessoaExterno ?? 0;
                    pedidoTela.CdTransportadoraExterno = pedidoTela.Transportadora?.CdPessoaExterno ?? 0;
                    pedidoTela.Arquivo = null;
                    pedidoTela.XmlEmissao = null;

                    var p = _userDialogs.Loading("Cancelando...");
                    p.Show();
                    res = await _fetchDataService.SincronizarCancelamento(pedidoTela, _dataServiceFactory, _fileService);
                    p.Hide();
                }
                else
                {
                    pedidoTela.ItemPedidoList = ItemPedidoList;
                    pedidoTela.CdPessoaExterno = pedidoTela.Pessoa?.CdPessoaExterno ?? 0;
                    pedidoTela.CdTransportadoraExterno = pedidoTela.Transportadora?.CdPessoaExterno ?? 0;

                    var p = _userDialogs.Loading("Emitindo...");
                    p.Show();
                    res = await _fetchDataService.SincronizarMovimento(pedidoTela, _dataServiceFactory, _fileService, true);
                    p.Hide();
                }

                // The sync call receives this same order object, so the flag is worked out again
                // from its state afterwards.
                Finalizado = pedidoTela.Situacao == Situacao.Finalizado || pedidoTela.Situacao == Situacao.Emitido;
                RetornoEmissao(res, pedidoTela, false);
            }
        }

        /// <summary>
        /// The argument from the reversal screen is not read. The customer's CPF is used as the
        /// document, or the CNPJ when the CPF is blank, and the server's response is shown as it
        /// is.
        /// </summary>
        async Task DoCallbackEstorno(TipoMovimento v)
        {
            //Retira máscara do documento
            Pedido.DocumentoEmissao = (Pedido?.Pessoa?.Cpf ?? string.Empty);
            if (string.IsNullOrWhiteSpace(_pedido.DocumentoEmissao))
            {
                Pedido.DocumentoEmissao = (Pedido?.Pessoa?.Cnpj ?? string.Empty);
            }

            var p = _userDialogs.Loading("Estornando...");
            p.Show();
            var response = await _fetchDataService.SincronizarEstorno(Pedido, _dataServiceFactory, _fileService);
            p.Hide();

            Finalizado = Pedido.Situacao == Situacao.Finalizado || Pedido.Situacao == Situacao.Emitido;
            _dialogService.Alert(response, "Retorno Estorno", "OK");
        }

        /// <summary>
        /// An empty response shows nothing. For an emitted or finished order, a DescricaoEvento
        /// containing "501" opens the reversal screen with DoCallbackEstorno as its callback and
        /// skips the result alert. Any other state gets a plain alert.
        /// </summary>
        void RetornoEmissao(string res,Pedido pedidoTela, bool isEmail)
        {
            if (string.IsNullOrEmpty(res))
            {
                return;
            }
            if (pedidoTela.Situacao == Situacao.Emitido || pedidoTela.Situacao == Situacao.Finalizado)
            {
                //Exibe solução de estorno
                if (Pedido.DescricaoEvento?.Contains("501") ?? false)
                {
                    NavigationService.Navigate<EstornoViewModel, TipoMovimento>(new TipoMovimento
                    {
                        CallbackEstorno = async v =>
                        {
                            await DoCallbackEstorno(v);
                        }
                    });
                    return;
                }

                // The e-mail flow skips the result alert and goes straight to the mail dialog,
                // pre-filled with the customer's address. The normal flow shows the result with an
                // extra e-mail button that opens the same dialog.
                if (isEmail)
                {
                    _dialogService.AlertEmail(Pedido?.Pessoa?.Email, async (p, a, c) =>
                    {
                        await EnviaEmail(p, a, c);
                    });

                }
                else
                {
                    _dialogService.Alert(res, "Retorno Emissão", "Ok", "Enviar e-mail", null, (o) =>
                    {
                        _dialogService.AlertEmail(Pedido?.Pessoa?.Email, async (p, a, c) =>
                        {
                            await EnviaEmail(p, a, c);
                        });

                    });
                }
            }
            else
            {
                _dialogService.Alert(res, "Retorno Emissão", "OK");
            }
        }

        #endregion

        #region Delete
        public MvxCommand Delete => new MvxCommand(DoDelete);

        /// <summary>
        /// Emitted, finished and fiscally cancelled orders cannot be deleted. Any other order is
        /// deleted only after the user confirms.
        /// </summary>
        void DoDelete()
        {
            if(_pedido.Situacao == Situacao.Emitido || _pedido.Situacao == Situacao.Finalizado || _pedido.Situacao == Situacao.CanceladoFiscal)
            {
                _dialogService.Alert("Não é possível excluir movimentos emitidos ou cancelados.",
                    "Não permitido", "Ok");
                return;
            }
            _dialogService.Alert("A ação não poderá ser cancelada.", "Deseja excluir o movimento?", "Sim", "Não", ExcluirPedido);
        }

        /// <summary>
        /// DeletarWeb is set before syncing. An order stored locally that also has a server code is
        /// sent to the server first, and a non-empty response keeps the local row. An order never
        /// stored locally only leads back to the list.
        /// </summary>
        private async void ExcluirPedido(object obj)
        {       
            Pedido pedidoTela = _pedido;
            pedidoTela.DeletarWeb = true;
            
            if (pedidoTela.CdPedidoInterno > 0)
            {
                if (_pedido.CdPedidoExterno > 0)
                {
                    //Exclui o pedido no servidor
                    var p = _userDialogs.Loading("Excluindo...");
                    p.Show();
                    var res = await _fetchDataService.SincronizarMovimento(pedidoTela, _dataServiceFactory, _fileService, true);
                    p.Hide();

                    if (!string.IsNullOrEmpty(res))
                    {
                        _dialogService.Alert(res, "Não foi possível excluir", "Ok");
                        return;
                    }
                }

                await _dataService.Delete(pedidoTela);
            }

            await NavigationService.Navigate<PedidoNfeListViewModel, Pedido>(new Pedido
            {
                TrocaAtiva = _pedido.TrocaAtiva,
                OrdemCompraAtiva = _pedido.OrdemCompraAtiva
            });
        }

        #endregion

        #region Reimprimir

        public MvxCommand Reimprimir => new MvxCommand(async () => await DoReimprimir());

        /// <summary>
        /// Sends the order again with the current items and external codes. For e-mail, the last
        /// argument is false and RetornoEmissao opens the mail dialog instead of the result alert.
        /// </summary>
        async Task DoReimprimir(bool isEmail=false)
        {
            _pedido.ItemPedidoList = ItemPedidoList;
            _pedido.CdPessoaExterno = _pedido.Pessoa?.CdPessoaExterno ?? 0; 
            _pedido.CdTransportadoraExterno = _pedido.Transportadora?.CdPessoaExterno ?? 0;

            var p = _userDialogs.Loading(isEmail ? "Aguarde..." : "Reimprimindo...");
            p.Show();
            var res = await _fetchDataService.SincronizarMovimento(_pedido, _dataServiceFactory, _fileService, !isEmail);
            p.Hide();
            RetornoEmissao(res, _pedido, isEmail);
        }

        #endregion

        #region Finaliza

        public MvxCommand Finaliza => new MvxCommand(DoFinaliza);

        /// <summary>
        /// Blocks finalizing when there are no items, when any item has quantity 0, or when the
        /// order total is negative.
        /// </summary>
        private bool ValidaPedido(bool pdf = false)
        {
            if (ItemPedidoList == null || ItemPedidoList.Count == 0)
            {
                _dialogService.Alert("Não é possível finalizar um movimento sem itens.",
                    "Não permitido", "Ok");
                return false;
            }

            if (ItemPedidoList.Any(a => a.Quantidade == 0))
            {
                _dialogService.Alert("Não é possível finalizar um movimento contendo itens com 0 de quantidade, remova-os ou ajuste a quantidade.",
                    "Não permitido", "Ok");
                return false;
            }

            if(Pedido.ValorPedido < 0)
            {
                _dialogService.Alert("Não é possível finalizar um movimento contendo valor negativo, verifique o desconto.",
                    "Não permitido", "Ok");
                return false;
            }

            return true;
        }

        /// <summary>
        /// States outside Aberto, AEntregar, Emitido, AEmitir and CanceladoFiscal only return to
        /// the list. Emitted or already cancelled orders are offered fiscal cancellation, and the
        /// others are offered emission; both need confirmation.
        /// </summary>
        private void DoFinaliza()
        {
            if (_pedido.Situacao != Situacao.Aberto && Pedido.Situacao != Situacao.AEntregar && Pedido.Situacao != Situacao.Emitido
                && Pedido.Situacao != Situacao.AEmitir && Pedido.Situacao != Situacao.CanceladoFiscal)
            {
                _ = NavigationService.Navigate<PedidoNfeListViewModel, Pedido>(new Pedido
                {
                    TrocaAtiva = _pedido.TrocaAtiva,
                    OrdemCompraAtiva = _pedido.OrdemCompraAtiva
                });
                return;
            }

            if (!ValidaPedido())
            {
                return;
            }

            if(_pedido.Situacao == Situacao.Emitido || _pedido.Situacao == Situacao.CanceladoFiscal)
            {
                _dialogService.Alert("O movimento será cancelado fiscalmente.", "Deseja cancelar o movimento?", "Sim", "Não", CancelarPedido);
            }
            else
            {
                _dialogService.Alert("Não será possível editar o conteúdo do movimento após a emissão.", "Deseja emitir o movimento?", "Sim", "Não", FinalizarPedido);
            }
        }

        /// <summary>
        /// The state is set before DoSave so that DoSave keeps it and Salvar picks the cancellation
        /// call.
        /// </summary>
        private async void CancelarPedido(object obj)
        {
            _pedido.Situacao = Situacao.CanceladoFiscal;
            await DoSave(true);
        }

        /// <summary>
        /// Fills DocumentoEmissao with the CPF, or the CNPJ when the CPF is blank, before the
        /// finalizing save marks the order AEmitir.
        /// </summary>
        private async void FinalizarPedido(object obj)
        {
            //Retira máscara do documento
            _pedido.DocumentoEmissao = (_pedido?.Pessoa?.Cpf ?? string.Empty);
            if (string.IsNullOrWhiteSpace(_pedido.DocumentoEmissao))
            {
                _pedido.DocumentoEmissao = (_pedido?.Pessoa?.Cnpj ?? string.Empty);
            }
            await DoSave(true);
        }

        #endregion

        #region Validate

        private ObservableDictionary<string, string> _errors;

        public ObservableDictionary<string, string> Errors
        {
            get { return _errors; }
            set
            {
                _errors = value;
                RaisePropertyChanged(() => Errors);
            }
        }

        /// <summary>
        /// Rebuilds the rules on each call and replaces Errors with the result. The payment
        /// condition is required only when the order is already AEmitir, and DoSave runs this check
        /// before it sets that state. The add-item flows pass false, so a negative total does not
        /// stop adding items.
        /// </summary>
        bool Validate(bool validarDesconto=true)
        {
            var validate = new ValidationHelper();

            if (_pedido.Situacao == Situacao.AEmitir)
            {
                validate.AddRule(() => Pedido.CondicaoPagamento, () =>
                {
                    return RuleResult.Assert(SelectedCondicao != null, "Condição de Pagamento é obrigatória.");
                });
            }

            validate.AddRule(() => Pedido.TipoMovimento, () =>
            {
                return RuleResult.Assert(SelectedTipoMovimento != null, "Tipo de movimento é obrigatório.");
            });

            validate.AddRule(() => Pedido.Pessoa, () =>
            {
                return RuleResult.Assert(SelectedPessoa != null, "Destinatário é obrigatório.");
            });

            if(validarDesconto)
            {
                validate.AddRule("ValorDesconto", () =>
                {
                    return RuleResult.Assert(Pedido.ValorPedido >= 0, "Movimento com valor negativo, verifique o desconto.");
                });
            }

            ValidationResult result = validate.ValidateAll();

            //add Observable error dictionary as a source for your bindings
            Errors = result.AsObservableDictionary();

            return result.IsValid;
        }

        #endregion

        #region Comandos Mennu Edit Custom

        public IMvxCommand ExibeAdicaoProduto => new MvxCommand(async () => await DoExibeAdicaoProduto());

        /// <summary>
        /// Only open orders may gain items, and they must pass the form and specific checks first.
        /// The search flags and the discount string are set on the order that is passed to the
        /// product screen, and Inicio reads them back.
        /// </summary>
        public async Task DoExibeAdicaoProduto()
        {
            if (Pedido == null || Pedido.Situacao != Situacao.Aberto)
            {            
                _dialogService.Alert($"Não é possível adicionar itens em um movimento '{Pedido?.SituacaoExtenso ?? "Indefinido"}'. Apenas movimentos 'Abertos' podem ser alterados.",
                    "Não permitido", "OK");
                return;
            }

            if (!Validate(false))
            {
                return;
            }
            
            if(!await ValidacoesEspecificas())
            {
                return;
            }

            Pedido.ModoPesquisaNfe = true;
            Pedido.ModoPesquisa = true;
            Pedido.ValorDescontoString = Pedido.ValorDesconto.ToString();
            await NavigationService.Navigate<ProdutoListaAdicaoViewModel, Pedido>(_pedido);
        }

        public IMvxCommand ExibeLeitorBarras => new MvxCommand(async () => await DoExibeLeitorBarras());

        public async Task DoExibeLeitorBarras()
        {
            if (Pedido == null || Pedido.Situacao != Situacao.Aberto)
            {
                _dialogService.Alert($"Não é possível adicionar itens em um movimento '{Pedido?.SituacaoExtenso ?? "Indefinido"}'. Apenas movimentos 'Abertos' podem ser alterados.",
                    "Não permitido", "OK");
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

            // The scanner gets a Produto that carries the callback, which returns the scanned
            // product to DoCallbackLeitorBarras.
            await NavigationService.Navigate<LeitorBarrasViewModel, Produto>(new Produto
            {
                CallbackLeitorBarras = async p =>
                {
                    await DoCallbackLeitorBarras(p);
                },
                OrdemCompra=false
            });
        }

        /// <summary>
        /// A null product is ignored. A quantity of 0, a fraction such as 1.5 on a product that
        /// does not allow fractions, and a price of 0 or less are rejected. When the seller may
        /// edit prices, the message also tells them to change the price first.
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

                if (!produto.FracionaUnidade && produto.QuantidadePedido % 1 != 0)
                {
                    _dialogService.Alert("A quantidade não pode ser fracionada para este produto.", "Quantidade inválida", "OK");
                    return;
                }

                if ((produto.PrVendaPedidoAdicao ?? 0) <= 0)
                {
                    string msg = "O preço do produto deve ser maior que 0 para adicionar.";
                    if (!Vendedor.BloqueiaPreco)
                    {
                        msg += " Altere o preço antes de adicionar";
                    }
                    _dialogService.Alert(msg, "Não permitido", "Ok");
                    return;
                }

                try
                {
                    // The new item uses the price from the add screen, no percentage discount, and
                    // a balance equal to the quantity.
                    ItemPedido itemPedido = new ItemPedido
                    {
                        CdProduto = produto.CdProdutoExterno,
                        Produto = produto,
                        PrUnitario = produto.PrVendaPedidoAdicao ?? 0,
                        PercDesconto = 0,
                        Quantidade = produto.QuantidadePedido,
                        Saldo = produto.QuantidadePedido,
                        Observacao = produto.ObservacaoItemAdicao,
                        CdFuncionario = Vendedor.CdFuncionario
                    };
                    // An unsaved order gives CdPedido 0 here; Salvar later stamps the real key on
                    // every item.
                    itemPedido.CdPedido = _pedido.CdPedidoInterno;
                    if (_pedido.CdPedidoInterno > 0)
                    {
                        //busca o pedido para pegar o código externo deste caso ainda não tenha
                        var pedServ = await _dataService.Get(_pedido.CdPedidoInterno);
                        if (pedServ.CdPedidoExterno > 0)
                        {
                            _pedido.CdPedidoExterno = pedServ.CdPedidoExterno;
                        }
                    }
                        

                    // Global.ItensPedido receives a copy of the list, not the list itself.
                    _pedido.ItemPedidoList.Add(itemPedido);
                    Global.ItensPedido = _pedido.ItemPedidoList.ToList();
                    _pedido.RaiseAllPropertiesChanged();

                    //Popula o produto
                    foreach (var item in _pedido.ItemPedidoList)
                    {
                        if (item.CdProduto > 0)
                        {
                            var prod = await _dataServiceProduto.Get(item.CdProduto);
                            item.Produto = prod;
                        }
                    }

                    // Saved without sync. The item list view model is then loaded again with the
                    // same order and list.
                    await Salvar();
                    _itensPedidoNfeViewModel?.Inicio(_pedido, _pedido.ItemPedidoList);
                }
                catch (Exception e)
                {
                    _dialogService.Alert(e.Message, "Problemas ao salvar o item", "OK");
                    return;
                }
            }
        }

        /// <summary>
        /// Goes through the reprint path, so the document is produced again before the mail dialog
        /// opens.
        /// </summary>
        public MvxCommand EnviarEmail => new MvxCommand(async () => await DoReimprimir(true));

        /// <summary>
        /// Sends the order's Arquivo. A blank response means success, and any other text is shown
        /// as the error.
        /// </summary>
        private async Task EnviaEmail(string para, string assunto, string corpo)
        {
            var p = _userDialogs.Loading("Enviando");
            p.Show();

            var res = await _montaDocumentoService.EnviaEmail(_pedido.Arquivo, _dataServiceFactory, _pedido, para, assunto, corpo, false, true);
            p.Hide();

            if (string.IsNullOrWhiteSpace(res))
            {
                _dialogService.Alert("E-mail enviado com sucesso", "Enviado", "Ok");
            }
            else
            {
                _dialogService.Alert(res, "Não enviado", "Ok");
            }
        }

        public IMvxCommand ExibeSelecaoCondicao => new MvxCommand<EventArgs>(DoExibeSelecaoCondicao);

        /// <summary>
        /// Setting Handled to true stops the field's own handling when the order is missing or not
        /// open. Otherwise the order is passed to the picker with its search flags and discount
        /// string set, and Inicio reads them back when it runs again.
        /// </summary>
        public void DoExibeSelecaoCondicao(EventArgs e)
        {
            if (_pedido == null || Pedido.Situacao != Situacao.Aberto)
            {
                e.Handled = true;
                return;
            }

            e.Handled = false;
            Pedido.ModoPesquisa = true;
            Pedido.ModoPesquisaNfe = true;
            Pedido.ValorDescontoString = Pedido.ValorDesconto.ToString();
            NavigationService.Navigate<CondicaoListViewModel, Pedido>(Pedido);
        }

        public IMvxCommand ExibeInscricaoEstadual => new MvxCommand<EventArgs>(DoExibeInscricaoEstadual);

        public void DoExibeInscricaoEstadual(EventArgs e)
        {
            if (_pedido == null || Pedido.Situacao != Situacao.Aberto)
            {
                e.Handled = true;
                return;
            }

            e.Handled = false;
            Pedido.ModoPesquisa = true;
            Pedido.ModoPesquisaNfe = true;
            Pedido.ValorDescontoString = Pedido.ValorDesconto.ToString();
            NavigationService.Navigate<InscricaoEstadualListViewModel, Pedido>(Pedido);
        }

        public IMvxCommand ExibeSelecaoTipoMovimento => new MvxCommand<EventArgs>(DoExibeSelecaoTipoMovimento);

        public void DoExibeSelecaoTipoMovimento(EventArgs e)
        {
            if (_pedido == null || Pedido.Situacao != Situacao.Aberto)
            {
                e.Handled = true;
                return;
            }

            e.Handled = false;
            Pedido.ModoPesquisa = true;
            Pedido.ModoPesquisaNfe = true;
            Pedido.ValorDescontoString = Pedido.ValorDesconto.ToString();
            NavigationService.Navigate<TipoMovimentoListViewModel, Pedido>(Pedido);
        }

        public IMvxCommand ExibeAdicaoPessoa => new MvxCommand<EventArgs>(DoExibeAdicaoPessoa);

        public void DoExibeAdicaoPessoa(EventArgs e)
        {
            // This picker also needs a touch-down event, so other touch phases are only marked as
            // handled.
            if (!e.TouchDown || Pedido == null || Pedido.Situacao != Situacao.Aberto)
            {
                e.Handled = true;
                return;
            }

            e.Handled = false;
            Pedido.TipoBusca = "CF";
            Pedido.ModoPesquisa = true;
            Pedido.ModoPesquisaNfe = true;
            Pedido.ValorDescontoString = Pedido.ValorDesconto.ToString();
            NavigationService.Navigate<PessoaListViewModel, Pedido>(Pedido);
        }

        public IMvxCommand TouchDesconto => new MvxCommand<EventArgs>(DoTouchDesconto);
        
        public void DoTouchDesconto(EventArgs e)
        {
            // Handled is set to true, which blocks the discount field, for any order that is not
            // open.
            e.Handled = Pedido.Situacao != Situacao.Aberto;
        }

        public override async Task<bool> PermiteSair()
        {
            // Returns true only when the user picks "Sim".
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
            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", "Deseja voltar para a lista de movimentos?", "Sim", "Não", VoltarParaLista);
        }

        /// <summary>
        /// Sets Global.OrigemPedido and sends the list's date range and customer search text back
        /// with the flags, so the list can reapply its filters.
        /// </summary>
        private void VoltarParaLista(object obj)
        {
            Global.OrigemPedido = true;
            //Volta para listagem de movimentos
            NavigationService.Navigate<PedidoNfeListViewModel, Pedido>(new Pedido
            {
                TrocaAtiva = _pedido.TrocaAtiva,
                OrdemCompraAtiva = _pedido.OrdemCompraAtiva,
                DataInicioString = _pedido.DataInicioString,
                DataFimString = _pedido.DataFimString,
                DescricaoPesquisaPessoa = _pedido.DescricaoPesquisaPessoa
            });
        }

        #endregion
        
        /// <summary>
        /// Exactly one argument must be null, and that is the value returned. With the total
        /// missing, (null, 90, 10) gives 90 * 100 / 10 = 900. A zero percentage or total in a
        /// divisor throws DivideByZeroException.
        /// </summary>
        public static decimal RegraDeTres(decimal? total, decimal? variavel, decimal? percentual)
        {
            // Each null adds 1. Any count other than 1, including no nulls, throws.
            if ((total == null ? 1 : 0) + (variavel == null ? 1 : 0) + (percentual == null ? 1 : 0) != 1) throw new ArgumentException("Apenas 1 parâmetro pode ser nulo/vazio");

            if (total == null && percentual != null && variavel != null)
            {
                return variavel.Value * 100 / percentual.Value;
            }
            else if (percentual == null && total != null && variavel != null)
            {
                // RegraDeTres(900, 90M, null) -> 10
                return variavel.Value * 100 / total.Value;
            }
            else if (variavel == null && total != null && percentual != null)
            {
                // RegraDeTres(900, null, 10M) -> 90
                return (percentual.Value * total.Value) / 100;
            }
            else
            {
                // nunca deveria chegar aqui pois a validação lá no começo
                return 0M;
            }
        }

        /// <summary>
        /// Reads the index for the table and the product's group. With no matching row, it uses the
        /// index of the table passed in. The price is PrVenda times the index, rounded to two
        /// places with ties to even: 10.125 becomes 10.12 and 10.135 becomes 10.14.
        /// </summary>
        private async Task<decimal> DefinePrecoTabela(TabelaPreco tabelaPreco, Produto produto)
        {
            var tabela = await _dataService.Query<TabelaPreco>(
                @"SELECT IndicePrecoProduto FROM TabelaPreco 
                WHERE CdTabelaPreco = ? AND CdGrupoProduto = ?", tabelaPreco.CdTabelaPreco, produto.CdGrupo);

            decimal preco = produto.PrVenda * (tabela?.FirstOrDefault() ?? tabelaPreco).IndicePrecoProduto;

            return decimal.Round(preco, 2, MidpointRounding.ToEven);
        }


        #endregion

    }
}
