/*
 * Wraps one order item as a row of the Pdv items list. It checks stock and discount limits as the
 * item changes, refreshes totals, and deletes all items of the same product after a confirmation.
 * The touch commands read the parent's order. The discount totals, the delete check and every
 * refresh instead read the order held by Global.PedidoPagerPdvViewModel.First, so that pager must
 * be set before those paths run. Global.ItensPedido is the shared list that each refresh copies
 * into the pager's order.
 */
using System;
using System.ComponentModel;
using System.Linq;
using MvvmCross.Commands;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using GardaRen.Core.ViewModels;

namespace GardaRen.Core
{
    public class ItemPedidoPdvWrapper
    {
        ItensPedidoPdvViewModel _parent;
        IDialogService _dialogService;
        /// <summary>
        /// Quantity of this product already in orders; it is subtracted from the product's stock to
        /// get the quantity still available.
        /// </summary>
        decimal _quantidadePedido;

        public ItemPedidoPdvWrapper(ItemPedido item, ItensPedidoPdvViewModel parent, IDialogService dialogService, decimal qtPedido)
        {
            item.PropertyChanged += Item_PropertyChanged;

            ItemPedido = item;
            _parent = parent;
            _quantidadePedido = qtPedido;
            _dialogService = dialogService;
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Example: stock 8 with 8 already in orders leaves 0 available, so any positive
            // quantity is reset to 0, and the alert shows 0, 8 and 8.
            if (e.PropertyName == "Quantidade"
                && Global.NaoPermitirNegativarPedido
                    && ItemPedido.Quantidade > 0
                        && ItemPedido.Quantidade > (ItemPedido.Produto.QuantidadeEstoque - _quantidadePedido))
            {
                var message =
                    string.Format(
                        "O estoque seria negativado, a quantidade em estoque disponível é de {0}.\nDisponível: {1} - Em pedido: {2}.\nA quantidade de pedido para este produto foi zerada.",
                        (ItemPedido.Produto.QuantidadeEstoque - _quantidadePedido),
                        ItemPedido.Produto.QuantidadeEstoque,
                        _quantidadePedido);

                ItemPedido.Quantidade = 0;
                _dialogService.Alert(message, "Não permitido", "Ok");
                // Returning here skips the pager refresh at the end, so the reset value is not
                // copied into the pager's order by this call.
                return;
            }
            else if (e.PropertyName == "PercDesconto")
            {
                if (Global.Vendedor != null && ItemPedido.PercDesconto > Global.Vendedor.LimiteDesconto)
                {
                    ItemPedido.PercDesconto = Global.Vendedor.LimiteDesconto;
                    _dialogService.Alert(string.Format("Não é possível aplicar um percentual de desconto acima do seu limite {0}%. Verifique.", Global.Vendedor.LimiteDesconto),
                                        "Não permitido", "OK");
                }
                else if (Global.Vendedor != null)
                {
                    // Order totals come from the pager's first order, not from the parent.
                    // Example: products value 500 at a 5% limit allows 25; an order-level discount
                    // of 10 and other items' discounts of 5 leave 10.
                    var valorPedidos = Global.PedidoPagerPdvViewModel.First.Pedido.ValorProdutos;
                    var valorDescontoGeralPedido = Global.PedidoPagerPdvViewModel.First.Pedido.ValorDesconto;
                    var valorDescontoItens = Global.ItensPedido.Where(w => w.CdProduto != ItemPedido.Produto.CdProdutoExterno).Sum(s => s.ValorDesconto);
                    var valorTotalDesconto = valorDescontoGeralPedido + valorDescontoItens;

                    var percentualParcial = ((valorPedidos * (Global.Vendedor.LimiteDesconto/100)) - valorTotalDesconto);
                    // Holds an amount despite its name. When this item's discount value is above
                    // it, a percentage computed from that amount and the item's gross value
                    // replaces the one just entered.
                    if (percentualParcial < ItemPedido.ValorDesconto)
                    {
                        var restante = Commons.PercentualDisponivel(percentualParcial, ItemPedido.Quantidade * ItemPedido.PrUnitario);
                        var message = string.Format("O funcionário atual não tem permissão para dar desconto superior ao limite máximo. Limite restante para este produto: {0}%", restante);
                        _dialogService.Alert(message, "Desconto total superior ao limite máximo", "Ok");
                        ItemPedido.PercDesconto = restante;
                    }
                }
            }

            // Rebuilds the pager order's collection from the shared list and raises its Pedido;
            // this is skipped until the row list is loaded.
            if (_parent.ItemPedidoList != null)
            {
                Global.PedidoPagerPdvViewModel.First.Pedido.ItemPedidoList = new MvvmCross.ViewModels.MvxObservableCollection<ItemPedido>(Global.ItensPedido);
                Global.PedidoPagerPdvViewModel.First.RaisePropertyChanged(() => Global.PedidoPagerPdvViewModel.First.Pedido);
            }
        }

