/*
 * Shows the person list inside the main screen's page container. The list is paged through an
 * endless scroll listener tied to the view model. The add button is hidden in search modes or when
 * the seller may not register people. A refresh item reloads the data in the background.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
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
using System.Threading.Tasks;
using GardaRen.Droid.Assets;

namespace GardaRen.Droid.Fragments
{
	/// <summary>
	/// Places the fragment in MainViewModel's page_container without adding it to the back stack.
	/// </summary>
	[MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.page_container, false)]
	[Register("gardaren.droid.fragments.PessoaListFragment")]
    public class PessoaListFragment : BaseFragment<PessoaListViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Both flags are set before base.OnCreateView; HasOptionsMenu is what makes Android
            // call the two menu overrides below.
            ShowHamburgerMenu = true;
            HasOptionsMenu = true;

            ((Activity)Activity).Title = "Lista de Pessoas";

            View view = base.OnCreateView(inflater, container, savedInstanceState);
            
            var listaView = view.FindViewById<MvxRecyclerView>(Resource.Id.tarefaslist);
            WrapLinearLayoutManager lManager = new WrapLinearLayoutManager(Context, LinearLayoutManager.Vertical, false);

            listaView.SetLayoutManager(lManager);
            
            // The scroll listener receives the same layout manager the list uses, so it reads
            // positions from the manager that actually lays out the rows.
            listaView.AddOnScrollListener(new EndlessRecyclerScrollListener(lManager, this.ViewModel, null));
            listaView.AddItemDecoration(new SimpleItemDecoration(Context));
            
            var fab = view.FindViewById<Android.Support.Design.Widget.FloatingActionButton>(Resource.Id.fab);

            // Esconder FAB?
            if ((ViewModel?.ModoPesquisaVisitaLista ?? false) || (ViewModel?.ModoPesquisaRelProdutosPedido ?? false) ||
                (ViewModel?.ModoPesquisaComissao ?? false) || (ViewModel?.ModoPesquisaContas ?? false) || Global.Vendedor.BloqueiaCadastroPessoa == true)
            {
                // The button is hidden when any search mode is on or BloqueiaCadastroPessoa is
                // true; a null ViewModel counts as no mode, and a null flag leaves the button
                // visible.
                if (fab != null) fab.Visibility = ViewStates.Gone;
            }

            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.atualizar_menu, menu);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
				case Resource.Id.pesquisar:

					// BuscarDados runs on the thread pool and is not awaited, so the handler
					// returns true at once and the UI thread is not held during the reload.
					Task.Run(async () => {
                        return await ViewModel.BuscarDados();
					});
					return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override int FragmentId => Resource.Layout.fragment_pessoa_list;
    }
}
