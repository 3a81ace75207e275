/*
 * Row wrapper for one product item of a service order that enforces two rules as the item changes.
 * Quantity may not exceed available stock when the global no-negative setting is on, and discounts
 * may not exceed the current employee's limit. Both rules correct the item in place and alert the
 * user, and those corrections can raise further change notices into the same handler. Deletion is
 * blocked for emitted orders, confirmed by dialog, and clears the item from the parent's storage,
 * the wrapper list and the order's ItemOSList. Price touches and description edits are also routed
 * from here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System.ComponentModel;
using Acr.UserDialogs;
using GardaRen.Core.Helpers;

namespace GardaRen.Core.ViewModels
{
    public class ItemOrdemServicoWrapper
    {
        private readonly ItensOrdemServicoViewModel _parent;
        private IDialogService _dialogService;

        public ItemOrdemServico ItemOrdemServico { get; }

        private decimal _precoUnitarioAntigo;
        /// <summary>
        /// Quantity passed in at construction and subtracted from the product's stock to get what
        /// is available; the alert labels it as already in order.
        /// </summary>
        private decimal _quantidadeOrdem;

        public ItemOrdemServicoWrapper(ItemOrdemServico item, ItensOrdemServicoViewModel parent, IDialogService dialogService, decimal qtOrdem)
        {
            item.PropertyChanged += Item_PropertyChanged;
            ItemOrdemServico = item;
            _parent = parent;
            _quantidadeOrdem = qtOrdem;
            _dialogService = dialogService;
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ItemOrdemServico.Quantidade) && Global.NaoPermitirNegativarPedido)
            {
                // Example: stock 10 with 4 already in order leaves 6, so a quantity of 7 is set to
                // 0. If the handler runs again for that assignment, the quantity > 0 test lets it
                // through.
                if (ItemOrdemServico.Quantidade > 0 && ItemOrdemServico.Quantidade > ItemOrdemServico.Produto.QuantidadeEstoque - _quantidadeOrdem)
                {
                    string msg = $"O estoque seria negativado, a quantidade em estoque disponível é de {ItemOrdemServico.Produto.QuantidadeEstoque - _quantidadeOrdem}."
                                 + $"\nDisponível: {ItemOrdemServico.Produto.QuantidadeEstoque} - Em pedido: {_quantidadeOrdem}.\nA quantidade da O.S. para este produto foi zerada.";
                    ItemOrdemServico.Quantidade = 0;
                    _dialogService.Alert(msg, "Não permitido", "Ok");
                    // Returning here skips the parent refresh below for this notice.
                    return;
                }
            }
            if (e.PropertyName == nameof(ItemOrdemServico.PercDesconto) || e.PropertyName == nameof(ItemOrdemServico.VlDescItemOS))
            {
                // A percentage above the employee's limit is clamped to the limit. With no
                // employee set, no discount check runs.
                if (Global.Vendedor != null && ItemOrdemServico.PercDesconto > Global.Vendedor.LimiteDesconto)
                {
                    ItemOrdemServico.PercDesconto = Global.Vendedor.LimiteDesconto;
                    _dialogService.Alert($"Não é possível aplicar um percentual de desconto acima do seu limite {Global.Vendedor.LimiteDesconto}%. Verifique.", "Não permitido", "OK");
                }
                else if (Global.Vendedor != null)
                {
                    decimal somaTotalProdutos = _parent.OrdemServico.ValorProdutos;
                    decimal somaTotalDescontos = _parent.OrdemServico.ValorDesconto;
                    // This adds the discounts of the other items, skipping those whose CdProduto
                    // equals this product's external code.
                    decimal somaDescontoServicos = _parent.OrdemServico.ItemOSList.Where(w => w.CdProduto != ItemOrdemServico.Produto.CdProdutoExterno).Sum(s => s.ValorDesconto);
                    decimal somaTotalDesconto = somaTotalDescontos + somaDescontoServicos;

                    // Example: a products total of 1000 and a 10% limit allow 100. With 30 of
                    // order discount and 20 on other items, 50 remains, so an item discount of 60
                    // is cut to the percentage Commons.PercentualDisponivel gives for 50 over
                    // quantity times unit price.
                    decimal descontoDisponivel = (somaTotalProdutos * (Global.Vendedor.LimiteDesconto / 100)) - somaTotalDesconto;
                    if (descontoDisponivel < ItemOrdemServico.ValorDesconto)
                    {
                        decimal percentualDisponivel = Commons.PercentualDisponivel(descontoDisponivel, ItemOrdemServico.Quantidade * ItemOrdemServico.PrUnitario);
                        string msgTemp = $"O funcionário atual não tem permissão para dar desconto superior ao limite máximo. Limite restante para este produto: {percentualDisponivel}%";
                        _dialogService.Alert(msgTemp, "Desconto total superior ao limite máximo", "Ok");
                        ItemOrdemServico.PercDesconto = percentualDisponivel;
                    }
                }
            }

            if (_parent.ItemOrdemServicoList != null)
            {
                _parent.RaisePropertyChanged(() => _parent.OrdemServico);                
            }
        }

        public IMvxCommand ExcluiItem
        {
            get
            {
                return new MvxCommand(() => DoExcluiItem());
            }
        }

        private void DoExcluiItem()
        {

            if (_parent.OrdemServico.SituacaoOrdemServico != null && _parent.OrdemServico.SituacaoOrdemServico.Emitida)
            {
                _dialogService.Alert("Não é possível excluir itens de uma O. S. emitida.", "Não permitido", "OK");
                return;
            }
            _dialogService.Alert("A ação não poderá ser cancelada.", "Deseja excluir o item da O.S.?", "Sim", "Não", ExcluirItemOrdem);
        }

        private void ExcluirItemOrdem(object obj)
        {
            // Only a saved item, one with a positive internal code, is passed to the parent for
            // removal from storage.
            if (ItemOrdemServico != null && ItemOrdemServico.CdItemOrdemServicoInterno > 0)
            {
                _parent.ExcluirItem(ItemOrdemServico);
            }

            _parent.ItemOrdemServicoList.Remove(this);
            _parent.RaisePropertyChanged(() => _parent.OrdemServico);

            // A reference match is tried first, then a match on equal positive internal code, so
            // unsaved items with code 0 are never matched by id.
            ItemOrdemServico pedServ = _parent.OrdemServico.ItemOSList.FirstOrDefault(s => ReferenceEquals(s, ItemOrdemServico))
                ?? _parent.OrdemServico.ItemOSList.FirstOrDefault(s => s.CdItemOrdemServicoInterno > 0 && s.CdItemOrdemServicoInterno == ItemOrdemServico.CdItemOrdemServicoInterno);

            if (pedServ != null)
            {
                _parent.OrdemServico.ItemOSList.Remove(pedServ);
            }   
            // ValorDesconto is assigned its own value so its setter runs again after the item list
            // changed.
            _parent.OrdemServico.ValorDesconto = _parent.OrdemServico.ValorDesconto;
            _parent.RaisePropertyChanged(() => _parent.OrdemServico);
        }

        public IMvxCommand TouchPreco
        {
            get
            {
                return new MvxCommand<EventArgs>((e) => OnTouchPreco(e));
            }
        }

        private void OnTouchPreco(EventArgs e)
        {
            // Records the unit price at the moment the price field is touched.
            _precoUnitarioAntigo = ItemOrdemServico.PrUnitario;
        }

        public IMvxCommand AlterarDescricao
        {
            get
            {
                return new MvxCommand(() => DoAlterarDescricao());
            }
        }

        public async void DoAlterarDescricao()
        {
            // Description editing is left entirely to the parent, which receives this item's
            // model.
            await _parent.AlterarDescricaoProduto(ItemOrdemServico);
        }
    }
}
