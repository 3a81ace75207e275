/*
 * Hosts an NF-e order screen split into four child view models: the order, its items, its volumes
 * and its referenced documents. The constructor creates the children. Prepare loads the order and
 * its related records through data services and fills in each item's product. It keeps the item
 * list in step with the shared Global.ItensPedido cache, attaches the lists to the order and hands
 * them to each child's Inicio. Back and exit actions confirm with the user, and going back
 * rebuilds a search-only order for the list screen.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using Acr.UserDialogs;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using GardaRen.Core.Helpers;
using MvvmCross.Commands;
using System.Linq;
using MvvmCross.Navigation;

namespace GardaRen.Core.ViewModels
{
    public class PedidoPagerNfeViewModel : BaseViewModel<Pedido>
    {
        private IDataServiceFactory _dataServiceFactory;
        private IDialogService _dialogService;
        private MvxObservableCollection<ItemPedido> _itensPedidoList;
        private MvxObservableCollection<Volume> _volumesPedidoList;
        private MvxObservableCollection<DocumentoReferenciado> _refPedidoList;
        private Pedido _pedido;
        private IUserDialogs _userDialogs;
        private IMontaDocumentoService _montaDocumentoService;
        private IFetchDataService _fetchDataService;
        private IFileService _fileService;

        /// <summary>
        /// These are copies of the incoming order's TrocaAtiva and OrdemCompraAtiva, set in Prepare
        /// and sent back to the list by VoltarParaLista.
        /// </summary>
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

        /// <summary>
        /// Falls back to "Aberto" before any order is set. Prepare raises this property's change
        /// itself because the Pedido setter does not.
        /// </summary>
        public string SituacaoPedidoExtenso
        {
            get
            {
                if (Pedido != null)
                    return Pedido.SituacaoPedidoExtenso;

                return "Aberto";
            }
        }

        public PedidoPagerNfeViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IUserDialogs userDialogs, IMontaDocumentoService montaDocumentoService, IMvxNavigationService navigationService, IFetchDataService fetchDataService, IFileService fileService)
            : base(navigationService)
        {
            _dataServiceFactory = dataServiceFactory;
            _dialogService = dialogService;
            _userDialogs = userDialogs;
            _montaDocumentoService = montaDocumentoService;
            _fetchDataService = fetchDataService;
            _fileService = fileService;

            // Second is created before First because First receives it as a constructor argument.
            if (Fourth == null)
                Fourth = new RefNfeViewModel(_dataServiceFactory, _dialogService, _userDialogs, NavigationService);

            if (Third == null)
                Third = new VolumesNfeViewModel(_dataServiceFactory, _dialogService, _userDialogs, NavigationService);

            if (Second == null)
                Second = new ItensPedidoNfeViewModel(_dataServiceFactory, _dialogService, _userDialogs, NavigationService);

            if (First == null)
                First = new PedidoNfeViewModel(_dataServiceFactory, _dialogService, _userDialogs, _montaDocumentoService, NavigationService, _fetchDataService, _fileService, Second)
                {
                    IsWeb = Global.TipoPedido == TipoPedido.Web
                };
        }

        /// <summary>
        /// This is async void, so the caller does not wait for loading to finish. pedido must not
        /// be null, because it is dereferenced right after the cache check.
        /// </summary>
        public override async void Prepare(Pedido pedido)
        {
            // Switching to a different order clears the cached items, so the search-mode branch
            // below cannot restore items of the previous order.
            if (Pedido != null && pedido != null && pedido.CdPedidoInterno != Pedido.CdPedidoInterno)
            {
                Global.ItensPedido = null;
            }

            pedido.Troca = pedido.TrocaAtiva;
            pedido.OrdemCompra = pedido.OrdemCompraAtiva;

            Pedido = pedido;
            Troca = pedido.TrocaAtiva;
            OrdemCompra = pedido.OrdemCompraAtiva;

            try
            {
                var dsPedido = _dataServiceFactory.CreateFactory<Pedido>();
                var dsItemPedido = _dataServiceFactory.CreateFactory<ItemPedido>();
                var dsVolume = _dataServiceFactory.CreateFactory<Volume>();
                var dsRefs = _dataServiceFactory.CreateFactory<DocumentoReferenciado>();

                // A stored order outside search mode is reloaded from storage. Because the stored
                // record replaces Pedido, the flags, date range and search text are copied back
                // from the incoming object. A null result from Get fails on the next line and
                // lands in the catch.
                if ((Pedido.CdPedidoInterno > 0 && !pedido.ModoPesquisa))
                {
                    Pedido = await dsPedido.Get(pedido.CdPedidoInterno);
                    Pedido.TrocaAtiva = pedido.TrocaAtiva;
                    Pedido.OrdemCompraAtiva = pedido.OrdemCompraAtiva;
                    Pedido.DataInicioString = pedido.DataInicioString;
                    Pedido.DataFimString = pedido.DataFimString;
                    Pedido.DescricaoPesquisaPessoa = pedido.DescricaoPesquisaPessoa;

                    var itensPedidoAux = await dsItemPedido.Get<ItemPedido>(x => x.CdPedido == Pedido.CdPedidoInterno);
                    _itensPedidoList = new MvxObservableCollection<ItemPedido>(itensPedidoAux);
                }
                else
                {
                    // New orders and orders in search mode start with empty lists.
                    _itensPedidoList = new MvxObservableCollection<ItemPedido>();
                    _volumesPedidoList = new MvxObservableCollection<Volume>();
                    _refPedidoList = new MvxObservableCollection<DocumentoReferenciado>();
                }

                // Volumes and references load for every stored order, search mode included. In
                // search mode the items stay empty until the cache check below.
                if (Pedido.CdPedidoInterno > 0)
                {
                    var volumesPedidoAux = await dsVolume.Get<Volume>(x => x.CdPedido == Pedido.CdPedidoInterno);
                    _volumesPedidoList = new MvxObservableCollection<Volume>(volumesPedidoAux);

                    var refsPedidoAux = await dsRefs.Get<DocumentoReferenciado>(x => x.CdPedido == Pedido.CdPedidoInterno);
                    _refPedidoList = new MvxObservableCollection<DocumentoReferenciado>(refsPedidoAux);
                }
            }
            catch (Exception)
            {
                // Any failure while loading leaves a blank order carrying only the search values,
                // plus empty lists, so the rest of Prepare still runs.
                Pedido = new Pedido()
                {
                    TrocaAtiva = pedido.TrocaAtiva,
                    OrdemCompraAtiva = pedido.OrdemCompraAtiva,
                    DataInicioString = pedido.DataInicioString,
                    DataFimString = pedido.DataFimString,
                    DescricaoPesquisaPessoa = pedido.DescricaoPesquisaPessoa
                };

                _itensPedidoList = new MvxObservableCollection<ItemPedido>();
                _volumesPedidoList = new MvxObservableCollection<Volume>();
                _refPedidoList = new MvxObservableCollection<DocumentoReferenciado>();
            }

            var dataServiceProduto = _dataServiceFactory.CreateFactory<Produto>();

            // Products are resolved here because ItensPedidoNfeViewModel.Inicio reads
            // item.Produto. Items with CdProduto 0 or less keep whatever Produto they already had.
            foreach (var item in _itensPedidoList)
            {
                if (item.CdProduto > 0)
                    item.Produto = await dataServiceProduto.Get(item.CdProduto);
            }

            Pedido.ItemPedidoList = _itensPedidoList;
            Pedido.VolumeList = _volumesPedidoList;
            Pedido.DocumentoReferenciadoList = _refPedidoList;

            // Example: opening order 12 normally stores its items in Global.ItensPedido, and
            // coming back to order 12 in search mode restores that copy instead of the empty list.
            // In search mode Pedido is still the incoming object unless loading failed, so its
            // item list follows too.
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

            // Children start in this order. Second.Inicio is async void and cannot be awaited, so
            // its per-item queries may still be running while Third and Fourth load.
            await First.Inicio(Pedido, _itensPedidoList);
            Second.Inicio(Pedido, _itensPedidoList);
            await Third.Inicio(Pedido, _volumesPedidoList);
            await Fourth.Inicio(Pedido, _refPedidoList);

            RaisePropertyChanged("SituacaoPedidoExtenso");

            base.Prepare(pedido);
        }

        public override void VoltarPressionado()
        {

            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.",
                "Deseja voltar para a lista de movimentos?", "Sim", "Não",
                VoltarParaLista, null, null, false, false);
        }

        public override async Task<bool> PermiteSair()
        {
            return await _userDialogs.ConfirmAsync(new ConfirmConfig()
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
            // Uses the Troca and OrdemCompra values captured in Prepare, not the current order's
            // own flags.
            NavigationService.Navigate<PedidoNfeListViewModel, Pedido>(new Pedido()
            {
                TrocaAtiva = this.Troca,
                OrdemCompraAtiva = OrdemCompra,
                DataInicioString = Pedido.DataInicioString,
                DataFimString = Pedido.DataFimString,
                DescricaoPesquisaPessoa = _pedido.DescricaoPesquisaPessoa
            });
        }

        public IMvxCommand ExibeAdicaoProduto
        {
            get
            {
                // A new command is built on every read. It delegates to First and does nothing
                // while First is null.
                return new MvxCommand(DoExibeAdicaoProduto);
            }
        }

        public void DoExibeAdicaoProduto()
        {
            if (First != null)
                First.DoExibeAdicaoProduto();
        }

        /// <summary>
        /// These four are set only in the constructor.
        /// </summary>
        public PedidoNfeViewModel First { get; private set; }
        public ItensPedidoNfeViewModel Second { get; private set; }
        public VolumesNfeViewModel Third { get; private set; }
        public RefNfeViewModel Fourth { get; private set; }
    }
}
