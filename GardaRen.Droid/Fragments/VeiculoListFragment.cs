/*
 * Shows the vehicle list in the main page container. It is laid out vertically with a wrapping
 * linear layout manager, paged by an endless scroll listener tied to the view model, and separated
 * by item decorations.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;
using GardaRen.Droid;
using GardaRen.Core.Helpers;
using MvvmCross.Platforms.Android.Binding.Views;
using Android.Support.V7.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using GardaRen.Droid.Assets;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.page_container, false)]
    [Register("gardaren.droid.fragments.VeiculoListFragment")]
    public class VeiculoListFragment : BaseFragment<VeiculoListViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            HasOptionsMenu = true;

            ((Activity)Activity).Title = "Lista de Veículos";

            View view = base.OnCreateView(inflater, container, savedInstanceState);

            // The RecyclerView id tarefaslist is the same one the person, report and visit lists
            // look up in their own layouts.
            var listaView = view.FindViewById<MvxRecyclerView>(Resource.Id.tarefaslist);
            WrapLinearLayoutManager lManager = new WrapLinearLayoutManager(Context, LinearLayoutManager.Vertical, false);

            listaView.SetLayoutManager(lManager);

            // The listener shares the list's layout manager so its position checks match what is
            // on screen, and it receives null in place of a Context.
            listaView.AddOnScrollListener(new EndlessRecyclerScrollListener(lManager, this.ViewModel, null));
            listaView.AddItemDecoration(new SimpleItemDecoration(Context));

            var fab = view.FindViewById<Android.Support.Design.Widget.FloatingActionButton>(Resource.Id.fab);

            return view;
        }

        protected override int FragmentId => Resource.Layout.veiculo_list_fragment;
    }
}
