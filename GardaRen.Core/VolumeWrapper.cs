/*
 * Wraps one Volume as a list row of the volumes screen. Deletion is confirmed in a dialog and only
 * allowed while the parent's order is open. Confirming removes the wrapper from VolumeList and
 * reports the removed volume through VolumeExcluido.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Commands;
using GardaRen.Core.Helpers;
using GardaRen.Core.ViewModels;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core
{
    public class VolumeWrapper
    {
        VolumesNfeViewModel _parent;
		IDialogService _dialogService;
        public Volume Volume { get; }
        /// <summary>
        /// Optional callback receiving the removed Volume; skipped when null.
        /// </summary>
        public Action<Volume> VolumeExcluido { get; set; }

        public VolumeWrapper(Volume item, VolumesNfeViewModel parent, IDialogService dialogService)
        {
            Volume = item;
            _parent = parent;
            _dialogService = dialogService;
        }

        public IMvxCommand ExcluiItem => new MvxCommand(DoExcluiItem);

        public IMvxCommand Touch => new MvxCommand<EventArgs>(OnTouch);
            

        void DoExcluiItem()
        {
            // Both an open order and a non-null VolumeList are required, because the confirmation
            // callback removes from that list.
            if (_parent.Pedido.Situacao == SituacaoMovimento.Aberto && _parent.VolumeList != null)
                _dialogService.Alert("A ação não poderá ser cancelada.", "Deseja excluir o volume?", "Sim", "Não", ExcluirVolume);
            else
                _dialogService.Alert($"Não é possível excluir volumes de um movimento '{_parent.Pedido.SituacaoExtenso}'. Apenas movimentos 'Abertos' podem ser excluídos.", "Não permitido", "OK");
        }

        void ExcluirVolume(object obj)
        {
            // The list holds wrappers, so this instance is removed, not the Volume.
            _parent.VolumeList.Remove(this);
            VolumeExcluido?.Invoke(Volume);
        }

        void OnTouch(EventArgs e)
        {
            // An open order leaves the touch unhandled; any other situation marks it handled.
            if (_parent.Pedido.Situacao == SituacaoMovimento.Aberto)
                e.Handled = false;
            else e.Handled = true;
        }
    }
}
