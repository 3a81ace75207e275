/*
 * Hosts the four-tab NF-e movement editor: a ViewPager whose pages show data, items, transport and
 * referenced documents. Each page is bound to one of the child view models First to Fourth exposed
 * by the pager view model. The fragment watches the pager's scroll state so the floating button
 * appears only when resting on the items or transport tab, wired to that tab's add action. Menu
 * actions save, delete and finalize through First, and the finalize icon is recomputed whenever
 * the view model raises any property change. Each resume returns to the first tab.
 */
using System.Collections.Generic;

using Android.OS;
using Android.Runtime;
using Android.Views;

using GardaRen.Core.ViewModels;
using Android.Support.V4.View;
using MvvmCross.ViewModels;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using System.Runtime;
using Android.Support.V4.App;
using MvvmCross.Droid.Support.V4;
using System.ComponentModel;
using System;
using Android.Support.Design.Widget;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.frame_container, AddToBackStack =true)]
    [Register("gardaren.droid.fragments.PedidoPagerNfeFragment")]
    public class PedidoPagerNfeFragment : BaseFragment<PedidoPagerNfeViewModel>, Android.Support.V4.View.ViewPager.IOnPageChangeListener
    {
        /// <summary>
        /// Root view kept from OnCreateView so that resume and scroll-state callbacks can find the
        /// pager, tabs and button. It is null until the view exists, and SelecionaAba checks for
        /// that.
        /// </summary>
        View _view;
        /// <summary>
        /// Page order fixes the tab positions 0 to 3, which OnPageScrollStateChanged relies on.
        /// </summary>
        List<MvxViewPagerFragmentInfo> _fragments;
        /// <summary>
        /// Captured in OnCreateOptionsMenu. AlteraIconeEmissao does nothing while it is still null,
        /// for example when a property change arrives before the menu is built.
        /// </summary>
        private IMenuItem _menuItem;

        protected override int FragmentId => Resource.Layout.fragment_emitir_nfe;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            HasOptionsMenu = true;
            Activity.Title = "Movimento";
            ShowHamburgerMenu = true;

            _view = base.OnCreateView(inflater, container, savedInstanceState);
            var viewPager = _view.FindViewById<ViewPager>(Resource.Id.viewpager);

            if (viewPager != null)
            {

                // Position 1 is items and position 2 is transport. These are the exact positions
                // tested when choosing the floating button's action.
                _fragments = new List<MvxViewPagerFragmentInfo>
                {
                    new MvxViewPagerFragmentInfo("Dados NFe", typeof(PedidoNfeFragment), ViewModel.First),
                    new MvxViewPagerFragmentInfo("Itens NFe", typeof(ItensPedidoNfeFragment), ViewModel.Second),
                    new MvxViewPagerFragmentInfo("Transporte NFe", typeof(VolumesNfeFragment), ViewModel.Third),
                    new MvxViewPagerFragmentInfo("Doc. Referenc.", typeof(RefNfeFragment), ViewModel.Fourth)
                };

                // ChildFragmentManager nests the page fragments inside this fragment instead of
                // the activity's fragment manager.
                var adaper = new MvxCachingFragmentStatePagerAdapter(Activity, ChildFragmentManager, _fragments);
                viewPager.Adapter = adaper;
                // The fragment is its own page listener, and only the scroll-state callback does
                // any work.
                viewPager.AddOnPageChangeListener(this);
            }
            var tabs = _view.FindViewById<TabLayout>(Resource.Id.tabs);
            // Creates one tab per adapter page. If no pager was found, null is passed here.
            tabs.SetupWithViewPager(viewPager);
            return _view;
        }

        public override void OnResume()
        {
            base.OnResume();
            Activity.Title = "Movimento";
            // Every return to this screen resets to the NF-e data tab and hides the button, even
            // if the user left from another tab.
            SelecionaAba();
        }

        public override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // Subscribes once the view model is set. Every property change, whatever its name,
            // re-evaluates the finalize icon.
            ViewModel.PropertyChanged += AlteraIconeEmissao;
        }

        public void SelecionaAba()
        {
            if(_view != null)
            {
                var viewPager = _view.FindViewById<ViewPager>(Resource.Id.viewpager);
                var tabs = _view.FindViewById<TabLayout>(Resource.Id.tabs);
                var fab = _view.FindViewById<FloatingActionButton>(Resource.Id.fab);
                // Tab 0 has no add action, so the button is hidden. The scroll-state callback
                // shows it again once the pager rests on tab 1 or 2.
                fab.Hide();
                tabs.SetScrollPosition(0, 0f, true);
                viewPager.SetCurrentItem(0, true);
            }            
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.menu_pedidonfe, menu);
            _menuItem = menu.FindItem(Resource.Id.acao_finalizaemissao);
            // Called directly with null arguments so the icon matches the order's current state as
            // soon as the menu exists, without waiting for a property change.
            AlteraIconeEmissao(null, null);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        private void AlteraIconeEmissao(object sender, PropertyChangedEventArgs e)
        {
            if (_menuItem == null)
                return;

            // Situacao 8 matches the "8 - Emitido/Impressa" option in the list screens' filter, so
            // an issued NF-e gets the warning icon. A null view model or order falls through to
            // the normal icon.
            if (ViewModel?.Pedido?.Situacao == 8)
                _menuItem.SetIcon(Resource.Drawable.ic_action_send_warn);
            else
                _menuItem.SetIcon(Resource.Drawable.ic_action_send);

        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.acao_salvamovimento:
                    // Each handled case returns true, marking the item consumed even when there is
                    // no view model to run the command.
                    if (ViewModel != null && ViewModel.First != null)
                        ViewModel.First.Save.Execute();
                    return true;                
                case Resource.Id.acao_excluimovimento:
                    if (ViewModel != null && ViewModel.First != null)
                        ViewModel.First.Delete.Execute();
                    return true;                
                case Resource.Id.acao_finalizaemissao:
                    if (ViewModel != null && ViewModel.First != null)
                        ViewModel.First.Finaliza.Execute();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }

        }

        public void OnPageScrollStateChanged(int state)
        {
            // The views are looked up on every state change, and the method returns early if the
            // layout lacks the button or the tabs.
            var fab = _view.FindViewById<FloatingActionButton>(Resource.Id.fab);
            var tabs = _view.FindViewById<TabLayout>(Resource.Id.tabs);

            if (fab == null || tabs == null)
                return;

            switch (state)
            {
                // When the pager comes to rest on tab 0 or 3, the button stays hidden, because the
                // drag or settle before it already hid it.
                case ViewPager.ScrollStateIdle:
                    //if browsing itens
                    if (tabs.SelectedTabPosition == 1)
                    {
                        fab.Show();
                        fab.Click -= ExibeAdicaoVolume;
                        fab.Click -= ExibeAdicaoProduto;
                        // Removing both handlers before adding one keeps exactly one click action
                        // attached. For example, resting on tab 1 twice still leaves only
                        // ExibeAdicaoProduto.
                        fab.Click += ExibeAdicaoProduto;
                    }
                    else if (tabs.SelectedTabPosition == 2)
                    {
                        fab.Show();
                        fab.Click -= ExibeAdicaoVolume;
                        fab.Click -= ExibeAdicaoProduto;
                        fab.Click += ExibeAdicaoVolume;
                    }

                    break;
                case ViewPager.ScrollStateDragging:
                case ViewPager.ScrollStateSettling:
                    // The button is hidden for any drag or settle, so it never shows the previous
                    // tab's action mid-swipe.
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

        private void ExibeAdicaoProduto(object s, EventArgs e)
        {
            // The add-product flow is started on the First view model.
            if (ViewModel != null && ViewModel.First != null)
                ViewModel.First.DoExibeAdicaoProduto();
        }

        private void ExibeAdicaoVolume(object s, EventArgs e)
        {
            if (ViewModel != null && ViewModel.First != null)
                ViewModel.Third.DoExibeVolume();
        }

    }
}
