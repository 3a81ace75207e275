/*
 * Wraps a catalog product for a list row and offers a command to preview its image in a dialog.
 * The order-of-purchase flag on the product is set once, when the wrapper is built.
 */
using MvvmCross.Commands;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using GardaRen.Core.ViewModels;

namespace GardaRen.Core
{
    public class ProdutoNormalWrapper
    {
        private Produto _produto;
        private readonly ProdutoListViewModel _parent;
        private readonly IDialogService _dialogService;

        public ProdutoNormalWrapper(Produto item, ProdutoListViewModel parent, IDialogService dialogService)
        {
            // True only when ordering is shown and the seller's access type is 1; the seller is
            // read only when the first condition holds.
            item.OrdemCompra = (Global.ExibeOrdemCompra && Global.Vendedor.TipoAcesso == 1) ? true : false;
            _produto = item;
            _parent = parent;
            _dialogService = dialogService;
        }

        public IMvxCommand TouchImagemPreview
        {
            get
            {
                return new MvxCommand(DoImagemPreview);
            }
        }

        private void DoImagemPreview()
        {
            _dialogService.AlertImagem(Produto.ImagePath);
        }

        public Produto Produto
        {
            get { return _produto; }
        }
    }
}
