/*
 * Product picker for adding items to a service order, backed by a paged recycler list whose row
 * layout depends on Global.ExibeImagem. With images on, the list starts vertical with the image
 * row layout and a snap helper attached. A menu item then toggles between vertical and horizontal
 * display, changing orientation, row layout, snapping and icon together. With images off, the
 * toggle is hidden and rows use the plain list layout. On resume, the product-code field takes
 * focus and the soft keyboard is requested.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.Helpers;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Assets;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Support.V4.Content;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.frame_container, AddToBackStack = true)]
    [Register("gardaren.droid.fragments.ProdutoListAdicaoOrdemServicoFragment")]
    public class ProdutoListAdicaoOrdemServicoFragment : BaseFragment<ProdutoListaAdicaoOrdemServicoViewModel>
    {
        /// <summary>
        /// The list, layout manager and snap helper are kept as fields because the display toggle
        /// changes all three at once.
        /// </summary>
        private MvxRecyclerView _produtosView;
        private LinearLayoutManager _lManager;
        /// <summary>
        /// Created only in image mode and null otherwise. The toggle that uses it is visible only
        /// in that mode.
        /// </summary>
        private WrapLinearSnapHelper _sHelper;
        /// <summary>
        /// Root view kept so OnResume can find the product-code field.
        /// </summary>
        private View _view;

        protected override int FragmentId => Resource.Layout.fragment_listaproduto_ordemservico;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            HasOptionsMenu = true;
            Activity.Title = "Lista de Produtos";
            _view = base.OnCreateView(inflater, container, savedInstanceState);
            _produtosView = _view.FindViewById<MvxRecyclerView>(Resource.Id.list_produtos);
            _lManager = new WrapLinearLayoutManager(Context, LinearLayoutManager.Vertical, false);
            _produtosView.SetLayoutManager(_lManager);
            // This listener is also given the context, unlike the two-argument form used by the
            // list screens.
            _produtosView.AddOnScrollListener(new EndlessRecyclerScrollListener(_lManager, ViewModel, Context));
            _produtosView.AddItemDecoration(new SimpleItemDecoration(Context));
            // The adapter receives the fragment's binding context, so item views bind through
            // MvvmCross.
            _produtosView.Adapter = new ImageListAdapter(Context, BindingContext as IMvxAndroidBindingContext) ;
            if (Global.ExibeImagem)
            {
                ((MultiItemTemplateModelTemplateSelector)_produtosView.ItemTemplateSelector).Layout = Resource.Layout.item_produto_image;
                // The snap helper is attached only in image mode. Its AplicarSnap flag is later
                // switched by the toggle: on for horizontal, off for vertical.
                _sHelper = new WrapLinearSnapHelper();
                _sHelper.AttachToRecyclerView(_produtosView);
            }
            else
            {
                // Plain mode forces vertical orientation and the list row layout. The type check
                // guards the cast to the template selector.
                if (_lManager != null && _produtosView != null && _produtosView.ItemTemplateSelector is MultiItemTemplateModelTemplateSelector)
                {
                    _lManager.Orientation = LinearLayoutManager.Vertical;
                    ((MultiItemTemplateModelTemplateSelector)_produtosView.ItemTemplateSelector).Layout = Resource.Layout.item_produto_list;
                }
            }

            return _view;
        }
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.menu_listaproduto, menu);
            base.OnCreateOptionsMenu(menu, inflater);

            var imgItem = menu.FindItem(Resource.Id.menu_altera_exibicao);
            if(imgItem != null)
            {
                // Inflated first, then the toggle's visibility follows Global.ExibeImagem, so it
                // is hidden whenever no snap helper was created.
                imgItem.SetVisible(Global.ExibeImagem);
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            if (_view != null)
            {
                var et = _view.FindViewById<EditText>(Resource.Id.etCodigoProduto);
                if (et != null)
                {
                    // Focus is requested before ShowSoftInput so the keyboard targets the code
                    // field. The Implicit flag marks the request as not directly made by the user.
                    et.RequestFocus();
                    ((Android.Views.InputMethods.InputMethodManager)Context.GetSystemService(Android.Content.Context.InputMethodService)).ShowSoftInput(et, Android.Views.InputMethods.ShowFlags.Implicit);
                }
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_adicionaproduto:
                    if (ViewModel != null)
                        ViewModel.AdicionaItens.Execute();
                    // Returns true even without a view model, so the item counts as handled.
                    return true;                
                case Resource.Id.menu_altera_exibicao:
                    if (_lManager != null && _produtosView != null && _produtosView.ItemTemplateSelector is MultiItemTemplateModelTemplateSelector)
                    {
                        // Horizontal goes back to vertical with the image layout, no snapping and
                        // the list icon. Vertical goes to horizontal with the horizontal image
                        // layout, snapping and the grid icon.
                        if (_lManager.Orientation == LinearLayoutManager.Horizontal)
                        {
                            _lManager.Orientation = LinearLayoutManager.Vertical;
                            _sHelper.AplicarSnap = false;
                            ((MultiItemTemplateModelTemplateSelector)_produtosView.ItemTemplateSelector).Layout = Resource.Layout.item_produto_image;
                            item.SetIcon(ContextCompat.GetDrawable(Context, Resource.Drawable.ic_action_list_view));
                        }
                        else
                        {
                            _lManager.Orientation = LinearLayoutManager.Horizontal;
                            _sHelper.AplicarSnap = true;
                            ((MultiItemTemplateModelTemplateSelector)_produtosView.ItemTemplateSelector).Layout = Resource.Layout.item_produto_image_horizontal;
                            item.SetIcon(ContextCompat.GetDrawable(Context, Resource.Drawable.ic_action_grid_view));
                        }
                    }

                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
        public override void OnDestroy()
        {
            // Forces a garbage collection as the fragment is destroyed, before the base teardown.
            GC.Collect();
            base.OnDestroy();
        }

    }

}
