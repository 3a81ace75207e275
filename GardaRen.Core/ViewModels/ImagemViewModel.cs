/*
 * Holds the Pedido received on navigation and hands it back on a back press. It returns to the
 * internal-order product addition list when Global.TipoPedido is PedidoInterno, and to the regular
 * addition list otherwise.
 */
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class ImagemViewModel : BaseViewModel<Pedido>
    {
        private IDataService<Produto> _dataService;
        private IDialogService _dialogService;

        private Pedido _pedido;
        public Pedido Pedido
        {
            get { return _pedido; }
            set { this.RaiseAndSetIfChanged(ref _pedido, value); }
        }

        public ImagemViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Produto>();
            _dialogService = dialogService;
        }

        public override void Prepare(Pedido pedido)
        {
            // The order is stored before base.Prepare so the back navigation always has a Pedido
            // to pass on.
            Pedido = pedido;
            base.Prepare();
        }

        public override void VoltarPressionado()
        {
            if (Global.TipoPedido == TipoPedido.PedidoInterno)
                NavigationService.Navigate<ProdutoListaAdicaoPedidoInternoViewModel, Pedido>(_pedido);
            else
                NavigationService.Navigate<ProdutoListaAdicaoViewModel, Pedido>(_pedido);
        }
    }
}
