/*
 * Hosts the order screen as a pager of four child view models, which the constructor creates with
 * the same services while showing a loading dialog. Prepare resolves the order, loading it and its
 * items from storage unless it is new or in search mode. It attaches each item's Produto and keeps
 * Global.ItensPedido as a copy of the items between visits. Each child's Inicio is then started
 * with the same item list, and only the first is awaited. The back and exit prompts use the Troca
 * and OrdemCompra flags copied during Prepare. PedidoTabsViewModel builds three of the same child
 * types through the IoC container instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class PedidoPagerViewModel : BaseViewModel<Pedido>
    {
        private IDataServiceFactory _dataServiceFactory;
        private IDialogService _dialogService;
        private IUserDialogs _userDialogs;
        private IMontaDocumentoService _montaDocumentoService;
        private IFetchDataService _fetchDataService;
        private IFileService _fileService;
        private MvxObservableCollection<ItemPedido> _itensPedidoList;
        private Pedido _pedido;
        public bool Troca { get; set; }
        public bool OrdemCompra { get; set; }
        public bool ExibirProdutosSugeridos { get; set; }
        public Pedido Pedido
        {
            get => _pedido;
            set
            {
                _pedido = value;
                RaisePropertyChanged(() => Pedido);
            }
        }

        /// <summary>
        /// With no order yet, the status falls back to "Orçamento Aberto" for an exchange when
        /// Global.ExibeOrcamento is set, and to "Pedido Aberto" otherwise.
        /// </summary>
        public string SituacaoPedidoExtenso =>
            Pedido?.SituacaoPedidoExtenso ?? (Troca && Global.ExibeOrcamento ? "Orçamento Aberto" : "Pedido Aberto");


        public PedidoPagerViewModel(IDataServiceFactory dataServiceFactory,
                                    IDialogService dialogService,
                                    IUserDialogs userDialogs,
                                    IMontaDocumentoService montaDocumentoService,
                                    IMvxNavigationService navigationService,
                                    IFetchDataService fetchDataService,
                                    IFileService fileService) : base(navigationService)
        {
            _dataServiceFactory = dataServiceFactory;
            _dialogService = dialogService;
            _userDialogs = userDialogs;
            _montaDocumentoService = montaDocumentoService;
            _fetchDataService = fetchDataService;
            _fileService = fileService;

            // ItensPedidoViewModel.Inicio, which receives this same IUserDialogs, calls
            // Loading().Hide() in its finally block.
            _userDialogs.Loading("Aguarde, carregando!");

            // All four children share the services and navigation service given here. First is
            // marked IsWeb when Global.TipoPedido is Web.
            if (First == null)
            {
                First = new PedidoViewModel(_dataServiceFactory,
                                            _dialogService,
                                            _userDialogs,
                                            _montaDocumentoService,
                                            NavigationService,
                                            _fetchDataService,
                                            _fileService)
                {
                    IsWeb = Global.TipoPedido == TipoPedido.Web
                };
            }

            if (Second == null)
            {
                Second = new ItensPedidoViewModel(_dataServiceFactory,
                                                  _dialogService,
                                                  _userDialogs,
                                                  NavigationService);
            }

            if (Third == null)
            {
                Third = new UltimoPedidoViewModel(_dataServiceFactory,
                                                  _dialogService,
                                                  _userDialogs,
                                                  NavigationService);
            }

            if (Fourth == null)
            {
                Fourth = new ProdutoSugeridoViewModel(_dataServiceFactory,
                                                      _dialogService,
                                                      _userDialogs,
                                                      NavigationService);
            }
        }

        /// <summary>
        /// The argument must not be null, because its flags are read unguarded below. Being async
        /// void, the method returns to the framework at the first await while loading continues.
        /// </summary>
        public override async void Prepare(Pedido pedido)
        {
            // The cached items are cleared only when a different order replaces one already held;
            // on the first call Pedido is null and the cache is kept.
            if (Pedido != null && pedido != null && pedido.CdPedidoInterno != Pedido.CdPedidoInterno)
            {
                Global.ItensPedido = null;
            }

            pedido.Troca = pedido.TrocaAtiva;
            pedido.OrdemCompra = pedido.OrdemCompraAtiva;
            Pedido = pedido;
            Troca = pedido.TrocaAtiva;
            OrdemCompra = pedido.OrdemCompraAtiva;
            ExibirProdutosSugeridos = Global.ExibirProdutoSugerido;

            try
            {
                var dataService = _dataServiceFactory.CreateFactory<Pedido>();
                var dsItemPedido = _dataServiceFactory.CreateFactory<ItemPedido>();

                // Only saved orders outside search mode are reloaded. The stored record replaces
                // Pedido, so the search-screen fields are copied back onto it.
                if (Pedido.CdPedidoInterno > 0 && !pedido.ModoPesquisa)
                {
                    Pedido = await dataService.Get(pedido.CdPedidoInterno);
                    // Restaura Propriedades que vieram da Tela da pesquisa
                    Pedido.TrocaAtiva = pedido.TrocaAtiva;
                    Pedido.OrdemCompraAtiva = pedido.OrdemCompraAtiva;
                    Pedido.DataInicioString = pedido.DataInicioString;
                    Pedido.DataFimString = pedido.DataFimString;
                    Pedido.DescricaoPesquisaPessoa = pedido.DescricaoPesquisaPessoa;

                    // Items are selected by CdPedido equal to the order's internal id.
                    var listItens = await dsItemPedido.Get<ItemPedido>(i => i.CdPedido == Pedido.CdPedidoInterno);

                    _itensPedidoList = new MvxObservableCollection<ItemPedido>(listItens);
                }
                else
                {
                    _itensPedidoList = new MvxObservableCollection<ItemPedido>();
                }
            }
            catch (Exception)
            {
                // On any load failure, the screen continues with an empty order that keeps the
                // mode flags and filters, and with no items.
                Pedido = new Pedido()
                {
                    TrocaAtiva = pedido.TrocaAtiva,
                    OrdemCompraAtiva = pedido.OrdemCompraAtiva,
                    DataInicioString = pedido.DataInicioString,
                    DataFimString = pedido.DataFimString,
                    DescricaoPesquisaPessoa = pedido.DescricaoPesquisaPessoa,
                };
                _itensPedidoList = new MvxObservableCollection<ItemPedido>();
            }

            var dataServiceProduto = _dataServiceFactory.CreateFactory<Produto>();
            foreach (var item in _itensPedidoList)
            {
                // Only items with a positive CdProduto get their Produto loaded.
                // ItensPedidoViewModel.Inicio reads item.Produto for every item.
                if (item.CdProduto > 0)
                {
                    var p = await dataServiceProduto.Get(item.CdProduto);
                    item.Produto = p;
                }
            }

            // Pedido receives the list built above before the cache check below, which may switch
            // _itensPedidoList to another list.
            Pedido.ItemPedidoList = _itensPedidoList;

            // In search mode, a non-empty cache replaces the item list passed to the children.
            // Otherwise a saved order refreshes the cache with a copy of its items.
            if (Global.ItensPedido != null && Global.ItensPedido.Count > 0 && pedido.ModoPesquisa)
            {
                _itensPedidoList = new MvxObservableCollection<ItemPedido>(Global.ItensPedido);
                pedido.ItemPedidoList = _itensPedidoList;
            }
            else if (pedido.CdPedidoInterno > 0)
            {
                pedido.ItemPedidoList = _itensPedidoList;
                Global.ItensPedido = _itensPedidoList.ToList();
            }

            // First is awaited, so it finishes before Second starts. Second, Third and Fourth are
            // not awaited. Third and Fourth receive ItemUltimoPedidoList together with First and
            // Second.
            await First.Inicio(Pedido, _itensPedidoList);
            Second.Inicio(Pedido, _itensPedidoList);
            Third.Inicio(Pedido, Pedido.ItemUltimoPedidoList, First, Second);
            Fourth.Inicio(Pedido, Pedido.ItemUltimoPedidoList, First, Second);
            // The status text is raised again because Pedido may have been replaced by the stored
            // record.
            RaisePropertyChanged(() => SituacaoPedidoExtenso);
            base.Prepare(pedido);

        }

        public override void VoltarPressionado()
        {
            var txt = Troca && Global.ExibeOrcamento ? "orçamento" : "pedido";
            if (Troca && !Global.ExibeOrcamento)
            {
                txt = "troca";
            }

            if (OrdemCompra)
            {
                txt = "ordens de compra";
            }

            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.",
                                 $"Deseja voltar para a lista de {txt}s?",
                                 "Sim",
                                 "Não",
                                 VoltarParaLista);
        }
        /// <summary>
        /// An active purchase order overrides the exchange wording, so the title reads "Deseja sair
        /// da ordem de compra?" even when Troca is also set.
        /// </summary>
        public override async Task<bool> PermiteSair()
        {
            var txt = "do pedido";
            if (Troca)
            {
                txt = "da troca";
            }

            if (OrdemCompra)
            {
                txt = "da ordem de compra";
            }



            return await _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                CancelText = "Não",
                OkText = "Sim",
                Message = "Quaisquer alterações não salvas serão perdidas.",
                Title = $"Deseja sair {txt}?"
            });
        }

        /// <summary>
        /// The flags come from the values copied in Prepare, and the dates and person filter come
        /// from the current Pedido.
        /// </summary>
        private void VoltarParaLista(object obj)
        {
            Global.OrigemPedido = true;
            NavigationService.Navigate<PedidoListViewModel, Pedido>(new Pedido
            {
                TrocaAtiva = Troca,
                OrdemCompraAtiva = OrdemCompra,
                DataInicioString = Pedido.DataInicioString,
                DataFimString = Pedido.DataFimString,
                DescricaoPesquisaPessoa = _pedido.DescricaoPesquisaPessoa,
            });
        }


        /// <summary>
        /// Each read builds a new command, which forwards to First.
        /// </summary>
        public IMvxCommand ExibeAdicaoProduto
        {
            get
            {
                return new MvxCommand(this.DoExibeAdicaoProduto);
            }
        }

        public void DoExibeAdicaoProduto()
        {
            if(First != null)
                First.DoExibeAdicaoProduto();
        }


        public PedidoViewModel First { get; private set; }
        public ItensPedidoViewModel Second { get; private set; }
        public UltimoPedidoViewModel Third { get; set; }
        public ProdutoSugeridoViewModel Fourth { get; set; }
    }

    /// <summary>
    /// Builds three children through the IoC container and exposes them only as
    /// BaseViewModel&lt;Pedido&gt;.
    /// </summary>
    public class PedidoTabsViewModel : BaseViewModel
    {
        public PedidoTabsViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
            Vm1 = Mvx.IoCConstruct<PedidoViewModel>();
            Vm2 = Mvx.IoCConstruct<ItensPedidoViewModel>();
            Vm3 = Mvx.IoCConstruct<UltimoPedidoViewModel>();
        }

        public BaseViewModel<Pedido> Vm1 { get; set; }

        public BaseViewModel<Pedido> Vm2 { get; set; }

        public BaseViewModel<Pedido> Vm3 { get; set; }

    }
}
