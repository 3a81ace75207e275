/*
 * Hosts an order screen as two pages: First, a PedidoPdvViewModel, and Second, an
 * ItensPedidoPdvViewModel. Prepare copies both pages from the instance stored in
 * Global.PedidoPagerPdvViewModel and registers itself there. It then loads the order and its items
 * from the local data services, or starts empty, attaches each item's product, and hands one
 * shared item collection to both pages. Global.ItensPedido caches the items between visits: it is
 * cleared when another order arrives, replaces the loaded items in search mode, and is refreshed
 * for saved orders.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GardaRen.Core.ViewModels
{
    public class PedidoPagerPdvViewModel : BaseViewModel<Pedido>
    {
        private IDataServiceFactory _dataServiceFactory;
        private IDialogService _dialogService;
        private MvxObservableCollection<ItemPedido> _itensPedidoList;
        private Pedido _pedido;
        private IUserDialogs _userDialogs;
        private IMontaDocumentoService _montaDocumentoService;
        private IFetchDataService _fetchDataService;
        private IFileService _fileService;

        public bool Troca { get; set; }
        public bool OrdemCompra { get; set; }
        public Pedido Pedido
        {
            get => _pedido;
            set
            {
                _pedido = value;
                RaisePropertyChanged(() => Pedido);
            }
        }

        public string SituacaoPedidoExtenso
        {
            get
            {
                // Shows "Aberto" until an order is loaded.
                return Pedido?.SituacaoPedidoExtenso ?? "Aberto";
            }
        }

        public PedidoPagerPdvViewModel(IDataServiceFactory dataServiceFactory
            , IDialogService dialogService
            , IUserDialogs userDialogs
            , IMontaDocumentoService montaDocumentoService
            , IMvxNavigationService navigationService
            , IFetchDataService fetchDataService
            , IFileService fileService
            ) : base(navigationService)
        {
            _dataServiceFactory = dataServiceFactory;
            _dialogService = dialogService;
            _userDialogs = userDialogs;
            _montaDocumentoService = montaDocumentoService;
            _fetchDataService = fetchDataService;
            _fileService = fileService;
        }

        public async override void Prepare(Pedido pedido)
        {
            // The pages are read from the previous instance before Global is pointed at this one.
            // After that, Global.PedidoPagerPdvViewModel and this are the same object.
            First = Global.PedidoPagerPdvViewModel?.First;
            Second = Global.PedidoPagerPdvViewModel?.Second;
            Global.PedidoPagerPdvViewModel = this;

            // Pedido here is this instance's current order and is null on the first Prepare. So
            // the cache is cleared only when a later Prepare brings a different order id.
            if (Pedido != null && pedido != null && pedido.CdPedidoInterno != Pedido.CdPedidoInterno)
            {
                Global.ItensPedido = null;
            }

            // pedido must not be null. The active flags are copied into Troca and OrdemCompra,
            // which VoltarParaLista uses later.
            pedido.Troca = pedido.TrocaAtiva;
            pedido.OrdemCompra = pedido.OrdemCompraAtiva;
            Global.PedidoPagerPdvViewModel.Pedido = pedido;
            Troca = pedido.TrocaAtiva;
            OrdemCompra = pedido.OrdemCompraAtiva;

            // New pages are built only when none were inherited, so page state carries over
            // between navigations.
            if (Global.PedidoPagerPdvViewModel.First == null)
                Global.PedidoPagerPdvViewModel.First = new PedidoPdvViewModel(_dataServiceFactory, _dialogService, _userDialogs, _montaDocumentoService, NavigationService, _fetchDataService, _fileService)
                {
                    IsWeb = Global.TipoPedido == TipoPedido.Web
                };

            if (Global.PedidoPagerPdvViewModel.Second == null)
                Global.PedidoPagerPdvViewModel.Second = new ItensPedidoPdvViewModel(_dataServiceFactory, _dialogService, _userDialogs, NavigationService);

            try
            {
                var dataService = _dataServiceFactory.CreateFactory<Pedido>();
                var dsItemPedido = _dataServiceFactory.CreateFactory<ItemPedido>();

                // A saved order outside search mode is reloaded from storage. The incoming filter
                // values are then copied onto the reloaded object so they survive the reload.
                if (Global.PedidoPagerPdvViewModel.Pedido.CdPedidoInterno > 0 && !pedido.ModoPesquisa)
                {
                    Global.PedidoPagerPdvViewModel.Pedido = await dataService.Get(pedido.CdPedidoInterno);
                    Global.PedidoPagerPdvViewModel.Pedido.TrocaAtiva = pedido.TrocaAtiva;
                    Global.PedidoPagerPdvViewModel.Pedido.OrdemCompraAtiva = pedido.OrdemCompraAtiva;
                    Global.PedidoPagerPdvViewModel.Pedido.DataInicioString = pedido.DataInicioString;
                    Global.PedidoPagerPdvViewModel.Pedido.DataFimString = pedido.DataFimString;
                    Global.PedidoPagerPdvViewModel.Pedido.DescricaoPesquisaPessoa = pedido.DescricaoPesquisaPessoa;
                    // Loads the items whose CdPedido equals the reloaded order's internal id.
                    var itensPedidoList = await dsItemPedido.Get<ItemPedido>(i => i.CdPedido == Global.PedidoPagerPdvViewModel.Pedido.CdPedidoInterno);
                    _itensPedidoList = new MvxObservableCollection<ItemPedido>(itensPedidoList);
                }
                else
                {
                    _itensPedidoList = new MvxObservableCollection<ItemPedido>();
                }
            }
            catch (Exception)
            {
                // Any failure while loading leaves a blank order holding only the filter values
                // and an empty item list.
                Global.PedidoPagerPdvViewModel.Pedido = new Pedido { TrocaAtiva = pedido.TrocaAtiva, OrdemCompraAtiva = pedido.OrdemCompraAtiva, DataInicioString = pedido.DataInicioString, DataFimString = pedido.DataFimString, DescricaoPesquisaPessoa = pedido.DescricaoPesquisaPessoa };
                _itensPedidoList = new MvxObservableCollection<ItemPedido>();
            }

            // Items with CdProduto of 0 keep whatever Produto they had. The items page needs
            // Produto to build its quantity query.
            var dataServiceProduto = _dataServiceFactory.CreateFactory<Produto>();
            foreach (var item in _itensPedidoList)
                if (item.CdProduto > 0)
                    item.Produto = await dataServiceProduto.Get(item.CdProduto);

            Global.PedidoPagerPdvViewModel.Pedido.ItemPedidoList = _itensPedidoList;

            // Example: with ModoPesquisa set and 3 cached items, both pages get a new collection
            // of those 3, whatever was loaded. Outside search mode, a saved order overwrites the
            // cache with a copy of the loaded items. A new order with id 0 leaves the cache as it
            // is.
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

            // First is awaited. Second's Inicio returns a void, so Prepare goes on while its
            // quantities are still being queried.
            await Global.PedidoPagerPdvViewModel.First.Inicio(Global.PedidoPagerPdvViewModel.Pedido, _itensPedidoList);
            Global.PedidoPagerPdvViewModel.Second.Inicio(Global.PedidoPagerPdvViewModel.Pedido, _itensPedidoList);

            Global.PedidoPagerPdvViewModel?.RaisePropertyChanged("SituacaoPedidoExtenso");

            RaisePropertyChanged("SituacaoPedidoExtenso");

            base.Prepare(pedido);

        }

        public override void VoltarPressionado()
        {
            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", "Deseja voltar para a lista de movimentos?", "Sim", "Não", VoltarParaLista);
        }

        public async override Task<bool> PermiteSair()
        {
            return await _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                CancelText = "Não",
                OkText = "Sim",
                Message = "Quaisquer alterações não salvas serão perdidas.",
                Title = "Deseja sair do movimento?"
            });
        }

        private void VoltarParaLista(object obj)
        {
            Global.OrigemPedido = true;
            // Uses the flags captured in Prepare; the null-conditional reads tolerate a missing
            // order.
            NavigationService.Navigate<PedidoPdvListViewModel, Pedido>(new Pedido { TrocaAtiva = Troca, OrdemCompraAtiva = OrdemCompra, DataInicioString = Pedido?.DataInicioString, DataFimString = Pedido?.DataFimString, DescricaoPesquisaPessoa = _pedido?.DescricaoPesquisaPessoa });
        }

        /// <summary>
        /// Each read of the property creates a new command.
        /// </summary>
        public IMvxCommand ExibeAdicaoProduto => new MvxCommand(DoExibeAdicaoProduto);

        public void DoExibeAdicaoProduto()
        {
            // Does nothing when no first page exists yet.
            First?.DoExibeAdicaoProduto();
        }

        /// <summary>
        /// Set only in Prepare, either copied from the previous instance or newly built.
        /// </summary>
        public PedidoPdvViewModel First { get; private set; }

        public ItensPedidoPdvViewModel Second { get; private set; }
    }
}
