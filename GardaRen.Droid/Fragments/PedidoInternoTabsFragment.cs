/*
 * An MvvmCross tabs activity, despite its name, that builds two tabs for an internal order using
 * the FragPedidoInternoTabs layout and its view_pager. AddTabs gives each tab its own child view
 * model: Vm1 for the order data and Vm2 for its items.
 */
using Android.OS;
using MvvmCross.Droid.Support.V4;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    public class PedidoInternoTabsFragment : MvxTabsFragmentActivity
    {
        public PedidoInternoTabsFragment()
            : base(Resource.Layout.FragPedidoInternoTabs, Resource.Id.view_pager)
        {
        }

        /// <summary>
        /// The cast throws if the bound view model is not a PedidoInternoTabsViewModel.
        /// </summary>
        public PedidoInternoTabsViewModel PedidoInternoTabsViewModel => (PedidoInternoTabsViewModel)ViewModel;

        protected override void AddTabs(Bundle args)
        {
            AddTab<PedidoInternoFragment>("Tab1", "Dados do Pedido", args, PedidoInternoTabsViewModel.Vm1);
            AddTab<ItensPedidoInternoFragment>("Tab2", "Itens do Pedido", args, PedidoInternoTabsViewModel.Vm2);
        }
    }
}
