/*
 * Hosts an internal order as a two-tab pager: "Dados Gerais" is bound to ViewModel.First and
 * "Itens" to ViewModel.Second. The fragment registers itself as the pager's page-change listener.
 * When scrolling settles on the first tab, it refreshes First's values. When it settles on the
 * second tab, it shows the product-add button and raises ItemPedidoList on First. On every resume
 * the pager returns to the first tab with the button hidden. The save and delete menu actions and
 * the button handler all work through First.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;
using System.Collections.Generic;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentationAttribute(typeof(MainViewModel), Resource.Id.content_frame, false)]
    [Register("gardaren.droid.fragments.PedidoInternoPagerFragment")]
    public class PedidoInternoPagerFragment : BaseFragment<PedidoInternoPagerViewModel>, ViewPager.IOnPageChangeListener
    {
        #region Propriedades
        /// <summary>
        /// Root view stored by OnCreateView. SelecionaAba, the scroll callback and the button
        /// handler find the pager, the tabs and the button in it.
        /// </summary>
        View _view;
        /// <summary>
        /// Page descriptors for the adapter, one per tab, in tab order.
        /// </summary>
        List<MvxViewPagerFragmentInfo> _fragments;
        protected override int FragmentId
        {
            get { return Resource.Layout.fragment_pedidointerno_pager; }
        }
        #endregion

        #region Ciclo de Vida
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            HasOptionsMenu = true;
            Activity.Title = "Pedido";
            ShowHamburgerMenu = true;

            _view = base.OnCreateView(inflater, container, savedInstanceState);
            var viewPager = _view.FindViewById<ViewPager>(GardaRen.Droid.Resource.Id.pedidointerno_pager);
            if (viewPager != null)
            {
                // Copies Second's Inicio into First before the pages are built, so both view
                // models hold that value when the adapter creates their fragments.
                ViewModel.First.InicioItensPedido = ViewModel.Second.Inicio;
                _fragments = new List<MvxViewPagerFragmentInfo>
                {
                    new MvxViewPagerFragmentInfo("Dados Gerais", typeof(PedidoInternoFragment), ViewModel.First),
                    new MvxViewPagerFragmentInfo("Itens", typeof(ItensPedidoInternoFragment), ViewModel.Second)
                };
                // MvvmCross's caching state adapter creates each page's fragment from the type and
                // view model given in the descriptor. It uses ChildFragmentManager because the
                // pages are nested inside this fragment.
                var adapter = new MvxCachingFragmentStatePagerAdapter(Activity, ChildFragmentManager, _fragments);
                viewPager.Adapter = adapter;
                viewPager.AddOnPageChangeListener(this);                

            }
            var tabLayout = _view.FindViewById<Android.Support.Design.Widget.TabLayout>(GardaRen.Droid.Resource.Id.item_pager_tabLayout);
            // Builds one tab per adapter page, using the titles "Dados Gerais" and "Itens" from
            // the descriptors.
            tabLayout.SetupWithViewPager(viewPager);
            return _view;
        }

        public override void OnResume()
        {
            base.OnResume();            
            // Runs on every resume, so coming back to this screen always lands on the first tab
            // with the button hidden.
            SelecionaAba();
        }

        public void SelecionaAba()
        {
            if (_view != null)
            {
                var viewPager = _view.FindViewById<ViewPager>(GardaRen.Droid.Resource.Id.pedidointerno_pager);
                var tabLayout = _view.FindViewById<Android.Support.Design.Widget.TabLayout>(GardaRen.Droid.Resource.Id.item_pager_tabLayout);
                var fabProduto = _view.FindViewById<Android.Support.Design.Widget.FloatingActionButton>(GardaRen.Droid.Resource.Id.fab_produto);

                // The button belongs to the items tab only. It is hidden here and shown again when
                // the pager settles on tab 1.
                fabProduto.Hide();
                // Moves the tab indicator and the pager to position 0 together, so the highlighted
                // tab and the visible page stay in step.
                tabLayout.SetScrollPosition(0, 0, true);
                if (viewPager != null)
                {
                    viewPager.SetCurrentItem(0, true);
                }
            }
        }
        #endregion

        #region Menu
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.main, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_salvar:
                    if (ViewModel != null && ViewModel.First != null)
                    {
                        // Both actions call commands on First, the general-data view model. They
                        // return true even when ViewModel or First is null, so the click is always
                        // treated as handled.
                        ViewModel.First.Save.Execute();
                    }
                    return true;
                case Resource.Id.action_delete:
                    if (ViewModel != null && ViewModel.First != null)
                    {
                        ViewModel.First.Delete.Execute();
                    }
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
        #endregion

        #region ViewPager Change
        public void OnPageScrollStateChanged(int state)
        {
            var fabProduto = _view.FindViewById<Android.Support.Design.Widget.FloatingActionButton>(GardaRen.Droid.Resource.Id.fab_produto);
            var tabLayout = _view.FindViewById<Android.Support.Design.Widget.TabLayout>(GardaRen.Droid.Resource.Id.item_pager_tabLayout);
            if (fabProduto == null || tabLayout == null)
            {
                return;
            }
            switch (state)
            {
                // Acts only once a swipe or tab tap has settled, and reads the position from the
                // TabLayout, not from the pager.
                case ViewPager.ScrollStateIdle:
                    if (tabLayout.SelectedTabPosition == 0)
                    {
                        // Calls AtualizaValores on First each time the pager settles on tab 0,
                        // including when the user returns from the items tab.
                        ViewModel.First.AtualizaValores();
                    }
                    if (tabLayout.SelectedTabPosition == 1)
                    {
                        fabProduto.Show();
                        // This branch runs on every settle on tab 1, so removing the handler
                        // before adding it keeps exactly one subscription and one call per click.
                        fabProduto.Click -= ExibeAdicaoProdutoFab;
                        fabProduto.Click += ExibeAdicaoProdutoFab;
                        // Raised on First, not on Second, so bindings to ItemPedidoList on First
                        // are refreshed whenever the items tab comes into view.
                        ViewModel.First.RaisePropertyChanged("ItemPedidoList");
                    }
                    else
                    {
                        fabProduto.Hide();
                    }
                    break;
                case ViewPager.ScrollStateDragging:
                case ViewPager.ScrollStateSettling:
                default:
                    break;
            }
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {

        }

        public void OnPageSelected(int position)
        {

        }

        /// <summary>
        /// When the order's NumeroComanda is 0, the user is first sent back to the first tab with
        /// the button hidden. The general-data tab has the comanda field. DoExibeAdicaoProdutoFab
        /// is then awaited in either case.
        /// </summary>
        private async void ExibeAdicaoProdutoFab(object s, System.EventArgs e)
        {
            if (ViewModel != null
                && ViewModel.First != null)
            {
                if (ViewModel.First.Pedido != null
                    && ViewModel.First.Pedido.NumeroComanda == 0)
                {
                    if (_view != null)
                    {
                        var viewPager = _view.FindViewById<ViewPager>(GardaRen.Droid.Resource.Id.pedidointerno_pager);
                        var tabLayout = _view.FindViewById<Android.Support.Design.Widget.TabLayout>(GardaRen.Droid.Resource.Id.item_pager_tabLayout);
                        var fabProduto = _view.FindViewById<Android.Support.Design.Widget.FloatingActionButton>(GardaRen.Droid.Resource.Id.fab_produto);
                        
                        fabProduto.Hide();
                        tabLayout.SetScrollPosition(0, 0, true);
                        if (viewPager != null)
                        {
                            viewPager.SetCurrentItem(0, true);
                        }

                    }
                }
                await ViewModel.First.DoExibeAdicaoProdutoFab();
            }
        }
        #endregion
    }
}
