/*
 * Hosts the employee screen in the main frame and hands its view model a callback that ends the
 * activity. Before it finishes the activity, FinalizaAtividade clears the shared order state:
 * Global.ItensPedido and the PedidoView that PedidoPagerPdvFragment caches. This way a later order
 * screen starts from an empty state.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Activities;
using GardaRen.Droid.Assets;
using GardaRen.Droid.Helpers;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.flMain)]
    [Register("gardaren.droid.fragments.FuncionarioFragment")]
    public class FuncionarioFragment : BaseFragment<FuncionarioViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;

            ((MainActivity)Activity).DrawerLayout.CloseDrawers();

            // The view model invokes this action when it is done; it is assigned before the view
            // is inflated.
            ViewModel.FinalizaAtividadeAction = FinalizaAtividade;

            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public void FinalizaAtividade()
        {
            Global.ItensPedido = null;

            // Clearing the cached view makes the next PedidoPagerPdvFragment inflate and wire a
            // new pager instead of reusing the old one.
            PropriedadesEstaticas.PedidoView = null;

            Activity.Finish();
        }

        protected override int FragmentId => Resource.Layout.FragFuncionario;
    }
}
