/*
 * Wraps one order line for the order-items screen and enforces sales rules whenever the line
 * changes: a stock check on quantity, the seller's discount limit, and a non-zero unit price. Each
 * change to the wrapped item flows through Item_PropertyChanged, which may correct the item and
 * alert, then rebuilds the parent order's item list from Global.ItensPedido and recomputes the
 * payment-condition surcharge or discount. Deletion asks for confirmation and then removes the
 * line from Global.ItensPedido, the parent's wrapper list and the order, in that order. Touch and
 * focus commands let the view block edits on orders that are not open.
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
    public class ItemPedidoWrapper
    {
        private readonly ItensPedidoViewModel _parent;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Quantity of this product already committed in the order, given by the caller; it is
        /// subtracted from stock to get what is still available.
        /// </summary>
        private decimal _quantidadePedido = 0;
        /// <summary>
        /// Unit price captured when the price field is touched, so a zero entry can be rolled back
        /// to it.
        /// </summary>
        private decimal _precoUnitarioAntigo = 0;
        public ItemPedido ItemPedido { get; }

        public ItemPedidoWrapper(ItemPedido item, ItensPedidoViewModel parent, IDialogService dialogService, decimal qtPedido)
        {
            item.PropertyChanged += Item_PropertyChanged;
            ItemPedido = item;
            _parent = parent;
            _quantidadePedido = qtPedido;
            _dialogService = dialogService;
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Example: stock 10, already in order 4, so 6 are available; entering 7 trips this
            // check, while entering 6 does not. The Quantidade > 0 test means a zero quantity
            // never trips it, including the zero written just below.
            if (e.PropertyName == "Quantidade" && Global.NaoPermitirNegativarPedido && ItemPedido.Quantidade > 0 && ItemPedido.Quantidade > (ItemPedido.Produto.QuantidadeEstoque - _quantidadePedido))
            {
                var mensagem = string.Format("O estoque seria negativado, a quantidade em estoque disponível é de {0}.\nDisponível: {1} - Em pedido: {2}.\nA quantidade de pedido para este produto foi zerada.", ItemPedido.Produto.QuantidadeEstoque - _quantidadePedido, ItemPedido.Produto.QuantidadeEstoque, _quantidadePedido);

                ItemPedido.Quantidade = 0;

                _dialogService.Alert(mensagem, "Não permitido", "Ok");

                // Returning here skips the list rebuild and AplicarIndice below, so a rejected
                // quantity does not refresh the order totals.
                return;
            }
            if (e.PropertyName == "PercDesconto" || e.PropertyName == "VlDescItemPed")
            {

                if (Global.Vendedor != null && ItemPedido.PercDesconto > Global.Vendedor.LimiteDesconto)
                {
                    // Clamps the percentage to the seller's limit before alerting; percentages at
                    // or below the limit fall through to the value-based check instead.
                    ItemPedido.PercDesconto = Global.Vendedor.LimiteDesconto;

                    _dialogService.Alert(String.Format("Não é possível aplicar um percentual de desconto acima do seu limite {0}%. Verifique.", Global.Vendedor.LimiteDesconto), "Não permitido");

                }
                else if (Global.Vendedor != null)
                {
                    var valorProduto = _parent.Pedido.ValorProdutos;
                    // The order's own discount plus the discounts of every line belonging to other
                    // products (lines for this product are excluded by comparing CdProduto with
                    // CdProdutoExterno).
                    decimal vlDescTotal = _parent.Pedido.ValorDesconto, vlDescTmp = Global.ItensPedido.Where(w => w.CdProduto != ItemPedido.Produto.CdProdutoExterno).Sum(s => s.ValorDesconto), vlJaDescontado = vlDescTotal + vlDescTmp;
                    // Example: products worth 1000 with a 10% limit allow 100; if 60 is already
                    // discounted, 40 remains for this line.
                    var limiteDisponivel = valorProduto * (Global.Vendedor.LimiteDesconto / 100) - vlJaDescontado;

                    // With 40 remaining and a line discount of 50, the percentage is cut to
                    // whatever Commons.PercentualDisponivel gives for 40 over quantity times unit
                    // price.
                    if (limiteDisponivel < ItemPedido.ValorDesconto)
                    {
                        var percentualDisponivel = Commons.PercentualDisponivel(limiteDisponivel, ItemPedido.Quantidade * ItemPedido.PrUnitario);
                        var msg = String.Format("O funcionário atual não tem permissão para dar desconto superior ao limite máximo. Limite restante para este produto: {0}%", percentualDisponivel);

                        _dialogService.Alert(msg, "Desconto total superior ao limite máximo", "Ok");

                        ItemPedido.PercDesconto = percentualDisponivel;
                    }
                }
            }
            // Runs after every change that is not rejected by the stock check, so order totals
            // follow any field of the item; the list is rebuilt as a new collection so bindings
            // see a fresh instance.
            if (_parent.ItemPedidoList != null)
            {
                _parent.Pedido.ItemPedidoList = new MvvmCross.ViewModels.MvxObservableCollection<ItemPedido>(Global.ItensPedido);
                _parent.RaisePropertyChanged(() => _parent.Pedido);
            }

            AplicarIndice();
        }

        public IMvxCommand ExcluiItem
        {
            get
            {
                // A new command is created on each read of the property.
                return new MvxCommand(DoExcluiItem);
            }
        }
        private void DoExcluiItem()
        {
            // The wording says "orçamento" only when the order has an active exchange and budgets
            // are shown; otherwise it says "pedido".
            var tipo = _parent.Pedido.TrocaAtiva && Global.ExibeOrcamento ? "orçamento" : "pedido";
            if (_parent.Pedido.Situacao == (int)Enumerador.SituacaoPedido.ABERTO && _parent.ItemPedidoList != null)
            {
                // Deletion happens only if the user picks "Sim", which calls ExcluirItemPedido.
                _dialogService.Alert("A ação não poderá ser cancelada.", $"Deseja excluir o item do {tipo}?", "Sim", "Não", ExcluirItemPedido);
            }
            else
            {
                // The interpolated string leaves a literal {0} (from the doubled braces), which
                // String.Format then fills with the order's status text.
                _dialogService.Alert(String.Format($"Não é possível excluir itens de um {tipo} '{{0}}'. Apenas {tipo}s 'Abertos' podem ser excluídos.", _parent.Pedido.SituacaoExtenso), "Não permitido");
            }
        }

        public IMvxCommand AlterarDescricao
        {
            get
            {
                return new MvxCommand(DoAlterarDescricao);
            }
        }

        public async void DoAlterarDescricao()
        {
            await _parent.AlterarDescricaoProduto(ItemPedido);
        }

        private void ExcluirItemPedido(object obj)
        {
            if (Global.AdicaoSeparadaTablet)
            {
                // In separate-addition mode only the one line with this internal code is targeted;
                // SingleOrDefault throws if more than one line shares it.
                var itemPedido = Global.ItensPedido.Where(w => w.CdItemPedidoInterno == ItemPedido.CdItemPedidoInterno).SingleOrDefault();

                // Lines with an internal code of zero or less are not passed to the parent's
                // ExcluirItem, but they are still dropped from Global.ItensPedido below.
                if (itemPedido != null && itemPedido.CdItemPedidoInterno > 0)
                {
                    _parent.ExcluirItem(itemPedido);
                }
            }
            else
            {
                // Otherwise every line of the same product is deleted, not just this wrapper's
                // line.
                foreach (var wrapper in Global.ItensPedido.Where(w => w.CdProduto == ItemPedido.Produto.CdProdutoExterno))
                {
                    if (wrapper.CdItemPedidoInterno > 0)
                        _parent.ExcluirItem(wrapper);
                }
            }

            // Uses the same mode test as above, so the in-memory list loses exactly the lines that
            // were considered for deletion.
            Global.ItensPedido.RemoveAll(r => Global.AdicaoSeparadaTablet ? r.CdItemPedidoInterno == ItemPedido.CdItemPedidoInterno : r.CdProduto == ItemPedido.Produto.CdProdutoExterno);
            _parent.ItemPedidoList.Remove(this);
            _parent.RaisePropertyChanged(() => _parent.Pedido);
            _parent.Pedido.ItemPedidoList = new MvvmCross.ViewModels.MvxObservableCollection<ItemPedido>(Global.ItensPedido);
            // Recomputed after the list is rebuilt so the percentages match the remaining items.
            AplicarIndice();
            _parent.Pedido.ValorDesconto = _parent.Pedido.ValorDesconto; //apenas para atualizar o valor total
            _parent.RaisePropertyChanged(() => _parent.Pedido);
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
            // Marking the touch handled blocks editing whenever the order is not open.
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
            // Price editing is also blocked for a seller with BloqueiaPreco; the current price is
            // saved either way.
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
                // A zero price reverts to the saved price, or to the product's sale price if
                // nothing positive was saved.
                ItemPedido.PrUnitario = _precoUnitarioAntigo > 0 ? _precoUnitarioAntigo : ItemPedido.Produto.PrVenda;

                _dialogService.Alert("O preço unitário deve ser maior que zero.", "Preço unitário inválido");
            }
        }

        private void AplicarIndice()
        {
            // With no payment condition the index is 1, which clears both percentages.
            var indice = _parent.Pedido.CondicaoPagamento?.Indice ?? 1;

            if (_parent.AplicarIndice)
            {
                if (indice < 1)
                {
                    _parent.Pedido.PercentualAcrescimo = 0.00M;
                    // Example: index 0.95 gives a 5% discount and no surcharge.
                    _parent.Pedido.PercentualDesconto = 100 - (indice * 100);
                }
                else if (indice > 1)
                {
                    _parent.Pedido.PercentualDesconto = 0.00M;
                    // Example: index 1.10 gives a 10% surcharge and no discount.
                    _parent.Pedido.PercentualAcrescimo = (indice * 100) - 100;
                }
                else
                {
                    _parent.Pedido.PercentualDesconto = 0.00M;
                    _parent.Pedido.PercentualAcrescimo = 0.00M;
                }
            }
        }
    }
}
