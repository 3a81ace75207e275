/*
 * Shows the product list with an image-aware adapter, endless scrolling and item separators. When
 * Global.ExibeImagem is on, a snap helper is attached. A menu toggle then switches between a
 * vertical list (cell_produtolista) and a horizontal carousel (cell_produtolistahorizontal),
 * changing orientation, snapping and the template selector's layout together. With images off the
 * toggle is hidden and the list uses cell_produtolista vertically. A refresh item reloads data
 * through the view model in the background.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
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
using Android.Support.V4.Content;
using GardaRen.Droid.Assets;
using System.Threading.Tasks;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.page_container, false)]
    [Register("gardaren.droid.fragments.ProdutoListFragment")]
    public class ProdutoListFragment : BaseFragment<ProdutoListViewModel>
    {
        /// <summary>
        /// OnCreateView creates these fields, and the toggle in OnOptionsItemSelected reconfigures
        /// them.
        /// </summary>
        private LinearLayoutManager _lManager;
        private MvxRecyclerView _produtosView;
        /// <summary>
        /// Only set when Global.ExibeImagem is true, the same condition that makes the toggle
        /// visible.
        /// </summary>
        private WrapLinearSnapHelper _sHelper;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            HasOptionsMenu = true;

            ((Activity)Activity).Title = "Lista de Produtos";

            View view = base.OnCreateView(inflater, container, savedInstanceState);
            
            _produtosView = view.FindViewById<MvxRecyclerView>(Resource.Id.produtoslist);

            _lManager = new WrapLinearLayoutManager(Context, LinearLayoutManager.Vertical, false);

            _produtosView.SetLayoutManager(_lManager);            
            _produtosView.AddOnScrollListener(new EndlessRecyclerScrollListener(_lManager, this.ViewModel, Context));
            _produtosView.AddItemDecoration(new SimpleItemDecoration(Context));
            _produtosView.Adapter = new ImageListAdapter(Context, BindingContext as IMvxAndroidBindingContext);

            // Verifica modo de Visualizacao
            if (Global.ExibeImagem)
            {                
                // With images on, the selector's layout is left as configured; orientation and
                // layout only change once the toggle is used.
                _sHelper = new WrapLinearSnapHelper();
                _sHelper.AttachToRecyclerView(_produtosView);
            }
            else if (_lManager != null && _produtosView != null && _produtosView.ItemTemplateSelector is MultiItemTemplateModelTemplateSelector selector)
            {
                _lManager.Orientation = LinearLayoutManager.Vertical;
                selector.Layout = Resource.Layout.cell_produtolista;
            }

            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.produto_list_menu, menu);

            base.OnCreateOptionsMenu(menu, inflater);

            var item = menu.FindItem(Resource.Id.alterarvisualizacao);

            // Toggle visibility follows Global.ExibeImagem, so the toggle can't run while _sHelper
            // is null.
            if (item != null) item.SetVisible(Global.ExibeImagem);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.alterarvisualizacao:
                    if (_lManager != null && _produtosView != null && _produtosView.ItemTemplateSelector is MultiItemTemplateModelTemplateSelector selector)
                    {
                        // Horizontal goes back to the vertical list with snapping off, and
                        // vertical becomes the horizontal carousel with snapping on; the icon is
                        // swapped each time, and the selector check skips all of this if the list
                        // isn't set up.
                        if (_lManager.Orientation == LinearLayoutManager.Horizontal)
                        {
                            _sHelper.AplicarSnap = false;

                            _lManager.Orientation = LinearLayoutManager.Vertical;
                            selector.Layout = Resource.Layout.cell_produtolista;
                            item.SetIcon(ContextCompat.GetDrawable(Context, Resource.Drawable.baseline_view_list_white_48));
                        }
                        else
                        {
                            _sHelper.AplicarSnap = true;

                            _lManager.Orientation = LinearLayoutManager.Horizontal;
                            selector.Layout = Resource.Layout.cell_produtolistahorizontal;                            

                            item.SetIcon(ContextCompat.GetDrawable(Context, Resource.Drawable.baseline_view_carousel_white_48));
                        }
                    }
                    return true;
				case Resource.Id.pesquisar:

					// The reload runs on the thread pool without being awaited, so the menu
					// callback returns true immediately.
					Task.Run(async () => {
						return await ViewModel.BuscarDados();
					});
					return true;

			}

			return base.OnOptionsItemSelected(item);
        }

        protected override int FragmentId => Resource.Layout.produto_list_fragment;
    }
}
