/*
 * Row wrapper for one counted stock item. Any change on the item makes the parent re-announce
 * ContagemEstoqueList. Deletion asks for confirmation, and the _excluindoItem flag is raised while
 * a delete runs and cleared by either dialog answer.
 */
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
namespace GardaRen.Core.ViewModels
{
    public class ItemContagemEstoqueWrapper
    {
        private readonly ContagemEstoqueViewModel _parent;
        private IDialogService _dialogService;
        /// <summary>
        /// When true, the next ExcluiItem call only clears the flag and shows no dialog.
        /// </summary>
        private bool _excluindoItem;

        public ItemContagemEstoque ItemContagemEstoque { get; }
        public ItemContagemEstoqueWrapper(ItemContagemEstoque item, ContagemEstoqueViewModel parent, IDialogService dialogService)
        {
            item.PropertyChanged += Item_PropertyChanged;

            _excluindoItem = false;
            ItemContagemEstoque = item;
            _parent = parent;
            _dialogService = dialogService;
        }

        private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_parent.ContagemEstoqueList != null)
            {
                _parent.RaisePropertyChanged(() => _parent.ContagemEstoqueList);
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
            if (_excluindoItem)
            {
                _excluindoItem = false;
                return;
            }
            _dialogService.Alert("A ação não poderá ser desfeita.", "Deseja excluir o item contado?", "Sim", "Não", (obj) => ExcluirItemContagem(obj), (obj) => NaoExcluir(obj));
        }

        private void ExcluirItemContagem(object obj)
        {
            _excluindoItem = true;
            // This expects at most one wrapper per CdProduto in the list, because SingleOrDefault
            // throws on a second match. The wrapper found is the one passed to the parent, while
            // this instance is the one removed from the list.
            ItemContagemEstoqueWrapper it = _parent.ContagemEstoqueList.SingleOrDefault(s => s.ItemContagemEstoque.CdProduto == ItemContagemEstoque.CdProduto);
            if (it != null)
            {
                _parent.ExcluirItem(it);
            }
            _parent.ContagemEstoqueList.Remove(this);
            _parent.RaisePropertyChanged(() => _parent.ContagemEstoqueList);
            // The flag is cleared again at the end, so a later delete request shows the dialog as
            // usual.
            _excluindoItem = false;
        }

        private void NaoExcluir(object obj)
        {
            _excluindoItem = false;
        }
    }
}
