/*
 * Hosts an order, purchase order or quote as a tabbed pager whose pages depend on the order.
 * "Dados Gerais" and "Itens" are always present. A last-order tab is added while the order is
 * open, and a suggested-products tab is added when that option is enabled. The fragment listens to
 * its own pager so that the product-add button shows only on the items tab. Each resume resets the
 * title and returns to the first tab. The save, delete and finalize menu actions all run commands
 * on ViewModel.First.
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
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using System.Collections.Generic;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    [Register("gardaren.droid.fragments.PedidoPagerFragment")]
    public class PedidoPagerFragment : BaseFragment<PedidoPagerViewModel>, ViewPager.IOnPageChangeListener
    {
        #region Propriedades
        /// <summary>
        /// Root view stored by OnCreateView. SelecionaAba and the page-change callback find the
        /// pager, the tabs and the button in it.
        /// </summary>
        View _view;
        List<MvxViewPagerFragmentInfo> _fragments;
        protected override int FragmentId
        {
            get { return Resource.Layout.fragment_pedido_pager; }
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
            ShowHamburgerMenu = true;



            _view = base.OnCreateView(inflater, container, savedInstanceState);
            var viewPager = _view.FindViewById<ViewPager>(GardaRen.Droid.Resource.Id.pedido_pager);
            // Title precedence: OrdemCompra wins. Otherwise Troca together with
            // Global.ExibeOrcamento gives "Orçamento", and anything else gives "Pedido". Example:
            // Troca true but ExibeOrcamento false still gives "Pedido".
            Activity.Title = ViewModel.OrdemCompra ? "Ordem de Compra" : ViewModel.Troca && Global.ExibeOrcamento ? "Orçamento" : "Pedido";
            if (viewPager != null)
            {
                // Copies Second's Inicio into First before any page is created.
                ViewModel.First.InicioItensPedido = ViewModel.Second.Inicio;
                _fragments = new List<MvxViewPagerFragmentInfo>
                {
                    new MvxViewPagerFragmentInfo("Dados Gerais", typeof(PedidoFragment), ViewModel.First),
                    new MvxViewPagerFragmentInfo("Itens", typeof(ItensPedidoFragment), ViewModel.Second)
                };

                // With a null Pedido the null-conditional comparison is false, so the last-order
                // tab is added only for a non-null order whose Situacao equals Aberto.
                if (ViewModel.Pedido?.Situacao == (int)EnumPedidoSituacao.Aberto)
                {
                    _fragments.Add(new MvxViewPagerFragmentInfo((ViewModel.OrdemCompra ? "Última Ordem de Compra" : ViewModel.Troca && Global.ExibeOrcamento ? "Último Orçamento" : "Último Pedido"), typeof(UltimoPedidoFragment), ViewModel.Third));
                }
                if (ViewModel.ExibirProdutosSugeridos)
                {
                    // A null Pedido makes this comparison null, which is not true, so the
                    // suggestions tab is still added. Only OrdemCompra true excludes it. Without
                    // the last-order tab, suggestions sit at position 2 instead of 3.
                    if (ViewModel.Pedido?.OrdemCompra != true) {
                        _fragments.Add(new MvxViewPagerFragmentInfo("Produtos Sugeridos", typeof(ProdutoSugeridoFragment), ViewModel.Fourth));
                    }
                }
                // MvvmCross's caching state adapter builds each page from its descriptor, using
                // ChildFragmentManager because the pages are nested inside this fragment.
                var adapter = new MvxCachingFragmentStatePagerAdapter(Activity, ChildFragmentManager, _fragments);
                viewPager.Adapter = adapter;
                viewPager.AddOnPageChangeListener(this);
            }
            var tabLayout = _view.FindViewById<Android.Support.Design.Widget.TabLayout>(GardaRen.Droid.Resource.Id.item_pager_tabLayout);
            tabLayout.SetupWithViewPager(viewPager);
            return _view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Activity.Title is shared by every fragment in the activity, so it is set again on
            // each resume with the same precedence as in OnCreateView.
            Activity.Title = ViewModel.OrdemCompra ? "Ordem de Compra" : ViewModel.Troca && Global.ExibeOrcamento ? "Orçamento" : "Pedido";
            SelecionaAba();
        }

        /// <summary>
        /// Hides the button and moves both the tab indicator and the pager to position 0. OnResume
        /// calls it, so every return to this screen starts on "Dados Gerais".
        /// </summary>
        public void SelecionaAba()
        {
            if (_view != null)
            {
                var viewPager = _view.FindViewById<ViewPager>(GardaRen.Droid.Resource.Id.pedido_pager);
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
        #endregion

        #region Menu
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.pedido_pager, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Every action calls a command on First and returns true, even when ViewModel or
                // First is null, so the click is always treated as handled.
                case Resource.Id.action_salvar:
                    if (ViewModel != null && ViewModel.First != null)
                    {
                        ViewModel.First.Save.Execute();
                    }
                    return true;
                case Resource.Id.action_delete:
                    if (ViewModel != null && ViewModel.First != null)
                    {
                        ViewModel.First.Delete.Execute();
                    }
                    return true;
                case Resource.Id.action_finalizar:
                    if (ViewModel != null && ViewModel.First != null)
                    {
                        ViewModel.First.Finaliza.Execute();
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
                case ViewPager.ScrollStateIdle:
                    // Only tab 1, the items page, shows the button; positions 0, 2 and 3 hide it.
                    // The handler is removed before it is added, so repeated settles on tab 1
                    // leave one subscription.
                    if (tabLayout.SelectedTabPosition == 1)
                    {
                        fabProduto.Show();
                        fabProduto.Click -= ExibeAdicaoProduto;

                        fabProduto.Click += ExibeAdicaoProduto;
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
        /// No comanda check is made here, unlike the internal-order pager. The handler simply calls
        /// DoExibeAdicaoProduto on First when both ViewModel and First exist.
        /// </summary>
        private void ExibeAdicaoProduto(object s, System.EventArgs e)
        {
            if (ViewModel != null
                && ViewModel.First != null)
            {
                ViewModel.First.DoExibeAdicaoProduto();
            }
        }
        #endregion
    }
}
