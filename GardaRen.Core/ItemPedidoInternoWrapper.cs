/*
 * Wraps one order item as a row of the internal-order item list and exposes delete and edit
 * commands for it. Any property change on the item copies the shared Global.ItensPedido list into
 * the parent order and raises Pedido, so bound totals refresh. Deleting runs permission and status
 * checks, then shows a yes/no dialog whose yes callback removes the item from the parent, from the
 * shared list and from the parent's row list. Editing awaits the parent's editor, then recomputes
 * the accompaniment value and raises the derived properties again.
 */
using System;
using System.ComponentModel;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using GardaRen.Core.ViewModels;

namespace GardaRen.Core
{
    public class ItemPedidoInternoWrapper
    {
        ItensPedidoInternoViewModel _parent;
        IDialogService _dialogService;
        ItemPedido _itemPedido;
        /// <summary>
        /// Set by the delete callback; if DoExcluiItem runs while it is set, that call only clears
        /// the flag and returns.
        /// </summary>
        bool _excluindoItem;

        public ItemPedidoInternoWrapper(ItemPedido item, ItensPedidoInternoViewModel parent, IDialogService dialogService)
        {
            item.PropertyChanged += Item_PropertyChanged;

            _excluindoItem = false;
            _itemPedido = item;
            _parent = parent;
            _dialogService = dialogService;
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_parent.ItemPedidoList != null)
            {
                // Replaces the order's collection with a fresh copy of the shared list rather than
                // editing it, so the shared list stays the source the order is rebuilt from.
                _parent.Pedido.ItemPedidoList = new MvxObservableCollection<ItemPedido>(Global.ItensPedido);
                _parent.RaisePropertyChanged(() => _parent.Pedido);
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
            if (_excluindoItem)
            {
                _excluindoItem = false;
                return;
            }

            // Only items that already have an internal code above 0 are protected here; new rows
            // with code 0 can still be deleted by a blocked seller.
            if (Global.Vendedor.BloqueiaExclusaoItensPedidos && _itemPedido.CdItemPedidoInterno > 0)
            {
				_excluindoItem = false;
                _dialogService.Alert("O usuário atual não tem permissão para excluir itens dos pedidos",
                                    "Usuário sem permissão", "OK");
                return;
            }

            // A status of 1 or 4, or a parent whose row list is not loaded, stops deletion before
            // the confirmation dialog.
            if (_parent.Pedido.Situacao == 1 || _parent.Pedido.Situacao == 4 || _parent.ItemPedidoList == null)
            {
                _dialogService.Alert(string.Format("Não é possível excluir itens de um pedido '{0}'. Apenas pedidos 'Abertos' podem ser excluídos.", _parent.Pedido.SituacaoExtenso),
                                    "Não permitido", "OK");
                return;
            }

            if (_parent.Pedido.Situacao == (int)PedidoStatus.ATENDIDO_PARCIAL && _itemPedido.CdItemPedidoExterno > 0)
            {
                _dialogService.Alert(
                    string.Format("Não é possível excluir itens já sincronizados de um pedido atendido parcial.", _parent.Pedido.SituacaoExtenso),
                    "Não é possível excluir o item", "OK");
                return;
            }

            _dialogService.Alert("A ação não poderá ser cancelada.",
                                "Deseja excluir o item do pedido?",
                                "Sim", "Não",
                                ExcluirItemPedido, NaoExcluir);
        }

        private void ExcluirItemPedido(Object obj)
        {
            _excluindoItem = true;
            
            // Matches by value, not by reference: rows with equal code, product, quantity and note
            // are interchangeable, and the first one found is the one deleted.
            var item = Global.ItensPedido.FirstOrDefault(
                w => w.CdItemPedidoInterno == ItemPedido.CdItemPedidoInterno 
                    && w.CdProduto == ItemPedido.CdProduto
                    && w.Quantidade == ItemPedido.Quantidade
                    && w.Observacao == ItemPedido.Observacao);

            // With no match, the parent and the shared list are left alone, but the row below is
            // still removed.
            if (item != null)
            {
                _parent.ExcluirItem(item);
                Global.ItensPedido.Remove(item);
            }

            _parent.ItemPedidoList.Remove(this);
            _parent.RaisePropertyChanged(() => _parent.Pedido);

            _excluindoItem = false;
        }

        private void NaoExcluir(Object obj)
        {
			_excluindoItem = false;
        }

        public IMvxCommand EditarItem
        {
            get
            {
                return new MvxCommand(DoEditarItem);
            }
        }

        private async void DoEditarItem()
        {            
            await _parent.EditarItem(_itemPedido);
            // Sums each accompaniment's Valor times the item quantity. With values 1.50 and 2.00
            // and quantity 3 this gives 4.50 + 6.00 = 10.50, and a null list gives 0.
            _itemPedido.ValorAcompanhamentos = _itemPedido.ItemAcompanhamentos?.Sum(s => s.Valor * _itemPedido.Quantidade) ?? 0;
            _itemPedido.RaisePropertyChanged("ModoPreparoConcat");
            _itemPedido.RaisePropertyChanged("ItemAcompanhamentos");
            _itemPedido.RaisePropertyChanged("TemModoPreparo");
            _parent.RaisePropertyChanged(() => _parent.Pedido);
        }

        public ItemPedido ItemPedido
        {
            get
            {
                return _itemPedido;
            }
        }
    }
}
