/*
 * Lists internal orders with two filter fields, comanda and mesa. Every text change in either
 * field filters the ViewModel list again using the current values of both fields. The list view
 * gets an EndlessScrollListener that is built from the view model. The options menu adds an action
 * that replaces the order list with a new empty collection.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Assets;
using System;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    [Register("gardaren.droid.fragments.PedidoInternoListFragment")]
    public class PedidoInternoListFragment : BaseFragment<PedidoInternoListViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_pedidointerno_list;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            HasOptionsMenu = true;
            // The title is set here on each view creation, because Activity.Title is shared by
            // every fragment the activity hosts.
            Activity.Title = "Lista de Pedidos";

            View view = base.OnCreateView(inflater, container, savedInstanceState);
            var editTextComanda = view.FindViewById<EditText>(GardaRen.Droid.Resource.Id.lista_pedidointerno_comanda_editText);
            var editTextMesa = view.FindViewById<EditText>(GardaRen.Droid.Resource.Id.lista_pedidointerno_mesa_editText);

            if (editTextComanda != null)
            {
                // Each handler also reads the other field, so both filters are always applied
                // together, and an empty field counts as 0. Example: comanda "12" with mesa empty
                // calls FiltraPedidosInterno(12, 0). Clearing the comanda then calls
                // FiltraPedidosInterno(0, 0).
                editTextComanda.TextChanged += delegate (object v, Android.Text.TextChangedEventArgs e)
                {
                    int mesa = editTextMesa != null && !string.IsNullOrEmpty(editTextMesa.Text) ? Convert.ToInt32(editTextMesa.Text) : 0;
                    ViewModel.FiltraPedidosInterno(!string.IsNullOrEmpty(e.Text.ToString()) ? Convert.ToInt32(e.Text.ToString()) : 0,
                        mesa);
                };
            }
            if (editTextMesa != null)
            {
                // Mirror of the comanda handler: the new mesa text goes into the second argument,
                // and the comanda field's current text into the first.
                editTextMesa.TextChanged += delegate (object v, Android.Text.TextChangedEventArgs e)
                {
                    int comanda = editTextComanda != null && !string.IsNullOrEmpty(editTextComanda.Text) ? Convert.ToInt32(editTextComanda.Text) : 0;
                    ViewModel.FiltraPedidosInterno(comanda,
                        !string.IsNullOrEmpty(e.Text.ToString()) ? Convert.ToInt32(e.Text.ToString()) : 0);
                };
            }

            // This lookup has no null check, so the layout must contain
            // pedidointerno_list_listView.
            var listViewPedido = view.FindViewById<MvxListView>(GardaRen.Droid.Resource.Id.pedidointerno_list_listView);
            listViewPedido.SetOnScrollListener(new EndlessScrollListener(ViewModel));

            return view;
        }
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.pedidointerno_list, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_adicionar:
                    // Assigns a new empty MvxObservableCollection instead of clearing the old one,
                    // so bindings see a replaced PedidoList. The case then falls to return true,
                    // which marks the menu item as handled.
                    ViewModel.PedidoList = new MvvmCross.ViewModels.MvxObservableCollection<Pedido>();
                    break;
                default:
                    return base.OnOptionsItemSelected(item);
            }
            return true;
        }
    }
}
