/*
 * Row wrapper for one detail line of a service order. A change on the detail model makes the
 * parent re-announce OrdemServico so bindings refresh. Delete and edit both refuse when the
 * order's situation is marked emitted. Delete then confirms through a dialog whose callback passes
 * a saved line to the parent's ExcluirItem and removes the line from the bound wrapper list and
 * from the order's ItemDetalheOSList. Edit hands the model to the parent's EditarItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class ItemDetalheOrdemServicoWrapper
    {
        private readonly ItensDetalheOrdemServicoViewModel _parent;
        private IDialogService _dialogService;

        public ItemDetalheOrdemServico ItemDetalheOrdemServico { get; }

        public ItemDetalheOrdemServicoWrapper(ItemDetalheOrdemServico item, ItensDetalheOrdemServicoViewModel parent, IDialogService dialogService)
        {
            item.PropertyChanged += Item_PropertyChanged;

            ItemDetalheOrdemServico = item;
            _parent = parent;
            _dialogService = dialogService;
        }

        void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_parent.ItemDetalheOrdemServicoList != null)
            {
                // The null check on the wrapper list skips the notice while the parent has no list
                // yet.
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

        public IMvxCommand EditaItem
        {
            get
            {
                return new MvxCommand(() => DoEditaItem());
            }
        }

        private void DoExcluiItem()
        {
            if (_parent.OrdemServico.SituacaoOrdemServico != null && _parent.OrdemServico.SituacaoOrdemServico.Emitida)
            {
                _dialogService.Alert("Não é possível excluir os detalhes de uma O. S. emitida.", "Não permitido", "OK");
                return;
            }
            _dialogService.Alert("A ação não poderá ser cancelada.", "Deseja excluir o detalhe do serviço da O.S.?", "Sim", "Não", ExcluirItemOrdem);
        }

        private void ExcluirItemOrdem(object obj)
        {
            // A positive internal code marks a saved detail. Only those reach the parent's
            // ExcluirItem, and unsaved ones are just removed from the lists.
            if (ItemDetalheOrdemServico != null && ItemDetalheOrdemServico.CdItemDetalheOrdemServicoInterno > 0)
            {
                _parent.ExcluirItem(ItemDetalheOrdemServico);
            }

            _parent.ItemDetalheOrdemServicoList.Remove(this);
            _parent.RaisePropertyChanged(() => _parent.OrdemServico);

            // A reference match is tried first. The id fallback only matches positive codes, so
            // two unsaved details with code 0 are never confused.
            ItemDetalheOrdemServico pedServ = _parent.OrdemServico.ItemDetalheOSList.FirstOrDefault(s => ReferenceEquals(s, ItemDetalheOrdemServico))
                ?? _parent.OrdemServico.ItemDetalheOSList.FirstOrDefault(s => s.CdItemDetalheOrdemServicoInterno > 0 && s.CdItemDetalheOrdemServicoInterno == ItemDetalheOrdemServico.CdItemDetalheOrdemServicoInterno);

            if (pedServ != null)
            {
                _parent.OrdemServico.ItemDetalheOSList.Remove(pedServ);
            }

            _parent.RaisePropertyChanged(() => _parent.OrdemServico);
        }

        /// <summary>
        /// This is async void so it can run from a command with no task to return, and the command
        /// does not wait for EditarItem to finish.
        /// </summary>
        private async void DoEditaItem()
        {
            if (_parent.OrdemServico.SituacaoOrdemServico != null && _parent.OrdemServico.SituacaoOrdemServico.Emitida)
            {
                _dialogService.Alert("Não é possível editar os detalhes de uma O. S. emitida.", "Não permitido", "OK");
                return;
            }
            await _parent.EditarItem(ItemDetalheOrdemServico);
        }
    }
}
