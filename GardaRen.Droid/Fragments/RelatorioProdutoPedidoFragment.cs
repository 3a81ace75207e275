/*
 * Shows the products-in-orders report list with endless scrolling and an image-aware adapter. A
 * filter menu item toggles the view model's filter and then updates its own icon to match.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;
using GardaRen.Droid;
using GardaRen.Core.Helpers;
using MvvmCross.Platforms.Android.Binding.Views;
using Android.Support.V7.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.Design.Widget;
using GardaRen.Droid.Assets;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.page_container, false)]
    [Register("gardaren.droid.fragments.RelatorioProdutoPedidoFragment")]
    public class RelatorioProdutoPedidoFragment : BaseFragment<RelatorioProdutoPedidoViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            // HasOptionsMenu must be true for Android to call the menu overrides below.
            HasOptionsMenu = true;

            ((Activity)Activity).Title = "Produtos em Pedido";            

            View view = base.OnCreateView(inflater, container, savedInstanceState);

            var listaView = view.FindViewById<MvxRecyclerView>(Resource.Id.tarefaslist);
            WrapLinearLayoutManager lManager = new WrapLinearLayoutManager(Context, LinearLayoutManager.Vertical, false);

            listaView.SetLayoutManager(lManager);

            // Unlike the person, vehicle and visit lists, this listener is given the Context; no
            // item decoration is added here.
            listaView.AddOnScrollListener(new EndlessRecyclerScrollListener(lManager, this.ViewModel, Context));

            // The adapter receives this fragment's binding context cast to
            // IMvxAndroidBindingContext.
            listaView.Adapter = new ImageListAdapter(Context, BindingContext as IMvxAndroidBindingContext);

            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.relprodutopedido_menu, menu);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.alternarfiltro:
                    // The command runs before the icon is chosen, so FiltroVisivel is read after
                    // the toggle: visible shows the filter_list icon, hidden shows filter_none.
                    ViewModel.AlternaFiltro.Execute();
                    item.SetIcon(ContextCompat.GetDrawable(Context, ViewModel.FiltroVisivel ? Resource.Drawable.baseline_filter_list_white_48 : Resource.Drawable.baseline_filter_none_white_48));
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override int FragmentId => Resource.Layout.fragment_relprodutopedido_list;
    }
}
