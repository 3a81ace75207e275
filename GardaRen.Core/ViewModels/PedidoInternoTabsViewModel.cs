/*
 * Builds the order header and item list view models through the MvvmCross container and exposes
 * them as two tab pages. Nothing here loads data into them.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Models;

namespace GardaRen.Core.ViewModels
{
    public class PedidoInternoTabsViewModel : BaseViewModel
    {
        public PedidoInternoTabsViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
            Vm1 = Mvx.IoCConstruct<PedidoInternoViewModel>();
            Vm2 = Mvx.IoCConstruct<ItensPedidoInternoViewModel>();
        }

        public BaseViewModel<Pedido> Vm1 { get; set; }
        public BaseViewModel<Pedido> Vm2 { get; set; }

    }
}
