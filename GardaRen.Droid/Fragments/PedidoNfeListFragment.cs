/*
 * Lists NF-e documents with a date range and a status filter over a paged recycler list. Touching
 * either date field runs the view model's start-date or end-date selection command. Choosing a
 * status passes the spinner's text to the view model. The recycler view gets an endless scroll
 * listener holding its layout manager and the view model, so scrolling can request more rows.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Assets;
using Android.Widget;
using Android.Support.V7.Widget;
using System.Collections;
using GardaRen.Core.Helpers;
using Android.Support.V4.Content;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.frame_container, AddToBackStack = true)]
    [Register("gardaren.droid.fragments.PedidoNfeListFragment")]
    public class PedidoNfeListFragment : BaseFragment<PedidoNfeListViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_listanfe;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            HasOptionsMenu = true;
            Activity.Title = "Lista de NF-e's";
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            var et = view.FindViewById<EditText>(Resource.Id.tvData1);
            // Each date field reacts only to the Down event, so one tap runs its command once
            // rather than again on Up. The null checks let the screen load even if a field is
            // missing from the layout.
            if (et != null)
                et.Touch += (v, e) => { if (e.Event.Action == MotionEventActions.Down) { ViewModel.SelecionaDataInicio.Execute(); } };

            et = view.FindViewById<EditText>(Resource.Id.tvData2);
            if (et != null)
                et.Touch += (v, e) => { if (e.Event.Action == MotionEventActions.Down) ViewModel.SelecionaDataFim.Execute(); };

            var spinner = view.FindViewById<Spinner>(Resource.Id.spinnerSituacao);
            if (spinner != null)
            {
                // Each option's text starts with its status code, for example "8 -
                // Emitido/Impressa". The whole string, not the position, is what reaches the view
                // model.
                var adapter = new ArrayAdapter(view.Context, Resource.Layout.support_simple_spinner_dropdown_item, new ArrayList { "0 - Todas", "4 - Cancelado", "5 - Aberto/Digitada", "7 - Com Erro no Envio", "8 - Emitido/Impressa", "9 - Rejeitado" });
                adapter.SetDropDownViewResource(Resource.Layout.spinner_dropdown_layout);
                spinner.Adapter = adapter;
                spinner.Prompt = "Situação da NF-e";
                // Android also raises ItemSelected for the initial selection during layout. So
                // position 0, "0 - Todas", reaches the view model when the screen opens.
                spinner.ItemSelected += Spinner_ItemSelected;
            }


            // Unlike the other views, rv is not null-checked, so the layout must contain
            // recycler_view.
            var rv = view.FindViewById<MvxRecyclerView>(Resource.Id.recycler_view);
            var lManager = new WrapLinearLayoutManager(Context, LinearLayoutManager.Vertical, false);
            rv.SetLayoutManager(lManager);
            // The same layout manager instance is given both to the list and to the scroll
            // listener, together with the view model the listener calls.
            rv.AddOnScrollListener(new EndlessRecyclerScrollListener(lManager, ViewModel));
            rv.AddItemDecoration(new SimpleItemDecoration(Context));

            return view;
        }

        /// <summary>
        /// This is async void because it is an event handler. The view model call finishes after
        /// the spinner event has already returned.
        /// </summary>
        private async void Spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var spinner = (Spinner)sender;
            // The adapter holds plain strings, so ToString yields the displayed text, such as "5 -
            // Aberto/Digitada".
            var obj = spinner.GetItemAtPosition(e.Position);
            await ViewModel.DoSituacaoSelectionChanged(obj.ToString());
        }

    }
}
