/*
 * Hosts a tabbed pager whose pages are child fragments bound to the view model's First, Second,
 * Third and, when a global flag is set, Fourth view models. OnCreateView builds the page list,
 * sets a caching state adapter on the child fragment manager, links the tab strip and registers
 * this fragment for page-change events. Each resume resets the title and returns to the first tab
 * with the floating button hidden. The button appears only when scrolling settles on the second
 * tab, where a click runs First's DoExibeAdicaoProduto. The menu's save and delete items run
 * First's commands.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.Helpers;
using GardaRen.Core.ViewModels;
using System.Collections.Generic;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.nav_host_fragment)]
    [Register("gardaren.droid.fragments.OrdemServicoPagerFragment")]
    public class OrdemServicoPagerFragment : BaseFragment<OrdemServicoPagerViewModel>, ViewPager.IOnPageChangeListener
    {
        private View _view;
        /// <summary>
        /// Page descriptors in tab order, rebuilt each time OnCreateView finds the pager.
        /// </summary>
        private List<MvxViewPagerFragmentInfo> _fragments;
        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            HasOptionsMenu = true;

            ShowHamburgerMenu = true;

            _view = base.OnCreateView(inflater, container, savedInstanceState);
            var viewPager = _view.FindViewById<ViewPager>(Resource.Id.pager);
            Activity.Title = "O.S.";
            if (viewPager != null)
            {
                // Copies Second's Inicio into First before any page is built, so First already
                // holds that value when its page binds.
                ViewModel.First.InicioItensOrdemServico = ViewModel.Second.Inicio;
                _fragments = new List<MvxViewPagerFragmentInfo>();
                _fragments.Add(new MvxViewPagerFragmentInfo("Dados Gerais", typeof(OrdemServicoFragment), ViewModel.First));
                _fragments.Add(new MvxViewPagerFragmentInfo("Itens", typeof(ItensOrdemServicoFragment), ViewModel.Second));
                _fragments.Add(new MvxViewPagerFragmentInfo("Detalhes", typeof(ItensDetalheOrdemServicoFragment), ViewModel.Third));
                // Three pages by default, four when Global.ImagemOrdemServico is true; the tab
                // indices are 0 to 2 or 0 to 3.
                if (Global.ImagemOrdemServico)
                {
                    _fragments.Add(new MvxViewPagerFragmentInfo("Imagens", typeof(ImagensOrdemServicoFragment), ViewModel.Fourth));
                }
                // Using ChildFragmentManager nests the pages under this fragment instead of the
                // activity.
                MvxCachingFragmentStatePagerAdapter adapter = new MvxCachingFragmentStatePagerAdapter(Activity, ChildFragmentManager, _fragments);

                viewPager.Adapter = adapter;
                viewPager.AddOnPageChangeListener(this);
            }
            var tabLayout = _view.FindViewById<TabLayout>(Resource.Id.tabs);
            // tabLayout has no null check, so the layout must contain the tabs view.
            tabLayout.SetupWithViewPager(viewPager);

            return _view;
        }

        public override void OnResume()
        {
            base.OnResume();
            Activity.Title = "O.S.";
            // Each return to the foreground puts the pager back on tab 0.
            SelecionaAba();
        }

        public void SelecionaAba()
        {
            if (_view != null)
            {
                var viewPager = _view.FindViewById<ViewPager>(Resource.Id.pager);
                var tabLayout = _view.FindViewById<TabLayout>(Resource.Id.tabs);
                var fab = _view.FindViewById<Android.Support.Design.Widget.FloatingActionButton>(Resource.Id.fab);
                // Hidden because page 0 never shows it; only OnPageScrollStateChanged shows it
                // again.
                fab.Hide();
                // Moves the tab indicator straight to tab 0 with no offset, then animates the
                // pager to the same page.
                tabLayout.SetScrollPosition(0, 0f, true);
                if (viewPager != null)
                {
                    viewPager.SetCurrentItem(0, true);
                }
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.ordem_servico_menu, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menuDelete:
                    if (ViewModel != null && ViewModel.First != null)
                    {
                        ViewModel.First.Delete.Execute();
                    }
                    // Both items return true even when no view model exists, so neither is passed
                    // to the base.
                    return true;
                case Resource.Id.menuSave:
                    if (ViewModel != null && ViewModel.First != null)
                    {
                        ViewModel.First.Save.Execute();
                    }
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public void OnPageScrollStateChanged(int state)
        {
            var fab = _view.FindViewById<FloatingActionButton>(Resource.Id.fab);
            var tabLayout = _view.FindViewById<TabLayout>(Resource.Id.tabs);

            // Returns early when the layout lacks either view.
            if (fab == null || tabLayout == null)
                return;

            switch (state)
            {
                case ViewPager.ScrollStateIdle:
                    // Tab 1 is the second page. In a swipe from tab 1 to tab 2, Dragging and
                    // Settling hide the button and Idle on tab 2 leaves it hidden.
                    if (tabLayout.SelectedTabPosition == 1)
                    {
                        fab.Show();
                        // Removing before adding keeps exactly one subscription, although Idle
                        // fires after every swipe.
                        fab.Click -= ExibeAdicaoProduto;
                        fab.Click += ExibeAdicaoProduto;
                    }
                    break;
                case ViewPager.ScrollStateDragging:
                case ViewPager.ScrollStateSettling:
                    fab.Hide();
                    break;
            }
        }

        /// <summary>
        /// Required by IOnPageChangeListener; this class reacts only to scroll-state changes.
        /// </summary>
        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        public void OnPageSelected(int position)
        {
        }

        /// <summary>
        /// Does nothing while the view model or First is missing.
        /// </summary>
        private async void ExibeAdicaoProduto(object s, System.EventArgs e)
        {
            if (ViewModel != null && ViewModel.First != null)
            {
                await ViewModel.First.DoExibeAdicaoProduto();
            }
        }

        protected override int FragmentId => Resource.Layout.OrdemServicoPagerFragment;
    }
}
