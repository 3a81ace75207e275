/*
 * Builds the NF-e item rows for one order. Inicio takes the order and its items and queries, for
 * each item, how much of the same product other orders with Situacao above 4 hold. It wraps each
 * item with that total and publishes the rows through ItemPedidoList. ExcluirItem removes stored
 * items. The back and exit handlers ask for confirmation, and returning to the order list carries
 * the current order's search values. Inicio must run before VoltarParaLista, which reads the order
 * Inicio stored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class ItensPedidoNfeViewModel : BaseViewModel<Pedido>
    {
        private readonly IDataService<ItemPedido> _dataService;
        private IDialogService _dialogService;
        private Pedido _pedido;
        private ListItem _selectedItem;
        private MvxObservableCollection<ItemPedidoNfeWrapper> _itemPedidoList;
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
        /// This is async void, so callers cannot wait for the rows. The rows are built in a local
        /// collection and assigned once at the end, which raises a single ItemPedidoList change.
        /// Every item must have Produto set, because its CdProdutoExterno is read for the query.
        /// </summary>
        public async void Inicio(Pedido pedido, MvxObservableCollection<ItemPedido> itensPedido)
        {
            _pedido = pedido;
            var listaAux = new MvxObservableCollection<ItemPedidoNfeWrapper>();

            foreach (var item in itensPedido)
            {
                // The first parameter excludes the current order and the second selects the
                // product. For example, two other orders with Situacao 5 holding 3 and 2 units
                // give 5, while units in the current order are never counted.
                var sql = @"SELECT SUM(ip.Quantidade) AS ColDecimal 
                                FROM ItemPedido ip 
                                INNER JOIN Pedido p ON p.CdPedidoInterno = ip.CdPedido AND p.Situacao > 4 AND p.CdPedidoInterno <> ?
                                WHERE ip.CdProduto = ?";

                var result = (await _dataService.Query<Scalar>(sql, _pedido.CdPedidoInterno, item.Produto.CdProdutoExterno)).FirstOrDefault();

                // When the query returns no row, the wrapper receives 0.
                listaAux.Add(new ItemPedidoNfeWrapper(item, this, _dialogService, result?.ColDecimal ?? 0));
            }

            // The list is published only after this 800 ms wait, which follows all the per-item
            // queries.
            await Task.Delay(800);

            ItemPedidoList = listaAux;
        }

        public ItensPedidoNfeViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(navigationService)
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

        public MvxObservableCollection<ItemPedidoNfeWrapper> ItemPedidoList
        {
            get => _itemPedidoList;
            set
            {
                _itemPedidoList = value;
                RaisePropertyChanged(() => ItemPedidoList);
            }
        }

        public void ExcluirItem(ItemPedido item)
        {
            // Only stored items, whose internal code is above zero, are deleted; null or unsaved
            // items are ignored.
            if (item != null && item.CdItemPedidoInterno > 0)
            {
                _dataService.Delete(item);
            }
        }

        public override void VoltarPressionado()
        {

            // VoltarParaLista is passed as the callback that performs the return.
            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.",
                "Deseja voltar para a lista de movimentos?", "Sim", "Não",
                VoltarParaLista, null, null, false, false);
        }

        public override async Task<bool> PermiteSair()
        {
            // The result is true when the user taps Sim.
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
            // The flag is set before navigating. The new order carries only the switches, date
            // range and person search text of the current one.
            Global.OrigemPedido = true;
            NavigationService.Navigate<PedidoNfeListViewModel, Pedido>(new Pedido()
            {
                TrocaAtiva = _pedido.TrocaAtiva,
                OrdemCompraAtiva = _pedido.OrdemCompraAtiva,
                DataInicioString = _pedido.DataInicioString,
                DataFimString = _pedido.DataFimString,
                DescricaoPesquisaPessoa = _pedido.DescricaoPesquisaPessoa
            });
        }
    }
}