        public IMvxCommand ExcluiItem
        {
            get
            {
                return new MvxCommand(DoExcluiItem);
            }
        }

        private void DoExcluiItem()
        {
            if (Global.PedidoPagerPdvViewModel.First.Pedido.Situacao == (int)PedidoStatus.ABERTO && _parent.ItemPedidoList != null)
            {
                _dialogService.Alert("A ação não poderá ser cancelada.",
                    "Deseja excluir o item do pedido?",
                    "Sim", "Não",
                    ExcluirItemPedido);
            }
            else
            {
                _dialogService.Alert(string.Format("Não é possível excluir itens de um pedido '{0}'. Apenas pedidos 'Abertos' podem ser excluídos.", Global.PedidoPagerPdvViewModel.First.Pedido.SituacaoExtenso),
                                    "Não permitido", "OK");
            }
        }

        private void ExcluirItemPedido(Object obj)
        {
            // Snapshot of every item of this product. Only items with an internal code above 0 go
            // through the parent's delete, while the RemoveAll below drops all matches from the
            // shared list.
            var items = Global.ItensPedido.Where(w => w.CdProduto == ItemPedido.Produto.CdProdutoExterno).ToList();
            foreach (var item in items)
            {
                if (item.CdItemPedidoInterno > 0)
                {
                    _parent.ExcluirItem(item);
                }
            }

            Global.ItensPedido.RemoveAll(r => r.CdProduto == ItemPedido.Produto.CdProdutoExterno);

            // The pager's collection is rebuilt only after RemoveAll, so the copy no longer holds
            // the deleted items.
            _parent.ItemPedidoList.Remove(this);
            _parent.RaisePropertyChanged(() => _parent.Pedido);
            Global.PedidoPagerPdvViewModel.First.Pedido.ItemPedidoList = new MvvmCross.ViewModels.MvxObservableCollection<ItemPedido>(Global.ItensPedido);
            // Assigns ValorDesconto to itself, which runs its setter once more after the item list
            // has changed.
            Global.PedidoPagerPdvViewModel.First.Pedido.ValorDesconto = Global.PedidoPagerPdvViewModel.First.Pedido.ValorDesconto;
            Global.PedidoPagerPdvViewModel.First.RaisePropertyChanged(() => Global.PedidoPagerPdvViewModel.First.Pedido);
        }

        public ItemPedido ItemPedido { get; }

        public IMvxCommand Touch
        {
            get
            {
                return new MvxCommand<HandledEventArgs>(OnTouch);
            }
        }

        private void OnTouch(HandledEventArgs e)
        {
            // Consumes the touch whenever the parent's order is not ABERTO.
            e.Handled = _parent.Pedido.Situacao != (int)PedidoStatus.ABERTO;
        }

        public IMvxCommand TouchPreco
        {
            get
            {
                return new MvxCommand<HandledEventArgs>(OnTouchPreco);
            }
        }

        private void OnTouchPreco(HandledEventArgs e)
        {
            // Price touches are also consumed while the current seller has BloqueiaPreco set.
            e.Handled = _parent.Pedido.Situacao != (int)PedidoStatus.ABERTO ||
                             (Global.Vendedor != null && Global.Vendedor.BloqueiaPreco);
        }
    }
}
