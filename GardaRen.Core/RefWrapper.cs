/*
 * Wraps one DocumentoReferenciado as a list row of the referenced-documents screen. Deletion is
 * confirmed in a dialog and only allowed while the parent's order is open. Confirming removes the
 * wrapper from the parent's list and reports the removed document through
 * DocumentoReferenciadoExcluido.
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
    public class RefWrapper
    {
        RefNfeViewModel _parent;
		IDialogService _dialogService;
        public DocumentoReferenciado DocumentoReferenciado { get; }
        /// <summary>
        /// Optional callback, invoked after removal with the removed document; nothing is invoked
        /// when it is null.
        /// </summary>
        public Action<DocumentoReferenciado> DocumentoReferenciadoExcluido { get; set; }

        public RefWrapper(DocumentoReferenciado item, RefNfeViewModel parent, IDialogService dialogService)
        {
            DocumentoReferenciado = item;
            _parent = parent;
            _dialogService = dialogService;
        }

        public IMvxCommand ExcluiItem => new MvxCommand(DoExcluiItem);

        public IMvxCommand Touch => new MvxCommand<EventArgs>(OnTouch);
            

        void DoExcluiItem()
        {
            // Deletion needs the order in Aberto and a non-null list, which
            // ExcluirDocumentoReferenciado removes from.
            if (_parent.Pedido.Situacao == SituacaoMovimento.Aberto && _parent.DocumentoReferenciadoList != null)
                _dialogService.Alert("A ação não poderá ser cancelada.", "Deseja excluir o documento referenciado?", "Sim", "Não", ExcluirDocumentoReferenciado);
            else
                _dialogService.Alert($"Não é possível excluir documentos referenciados de um movimento '{_parent.Pedido.SituacaoExtenso}'. Apenas movimentos 'Abertos' podem ser alterados.", "Não permitido", "OK");
        }

        void ExcluirDocumentoReferenciado(object obj)
        {
            // The wrapper itself, not the document, is what the parent's list holds.
            _parent.DocumentoReferenciadoList.Remove(this);
            DocumentoReferenciadoExcluido?.Invoke(DocumentoReferenciado);
        }

        void OnTouch(EventArgs e)
        {
            // The touch is left unhandled while the order is open and marked handled otherwise.
            if (_parent.Pedido.Situacao == SituacaoMovimento.Aberto)
                e.Handled = false;
            else e.Handled = true;
        }
    }
}
