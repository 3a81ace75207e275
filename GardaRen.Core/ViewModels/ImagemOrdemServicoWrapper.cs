/*
 * Per-image row wrapper for a service order's image list. It watches its image model and has the
 * parent view model re-announce OrdemServico whenever any property changes. Deleting first refuses
 * emitted orders, then shows a confirmation dialog. Its callback removes the image from the
 * parent's bound list and from the order's own ImagemOSList, passes it to the parent when it was
 * saved, and deletes its file from disk.
 */
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System.IO;

namespace GardaRen.Core.ViewModels
{
    public class ImagemOrdemServicoWrapper
    {
        private readonly ImagensOrdemServicoViewModel _parent;
        private IDialogService _dialogService;

        public ImagemOrdemServico ImagemOrdemServico { get; }

        public ImagemOrdemServicoWrapper(ImagemOrdemServico item, ImagensOrdemServicoViewModel parent, IDialogService dialogService)
        {
            item.PropertyChanged += Item_PropertyChanged;

            ImagemOrdemServico = item;
            _parent = parent;
            _dialogService = dialogService;
        }

        void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_parent.ImagemOrdemServicoList != null)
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
            // Emitted orders are read-only here, and a null SituacaoOrdemServico counts as not
            // emitted.
            if (_parent.OrdemServico.SituacaoOrdemServico != null && _parent.OrdemServico.SituacaoOrdemServico.Emitida)
            {
                _dialogService.Alert("Não é possível excluir a imagem de uma O. S. emitida.", "Não permitido", "OK");
                return;
            }
            _dialogService.Alert("Deseja realmente remover a imagem?\n\nEsta ação não poderá ser desfeita.", "Remover Imagem", "Sim", "Não", ExcluirItemOrdem);
        }

        private void ExcluirItemOrdem(object obj)
        {
            // Only an image with a positive internal code is handed to the parent's ExcluirItem; a
            // new, unsaved image is just dropped from the lists.
            if (ImagemOrdemServico != null && ImagemOrdemServico.CdImagemOrdemServicoInterno > 0)
            {
                _parent.ExcluirItem(ImagemOrdemServico);
            }

            _parent.ImagemOrdemServicoList.Remove(this);
            _parent.RaisePropertyChanged(() => _parent.OrdemServico);

            // The order's list is matched by reference or by equal positive internal code, since
            // it may hold a different instance for the same saved image.
            ImagemOrdemServico imgOs = _parent.OrdemServico.ImagemOSList.FirstOrDefault(s => ReferenceEquals(s, ImagemOrdemServico) || (ImagemOrdemServico.CdImagemOrdemServicoInterno > 0 && s.CdImagemOrdemServicoInterno == ImagemOrdemServico.CdImagemOrdemServicoInterno));
            if (imgOs != null)
            {
                _parent.OrdemServico.ImagemOSList.Remove(imgOs);
            }

            // The file check keeps File.Delete from running on a path that no longer exists.
            if (File.Exists(ImagemOrdemServico.ImagePath))
            {
                File.Delete(ImagemOrdemServico.ImagePath);
            }

            _parent.RaisePropertyChanged(() => _parent.OrdemServico);
        }
    }
}
