/*
 * Backs the item list page of an internal order. It turns the order's items into display wrappers,
 * flags which items can open the side-dish editor, and handles removing and editing items. A
 * parent view model passes in the order and its item collection through Inicio, which must run
 * before ExcluirItem, because ExcluirItem works on the stored order. Removals are also written to
 * the shared Global lists so the rest of the order screen sees them. Leaving the page asks for
 * confirmation, since unsaved changes are lost.
 */
using System;
using System.Collections.Generic;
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
using Newtonsoft.Json;


namespace GardaRen.Core.ViewModels
{
    public class ItensPedidoInternoViewModel : BaseViewModel<Pedido>
    {
        /// <summary>
        /// Repository for order items, used here only to look up and delete stored items.
        /// </summary>
        readonly IDataService<ItemPedido> _dataService;
        readonly IDataService<Produto> _dataServiceProduto;
        IDialogService _dialogService;
        IUserDialogs _userDialogs;
        readonly IMvxNavigationService _navigationService;

        private Pedido _pedido;
        private ListItem _selectedItem;
        private MvxCommand<ItemPedidoInternoWrapper> _itemSelectedCommand;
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
        /// Runs as async void, so callers cannot await it. ItemPedidoList is assigned only after
        /// every item has been queried, so the view receives one complete list rather than a
        /// growing one.
        /// </summary>
        public async void Inicio(Pedido pedido, MvxObservableCollection<ItemPedido> itensPedido)
        {
            _pedido = pedido;

            var listaAux = new MvxObservableCollection<ItemPedidoInternoWrapper>();
            foreach (ItemPedido item in itensPedido)
            {
                // The query returns a flag for the product that is true when at least one
                // preparation mode or side dish is registered under its external code.
                var produtoConsulta = await _dataServiceProduto.Query<Produto>(@"SELECT ((SELECT COUNT(*) > 0 FROM ModoPreparo mp WHERE mp.CdProdutoExterno = p.CdProdutoExterno) 
                                                        OR (SELECT COUNT(*) > 0 FROM Acompanhamento ac WHERE ac.CdProdutoExterno = p.CdProdutoExterno)) AS ExibirBotaoInserir
                                                      FROM Produto p                            
                                                      WHERE p.Codigo = ?", item.Produto.Codigo);

                // An empty or null result leaves the edit button hidden.
                item.ExibeEditarItem = produtoConsulta?.FirstOrDefault()?.ExibirBotaoInserir ?? false;

                listaAux.Add(new ItemPedidoInternoWrapper(item, this, _dialogService));
            }
            ItemPedidoList = listaAux;
        }

        public ItensPedidoInternoViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IUserDialogs userDialogs, IMvxNavigationService navigationService) : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<ItemPedido>();
            _dataServiceProduto = dataServiceFactory.CreateFactory<Produto>();

            _dialogService = dialogService;
            _userDialogs = userDialogs;
            _navigationService = navigationService;
        }

        public Pedido Pedido
        {
            get => _pedido;
            set
            {
                _pedido = value;
            }
        }

        private MvxObservableCollection<ItemPedidoInternoWrapper> _itemPedidoList;
        public MvxObservableCollection<ItemPedidoInternoWrapper> ItemPedidoList
        {
            get { return _itemPedidoList; }
            set
            {
                _itemPedidoList = value;
                RaisePropertyChanged(() => ItemPedidoList);
            }
        }

        /// <summary>
        /// Removes an item from the order. An item that is already saved (CdItemPedidoInterno &gt;
        /// 0) and still found in storage is recorded in Global.ItensPedidoRemovidos. It is deleted
        /// from storage at once only when its CdItemPedidoExterno is 0; otherwise the record stays
        /// and only the removal list notes it.
        /// </summary>
        public async void ExcluirItem(ItemPedido item)
        {
            // The removal list is created on first use, even when the call then returns early for
            // a null item.
            if (Global.ItensPedidoRemovidos == null)
                Global.ItensPedidoRemovidos = new List<ItemPedido>();

            if (item == null)
                return;

            if (item.CdItemPedidoInterno > 0)
            {
                var itemPedido = await _dataService.Get(item.CdItemPedidoInterno);
                if (itemPedido != null)
                {
                    Global.ItensPedidoRemovidos.Add(item);
                    if (itemPedido.CdItemPedidoExterno == 0)
                    {
                        await _dataService.Delete(itemPedido);
                    }

                }
            }

            // An unsaved item skips the storage steps and is only taken out of the in-memory
            // lists.
            Global.ItensPedido.Remove(item);
            _pedido.ItemPedidoList.Remove(item);

            if (_pedido.ItemPedidoList != null && _pedido.ItemPedidoList.Count > 0)
            {
                // After removal, the remaining quantity of the same product decides whether a
                // quantity-based special price still applies. For example, with QtdPrEspecial 3
                // and two units left, 2 < 3. Each remaining line of that product whose price
                // differs from PrPraticado then goes back to PrPraticado and is flagged as
                // changed.
                var qtdItens = _pedido.ItemPedidoList.Where(w => w.Produto.CdProdutoExterno == item.CdProduto).Sum(s => s.Quantidade);
                if (item.Produto.PrEspecial > 0 && item.Produto.QtdPrEspecial > 0 && qtdItens < item.Produto.QtdPrEspecial)
                    foreach (var c in _pedido.ItemPedidoList.Where(w => w.Produto.CdProdutoExterno == item.CdProduto))
                        if (c.PrUnitario != item.Produto.PrPraticado)
                        {
                            c.Produto.QuantidadePedidoItensIguais = qtdItens;
                            c.PrUnitario = item.Produto.PrPraticado;
                            c.PrecoAlterado = true;
                        }
            }
            return;
        }

        /// <summary>
        /// Opens the side-dish screen for the item and waits for its result, which reports whether
        /// the price changed. A true result marks the item's price as altered.
        /// </summary>
        public async Task<bool> EditarItem(ItemPedido itemPedido)
        {
            var acompanhamento = new Acompanhamento
            {
                ItemPedido = itemPedido
            };

            var precoAlterado = await _navigationService.Navigate<AcompanhamentoViewModel, Acompanhamento, bool>(acompanhamento);
            if (precoAlterado)
                itemPedido.PrecoAlterado = true;

            return precoAlterado;
        }

        /// <summary>
        /// Called before leaving the order. It resolves true only when the user taps Sim.
        /// </summary>
        public async override Task<bool> PermiteSair()
        {
            return await _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                CancelText = "Não",
                OkText = "Sim",
                Message = "Quaisquer alterações não salvas serão perdidas.",
                Title = "Deseja sair do pedido?",
            });
        }

        /// <summary>
        /// The dialog calls VoltarParaLista only when the user confirms.
        /// </summary>
        public override void VoltarPressionado()
        {
            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", "Deseja voltar para a lista de pedidos?", "Sim", "Não", VoltarParaLista);

        }
        private void VoltarParaLista(object obj)
        {
            // The flag is set before navigating, so it is already in place when the list screen
            // starts.
            Global.OrigemPedido = true;
            NavigationService.Navigate<PedidoInternoListViewModel>();
        }



    }
}
