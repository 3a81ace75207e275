/*
 * Hosts the order ("Movimento") screen as a two-page ViewPager with tabs. One page holds the order
 * data and the other holds its items. The inflated view is cached in
 * PropriedadesEstaticas.PedidoView, so later creations reuse the same view and pager.
 * FuncionarioFragment clears that cache. Every resume jumps back to the first tab. A floating
 * button for adding a product appears only while the items tab is idle. The options menu routes
 * delete, save and finalize to Global.PedidoPagerPdvViewModel.First. The finalize icon follows the
 * order's Situacao.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.Helpers;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Activities;
using GardaRen.Droid.Assets;
using GardaRen.Droid.Helpers;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.flMain)]
    [Register("gardaren.droid.fragments.PedidoPagerPdvFragment")]
    public class PedidoPagerPdvFragment : BaseFragment<PedidoPagerPdvViewModel>, ViewPager.IOnPageChangeListener
    {
        private View _view { get; set; }
        /// <summary>
        /// The page list is built once, when the pager is first wired, and is passed to the
        /// adapter.
        /// </summary>
        private List<MvxViewPagerFragmentAdapter.FragmentInfo> _fragments;
        /// <summary>
        /// Set in OnCreateOptionsMenu; AlteraIconeEmissao does nothing until it is non-null.
        /// </summary>
        private IMenuItem _menuItem;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            HasOptionsMenu = true;

            Activity.Title = "Movimento";

            // A cached view from an earlier instance is reused as is, so the pager, adapter and
            // tab wiring are not redone.
            if (_view == null && PropriedadesEstaticas.PedidoView != null)
            {
                _view = PropriedadesEstaticas.PedidoView;
            }
            else if (_view == null)
            {
                ShowHamburgerMenu = true;

                _view = base.OnCreateView(inflater, container, savedInstanceState);

                // The new view is cached before it is wired, and later creations take the first
                // branch.
                PropriedadesEstaticas.PedidoView = _view;

                var viewPager = _view.FindViewById<ViewPager>(Resource.Id.viewPager);

                // If the pager already has an adapter, wiring stops here so a second adapter and
                // listener are not attached.
                if (viewPager.Adapter != null)
                {
                    return _view; ;
                }

                _fragments = new List<MvxViewPagerFragmentAdapter.FragmentInfo>();

                // Page 0 is PedidoPdvFragment bound to ViewModel.First, and page 1 is
                // ItensPedidoPdvFragment bound to ViewModel.Second; OnPageScrollStateChanged
                // relies on this order.
                _fragments.Add(new MvxViewPagerFragmentAdapter.FragmentInfo()
                {
                    FragmentType = typeof(PedidoPdvFragment),
                    Title = "Dados Movimento",
                    ViewModel = ViewModel.First,
                });

                _fragments.Add(new MvxViewPagerFragmentAdapter.FragmentInfo()
                {
                    FragmentType = typeof(ItensPedidoPdvFragment),
                    Title = "Itens Movimento",
                    ViewModel = ViewModel.Second,
                });


                var adapterViewPager = new MvxViewPagerFragmentAdapter(this.Context, FragmentManager, _fragments);

                viewPager.Adapter = adapterViewPager;

                // Registering this fragment as listener lets the floating button react to the
                // pager's scroll states.
                viewPager.AddOnPageChangeListener(this);

                // SetupWithViewPager creates the tabs from the adapter's page titles and keeps
                // them in sync with swipes.
                _view.FindViewById<TabLayout>(Resource.Id.tabLayoutPedido).SetupWithViewPager(viewPager);
            }

            return _view;
        }

        public override void OnResume()
        {
            base.OnResume();

            Activity.Title = "Movimento";

            SelecionaAba();
        }

        /// <summary>
        /// Resets the screen to the data tab with the floating button hidden; for example, resuming
        /// while on the items tab scrolls back to tab 0.
        /// </summary>
        public void SelecionaAba()
        {
            if (_view != null)
            {
                var viewPager = _view.FindViewById<ViewPager>(Resource.Id.viewPager);
                var tabLayout = _view.FindViewById<TabLayout>(Resource.Id.tabLayoutPedido);
                var fab = _view.FindViewById<FloatingActionButton>(Resource.Id.fab);

                fab.Hide();

                tabLayout.SetScrollPosition(0, 0, true);

                viewPager.SetCurrentItem(0, true);
            }
        }

        public override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // Every property change on the view model re-evaluates the finalize icon.
            ViewModel.PropertyChanged += AlteraIconeEmissao;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.pedido, menu);

            _menuItem = menu.FindItem(Resource.Id.action_finalizar_pedido);

            // Called once with null arguments so that the icon matches the current state as soon
            // as the menu exists.
            AlteraIconeEmissao(null, null);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_delete_pedido:
                    // These actions go through the global pager view model, not this fragment's
                    // ViewModel; if it or First is null, nothing happens and the item is still
                    // reported as handled.
                    Global.PedidoPagerPdvViewModel?.First?.Delete.Execute();
                    return true;

                case Resource.Id.action_save_pedido:
                    Global.PedidoPagerPdvViewModel?.First?.Save.Execute();
                    return true;

                case Resource.Id.action_finalizar_pedido:
                    Global.PedidoPagerPdvViewModel?.First?.Finaliza.Execute();
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);

            }
        }

        private void AlteraIconeEmissao(object sender, PropertyChangedEventArgs e)
        {
            if (_menuItem == null)
            {
                return;
            }

            // When Situacao is 8 the finalize item shows the gerar_xml_movimento icon; any other
            // value, or a null order, shows ic_menu_send.
            if (ViewModel?.Pedido?.Situacao == 8)
            {
                _menuItem.SetIcon(Resource.Drawable.gerar_xml_movimento);
            }
            else
            {
                _menuItem.SetIcon(Resource.Drawable.ic_menu_send);
            }
        }

        public void OnPageScrollStateChanged(int state)
        {
            var fab = _view.FindViewById<FloatingActionButton>(Resource.Id.fab);

            var tabLayout = _view.FindViewById<TabLayout>(Resource.Id.tabLayoutPedido);

            if (fab == null || tabLayout == null)
            {
                return;
            }

            switch (state)
            {
                case ViewPager.ScrollStateIdle:

                    // The button appears only when scrolling settles on tab 1, the items page.
                    if (tabLayout.SelectedTabPosition == 1)
                    {
                        fab.Show();
                        // Removing the handler before adding it keeps one subscription, even
                        // though the idle state fires many times.
                        fab.Click -= ExibeAdicaoProduto;
                        fab.Click += ExibeAdicaoProduto;
                    }

                    break;

                case ViewPager.ScrollStateDragging:
                case ViewPager.ScrollStateSettling:

                    // The button is hidden during any swipe or settle animation and is shown again
                    // only when the pager is idle on tab 1.
                    fab.Hide();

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
        /// Delegates adding a product to the order-data view model, if it exists.
        /// </summary>
        private void ExibeAdicaoProduto(object s, EventArgs e)
        {
            if (ViewModel != null && ViewModel.First != null)
            {
                ViewModel.First.DoExibeAdicaoProduto();
            }
        }

        protected override int FragmentId => Resource.Layout.FragPedidoPagerPdv;
    }
}
