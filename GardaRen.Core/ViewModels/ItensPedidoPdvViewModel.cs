/*
 * Builds the item list for the second page of an order screen. The pager view model creates this
 * class once and calls Inicio with the order and its item collection. Inicio wraps each item
 * together with the quantity of the same product already held by other orders, and then publishes
 * the finished list in one assignment. The class also deletes stored items and asks for
 * confirmation before going back or leaving.
 */
using Acr.UserDialogs;
using MvvmCross.Base;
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
    public class ItensPedidoPdvViewModel : BaseViewModel<Pedido>
    {
        /// <summary>
        /// Built for ItemPedido by the factory; it runs the raw quantity query in Inicio and the
        /// deletes in ExcluirItem.
        /// </summary>
        private readonly IDataService<ItemPedido> _dataService;
        private IDialogService _dialogService;
        private Pedido _pedido;
        private ListItem _selectedItem;
        private MvxObservableCollection<ItemPedidoPdvWrapper> _itemPedidoList;
        private IUserDialogs _userDialogs;

        public ListItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        /// <summary>
        /// Runs one query per item, one after another, then waits 800 ms before exposing the list.
        /// Each item must have Produto set, because the query reads Produto.CdProdutoExterno.
        /// </summary>
        public async void Inicio(Pedido pedido, MvxObservableCollection<ItemPedido> itensPedido)
        {
            _pedido = pedido;

            var listaAux = new MvxObservableCollection<ItemPedidoPdvWrapper>();
            foreach (var item in itensPedido)
            {
                // The query sums Quantidade over items of the same product in orders other than
                // this one whose Situacao is above 4. The two ? parameters bind in order: first
                // the current order id, then the product code. For example, quantities of 3 and 2
                // in two such orders give 5.
                var q = "SELECT SUM(ip.Quantidade) AS ColDecimal \r\n                                FROM ItemPedido ip \r\n                                INNER JOIN Pedido p ON p.CdPedidoInterno = ip.CdPedido AND p.Situacao > 4 AND p.CdPedidoInterno <> ?\r\n                                WHERE ip.CdProduto = ?";

                // FirstOrDefault yields null when no row returns; the ?? 0 below then passes 0 to
                // the wrapper.
                var scalar = (await _dataService.Query<Scalar>(q, _pedido.CdPedidoInterno, item.Produto.CdProdutoExterno)).FirstOrDefault();

                listaAux.Add(new ItemPedidoPdvWrapper(item, this, _dialogService, scalar?.ColDecimal ?? 0));
            }

            await Task.Delay(800);

            // Assigning through the property raises one change notification for the whole list,
            // not one for each item.
            ItemPedidoList = listaAux;
        }

        public ItensPedidoPdvViewModel(IDataServiceFactory dataServiceFactory
            , IDialogService dialogService
            , IUserDialogs userDialogs
            , IMvxNavigationService navigationService) : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<ItemPedido>();
            _dialogService = dialogService;
            _userDialogs = userDialogs;
        }

        public Pedido Pedido
        {
            get => _pedido;
            set
            {
                _pedido = value;
            }
        }

        public MvxObservableCollection<ItemPedidoPdvWrapper> ItemPedidoList
        {
            get => _itemPedidoList;
            set
            {
                _itemPedidoList = value;
                RaisePropertyChanged(() => ItemPedidoList);
            }
        }

        /// <summary>
        /// Only items with a positive internal id are deleted from storage; null or unsaved items
        /// are ignored. The item stays in ItemPedidoList.
        /// </summary>
        public void ExcluirItem(ItemPedido item)
        {
            if (item != null)
            {
                if (item.CdItemPedidoInterno > 0)
                {
                    _dataService.Delete(item);
                }
            }
        }

        public override void VoltarPressionado()
        {
            // VoltarParaLista is passed as the dialog's callback.
            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", "Deseja voltar para a lista de movimentos?", "Sim", "Não", VoltarParaLista);
        }

        public async override Task<bool> PermiteSair()
        {
            // Resolves to true when the user picks "Sim".
            return await _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                CancelText = "Não",
                OkText = "Sim",
                Message = "Quaisquer alterações não salvas serão perdidas.",
                Title = "Deseja sair do movimento?"
            });
        }

        /// <summary>
        /// Needs _pedido set by Inicio. The new Pedido carries only the list filters: the switches,
        /// the date range and the person search text.
        /// </summary>
        private void VoltarParaLista(object obj)
        {
            Global.OrigemPedido = true;
            NavigationService.Navigate<PedidoPdvListViewModel, Pedido>(new Pedido { TrocaAtiva = _pedido.TrocaAtiva, OrdemCompraAtiva = _pedido.OrdemCompraAtiva, DataInicioString = _pedido.DataInicioString, DataFimString = _pedido.DataFimString, DescricaoPesquisaPessoa = _pedido.DescricaoPesquisaPessoa });
        }
    }
}
