/*
 * Lists orders with a date-range filter and a RecyclerView that loads more on scroll. The screen
 * title comes from the view model's Troca and OrdemCompra flags together with
 * Global.ExibeOrcamento. Touching either date field runs the view model's command for the start or
 * end date. The recycler gets a wrapping linear layout manager. That same manager also goes to an
 * EndlessRecyclerScrollListener, along with the view model.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.Helpers;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Assets;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    [Register("gardaren.droid.fragments.PedidoListFragment")]
    public class PedidoListFragment : BaseFragment<PedidoListViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_pedido_list;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            HasOptionsMenu = true;
            // Example: Troca true with ExibeOrcamento true gives "Lista de Orçamentos", while
            // Troca true with ExibeOrcamento false gives "Lista de Trocas". Troca false gives
            // "Lista de Pedidos". OrdemCompra is checked last, so it overrides all three.
            string titulo = ViewModel.Troca && Global.ExibeOrcamento ? "Lista de Orçamentos" : "Lista de Pedidos";
            if (ViewModel.Troca && !Global.ExibeOrcamento) {
                titulo = "Lista de Trocas";
            }
            if (ViewModel.OrdemCompra)
            {
                titulo = "Lista de Ordens de Compra";
            }
            Activity.Title = titulo;

            View view = base.OnCreateView(inflater, container, savedInstanceState);

            var periodoInicialEditText = view.FindViewById<EditText>(GardaRen.Droid.Resource.Id.pedido_final_dt_inicio_lista_editText);
            if (periodoInicialEditText != null)
            {
                periodoInicialEditText.Touch += (v, e) =>
                {
                    // Runs SelecionaDataInicio on the Down action, so each tap runs the command
                    // once.
                    if (e.Event.Action == MotionEventActions.Down)
                    {
                        ViewModel.SelecionaDataInicio.Execute();
                    }
                };
            }

            var periodoFinalEditText = view.FindViewById<EditText>(GardaRen.Droid.Resource.Id.pedido_final_dt_final_lista_editText);
            if (periodoFinalEditText != null)
            {
                periodoFinalEditText.Touch += (v, e) =>
                {
                    // Same pattern as the start-date field, but it runs SelecionaDataFim.
                    if (e.Event.Action == MotionEventActions.Down)
                    {
                        ViewModel.SelecionaDataFim.Execute();
                    }
                };
            }

            // The recycler has no null check, so the layout must contain pedido_list_recyclerView.
            var recyclerPedidos = view.FindViewById<MvxRecyclerView>(GardaRen.Droid.Resource.Id.pedido_list_recyclerView);
            var linearLayoutManager = new WrapLinearLayoutManager(this.Context, LinearLayoutManager.Vertical, false);
            recyclerPedidos.SetLayoutManager(linearLayoutManager);
            // The scroll listener gets the same layout manager that was set on the recycler, plus
            // the view model.
            recyclerPedidos.AddOnScrollListener(new EndlessRecyclerScrollListener(linearLayoutManager, ViewModel));
            recyclerPedidos.AddItemDecoration(new SimpleItemDecoration(this.Context));

            return view;
        }

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu(menu, inflater);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                
                case Resource.Id.action_adicionar:
                    break;
                default:
                    return base.OnOptionsItemSelected(item);
            }
            return true;
        }
    }
}
