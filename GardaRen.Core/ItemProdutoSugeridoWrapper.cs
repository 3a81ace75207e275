/*
 * Wraps a suggested product line, shown as an order item, and enforces the seller's discount limit
 * and a non-zero unit price while it is edited. Discount changes are clamped first to the seller's
 * percentage cap and then to the value left under that cap across the whole order, with
 * RaiseAllPropertiesChanged after each correction so the view re-reads the item. Unlike the
 * order-line wrapper it has no stock check and does not rebuild the order's list; adding the line
 * to the order is left to the parent view model through AddItem.
 */
using MvvmCross.Commands;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using GardaRen.Core.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;

namespace GardaRen.Core
{
    public class ItemProdutoSugeridoWrapper
    {
        private readonly ProdutoSugeridoViewModel _parent;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Unit price saved when the price field is touched, used to restore a zero entry.
        /// </summary>
        private decimal _precoUnitarioAntigo = 0;
        public ItemPedido ItemPedido { get; }

        public ItemProdutoSugeridoWrapper(ItemPedido item, ProdutoSugeridoViewModel parent, IDialogService dialogService)
        {
            item.PropertyChanged += Item_PropertyChanged;
            ItemPedido = item;
            _parent = parent;
            _dialogService = dialogService;
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PercDesconto" || e.PropertyName == "VlDescItemPed")
            {
                if (Global.Vendedor != null && ItemPedido.PercDesconto > Global.Vendedor.LimiteDesconto)
                {
                    ItemPedido.PercDesconto = Global.Vendedor.LimiteDesconto;
                    ItemPedido.RaiseAllPropertiesChanged();
                    _dialogService.Alert(String.Format("Não é possível aplicar um percentual de desconto acima do seu limite {0}%. Verifique.", Global.Vendedor.LimiteDesconto), "Não permitido");
                    // Returns after clamping so the value-based limit is not also applied in the
                    // same event.
                    return;
                }

                // Without a logged seller there is no limit to enforce.
                if (Global.Vendedor == null)
                    return;

                var valorProduto = _parent.Pedido.ValorProdutos;
                // Already-discounted value is the order's discount plus the discounts of lines for
                // other products in Global.ItensPedido.
                decimal vlDescTotal = _parent.Pedido.ValorDesconto, vlDescTmp = Global.ItensPedido.Where(w => w.CdProduto != ItemPedido.Produto.CdProdutoExterno).Sum(s => s.ValorDesconto), vlJaDescontado = vlDescTotal + vlDescTmp;
                // Example: 500 in products with a 10% limit allows 50; with 30 already used, 20
                // remains.
                var limiteDisponivel = valorProduto * (Global.Vendedor.LimiteDesconto / 100) - vlJaDescontado;

                if (limiteDisponivel < ItemPedido.ValorDesconto)
                {
                    // The new percentage comes from the remaining value over this line's quantity
                    // times unit price.
                    var percentualDisponivel = Commons.PercentualDisponivel(limiteDisponivel, ItemPedido.Quantidade * ItemPedido.PrUnitario);
                    var msg = String.Format("O funcionário atual não tem permissão para dar desconto superior ao limite máximo. Limite restante para este produto: {0}%", percentualDisponivel);

                    _dialogService.Alert(msg, "Desconto total superior ao limite máximo", "Ok");
                    ItemPedido.PercDesconto = percentualDisponivel;
                    ItemPedido.RaiseAllPropertiesChanged();
                }
            }
        }

        public IMvxCommand Touch
        {
            get
            {
                return new MvxCommand<EventArgs>(OnTouch);
            }
        }

        private void OnTouch(EventArgs e)
        {
            // The touch is consumed, blocking edits, whenever the order is not open.
            e.Handled = _parent.Pedido.Situacao != (int)Enumerador.SituacaoPedido.ABERTO;
        }

        public IMvxCommand TouchPreco
        {
            get
            {
                return new MvxCommand<EventArgs>(OnTouchPreco);
            }
        }

        private void OnTouchPreco(EventArgs e)
        {
            // Also blocked when the seller has BloqueiaPreco; the current price is remembered
            // before any edit.
            e.Handled = _parent.Pedido.Situacao != (int)Enumerador.SituacaoPedido.ABERTO || (Global.Vendedor != null && Global.Vendedor.BloqueiaPreco);
            _precoUnitarioAntigo = ItemPedido.PrUnitario;
        }

        public IMvxCommand FocusPreco
        {
            get
            {
                return new MvxCommand<FocusChangeEventArgs>(OnFocusPreco);
            }
        }

        private void OnFocusPreco(FocusChangeEventArgs e)
        {
            if (ItemPedido.PrUnitario == 0)
            {
                // A zero price falls back to the saved price, or to the product's sale price if
                // the saved one is not positive.
                ItemPedido.PrUnitario = _precoUnitarioAntigo > 0 ? _precoUnitarioAntigo : ItemPedido.Produto.PrVenda;

                _dialogService.Alert("O preço unitário deve ser maior que zero.", "Preço unitário inválido");
            }
        }

        public IMvxCommand AddItem
        {
            get
            {
                return new MvxCommand<EventArgs>(DoAddItem);
            }
        }

        public async void DoAddItem(EventArgs e)
        {
            // The line is handed to the parent as-is, with whatever quantity, price and discount
            // were set here.
            await _parent.AdicionarProdutoSugerido(ItemPedido);
        }
    }
}
