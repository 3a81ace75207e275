/*
 * Hosts the two pages of the internal order screen: the order header page (First) and its item
 * list page (Second). Prepare loads the order, its items, each item's product and the side dishes
 * of saved items. It then hands the same order and item collection to both pages, so edits on one
 * page are seen by the other. The static Global.ItensPedido cache carries items between visits in
 * search mode and is cleared when a different order is opened. The back and exit handlers refuse
 * to leave a saved order that has no items unless a global setting allows it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using MvvmCross.ViewModels;
using System.Linq.Expressions;
using Acr.UserDialogs;
using MvvmCross.Navigation;

namespace GardaRen.Core.ViewModels
{
    public class PedidoInternoPagerViewModel : BaseViewModel<Pedido>
    {
        private IDataServiceFactory _dataServiceFactory;
        private IDialogService _dialogService;
        private MvxObservableCollection<ItemPedido> _itensPedidoList;
        private Pedido _pedido;
        private IFetchDataService _fetchDataService;
        private IFileService _fileService;
        private IUserDialogs _userDialogs;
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
        /// Falls back to the open-order label while no order is set.
        /// </summary>
        public string SituacaoPedidoExtenso => Pedido?.SituacaoPedidoExtenso ?? "Pedido Aberto";

        public PedidoInternoPagerViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IFetchDataService fetchDataService, IUserDialogs userDialogs, IFileService fileService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _dataServiceFactory = dataServiceFactory;
            _dialogService = dialogService;
            _userDialogs = userDialogs;
            _fileService = fileService;
            _fetchDataService = fetchDataService;

            // Both pages are built here with the same services, so they exist before Prepare calls
            // their Inicio methods.
            First = First ?? new PedidoInternoViewModel(_dataServiceFactory, _dialogService, _fetchDataService, _userDialogs, _fileService, NavigationService);
            Second = Second ?? new ItensPedidoInternoViewModel(_dataServiceFactory, _dialogService, _userDialogs, NavigationService);
        }

        /// <summary>
        /// Runs as async void behind a loading dialog. Any failure inside the outer try is shown as
        /// an alert, and base.Prepare is still called afterwards.
        /// </summary>
        public async override void Prepare(Pedido pedido)
        {
            // Opening a different order drops the item cache left from the previous one. The first
            // call, made while Pedido is still null, keeps the cache.
            if (Pedido != null && pedido != null && pedido.CdPedidoInterno != Pedido.CdPedidoInterno)
                Global.ItensPedido = null;

            Pedido = pedido;

            var loading = _userDialogs.Loading("Aguarde, carregando!");

            try
            {
            try
            {

                var dataService = _dataServiceFactory.CreateFactory<Pedido>();
                var dsItemPedido = _dataServiceFactory.CreateFactory<ItemPedido>();

                // Only a stored order outside search mode is reloaded from storage, and the loaded
                // copy replaces the passed object. A new order, or one opened in search mode,
                // starts with an empty item list.
                if (Pedido.CdPedidoInterno > 0 && !pedido.ModoPesquisa)
                {
                    Pedido = await dataService.Get(pedido.CdPedidoInterno);
                    
                    var itensPedido = await dsItemPedido.Get<ItemPedido>(g => g.CdPedido == Pedido.CdPedidoInterno);
                    _itensPedidoList = new MvxObservableCollection<ItemPedido>(itensPedido);
                }
                else
                {
                    _itensPedidoList = new MvxObservableCollection<ItemPedido>();
                }
            }
            catch (Exception)
            {
                // Load errors are rethrown to the outer catch, which shows the alert.
                throw;
            }
            Pedido.ItemPedidoList = _itensPedidoList;

            // In search mode, cached items from Global replace the empty list. For example, a new
            // order (code 0) with three cached items gets those three items; with an empty cache
            // it keeps the empty list. A stored order outside search mode instead refreshes the
            // cache from what was loaded.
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

            // Produtos
            var dataServiceProduto = _dataServiceFactory.CreateFactory<Produto>();

            // Items whose product code is 0 or less keep whatever Produto they already had.
            foreach (var itemPedido in _itensPedidoList)
            {
                if (itemPedido.CdProduto > 0)
                {
                    itemPedido.Produto = await dataServiceProduto.Get(itemPedido.CdProduto);
                }
            }

            // Side dishes are loaded only for a stored order, and only for its saved items.
            if (Pedido != null && Pedido.CdPedidoInterno > 0 && _itensPedidoList != null && _itensPedidoList.Count > 0)
            {
                var dsItemAcomp = _dataServiceFactory.CreateFactory<ItemAcompanhamento>();
                var dsAcomphamento = _dataServiceFactory.CreateFactory<Acompanhamento>();

                foreach (var itemPedido in _itensPedidoList.Where(w => w.CdItemPedidoInterno > 0))
                {
                    // An item that already carries a side-dish list keeps it rather than having it
                    // read again from storage.
                    if (itemPedido.ItemAcompanhamentos == null)
                    {
                        var itensAcomp = await dsItemAcomp.Get<ItemAcompanhamento>(g => g.CdItemPedidoInterno == itemPedido.CdItemPedidoInterno);
                        itemPedido.ItemAcompanhamentos = new MvxObservableCollection<ItemAcompanhamento>(itensAcomp);
                    }

                    if (itemPedido.ItemAcompanhamentos != null)
                    {
                        foreach (var itemAcomp in itemPedido.ItemAcompanhamentos)
                        {
                            // Each side dish copies the description and value of its catalogue
                            // entry. A missing entry gives a null description and a value of 0.
                            itemAcomp.Acompanhamento = await dsAcomphamento.Get(itemAcomp.CdAcompanhamento);
                            itemAcomp.Descricao = itemAcomp.Acompanhamento?.Descricao;
                            itemAcomp.Valor = itemAcomp.Acompanhamento?.Valor ?? 0;
                        }
                    }
                }
            }

            // First.Inicio is awaited, but Second.Inicio returns void, so it goes on running after
            // this point.
            await First.Inicio(Pedido, _itensPedidoList);
            Second.Inicio(Pedido, _itensPedidoList);

            RaisePropertyChanged(nameof(SituacaoPedidoExtenso));
            }
            catch (Exception)
            {
                _dialogService.Alert("Não foi possível carregar o pedido.", "Erro");
            }
            finally
            {
                loading.Dispose();
            }

            base.Prepare(pedido);
        }

        public override void VoltarPressionado()
        {
            // A saved order (internal or external code above 0) with no items cannot be left
            // unless Global.PedidoInternoSemItensTablet is true. A new order can always be left.
            if ((Pedido?.CdPedidoExterno ?? 0) > 0 || (Pedido?.CdPedidoInterno ?? 0) > 0)
            {
                if (Pedido?.ItemPedidoList == null || Pedido?.ItemPedidoList.Count == 0)
                {
                    if (!Global.PedidoInternoSemItensTablet)
                    {
                        _dialogService.Alert("O pedido não possui itens.\nAdicione itens ao pedido ou exclua o pedido para continuar.", "Não é possível sair");
                        return;
                    }
                }
            }

            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", "Deseja voltar para a lista de pedidos?", "Sim", "Não", VoltarParaLista);
        }

        public override async Task<bool> PermiteSair()
        {
            if ((Pedido?.CdPedidoExterno ?? 0) > 0 || (Pedido?.CdPedidoInterno ?? 0) > 0)
            {
                if (Pedido?.ItemPedidoList == null || Pedido?.ItemPedidoList.Count == 0)
                {
                    if (!Global.PedidoInternoSemItensTablet)
                    {
                        _dialogService.Alert("O pedido não possui itens.\nAdicione itens ao pedido ou exclua o pedido para continuar.", "Não é possível sair");
                        return false;
                    }
                }
            }

            // The flag is set before the question is shown, whatever the user answers.
            Pedido.AguardandoSairTela = true;

            return await _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                CancelText = "Não",
                OkText = "Sim",
                Message = "Quaisquer alterações não salvas serão perdidas.",
                Title = "Deseja sair do pedido?",
            });
        }

        private void VoltarParaLista(object obj)
        {
            Global.OrigemPedido = true;
            NavigationService.Navigate<PedidoInternoListViewModel>();
        }

        /// <summary>
        /// Set only in the constructor.
        /// </summary>
        public PedidoInternoViewModel First { get; private set; }
        public ItensPedidoInternoViewModel Second { get; private set; }
    }
}
