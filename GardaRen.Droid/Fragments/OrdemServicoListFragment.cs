/*
 * Shows a bound list screen with start and end date fields that run view-model commands when
 * touched. Its RecyclerView list has an endless-scroll listener. OnCreateView gives the list a
 * vertical WrapLinearLayoutManager and an EndlessRecyclerScrollListener built from that same
 * manager and the view model, and it adds a SimpleItemDecoration between rows.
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
using System;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.nav_host_fragment)]
    [Register("gardaren.droid.fragments.OrdemServicoListFragment")]
    public class OrdemServicoListFragment : BaseFragment<OrdemServicoListViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;

            HasOptionsMenu = true;

            Activity.Title = "Lista de Ordens de Serviço";
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            var editTextDataInicio = view.FindViewById<EditText>(Resource.Id.editTextDataInicio);
            if (editTextDataInicio != null)
            {
                editTextDataInicio.Touch += (v, e) => {
                    // Acting only on Down runs the command once per touch, not for each Move or
                    // the final Up.
                    if (e.Event.Action == Android.Views.MotionEventActions.Down)
                    {
                        ViewModel.SelecionaDataInicio.Execute();
                    }
                };
            }
            var editTextDataFim = view.FindViewById<EditText>(Resource.Id.editTextDataFim);
            if (editTextDataFim != null)
            {
                editTextDataFim.Touch += (v, e) => {
                    if (e.Event.Action == Android.Views.MotionEventActions.Down)
                    {
                        ViewModel.SelecionaDataFim.Execute();
                    }
                };
            }
            // No null check: the layout must contain listItens or the calls below throw.
            var listItens = view.FindViewById<MvxRecyclerView>(Resource.Id.listItens);
            // The false argument keeps normal top-to-bottom order; this same instance is also
            // handed to the scroll listener.
            var llManager = new WrapLinearLayoutManager(Context, LinearLayoutManager.Vertical, false);
            listItens.SetLayoutManager(llManager);
            var eScrollListener = new EndlessRecyclerScrollListener(llManager, ViewModel, null);
            listItens.AddOnScrollListener(eScrollListener);
            listItens.AddItemDecoration(new SimpleItemDecoration(Context));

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
                // The add item is reported as handled with no other action, so it never reaches
                // the base handler.
                case Resource.Id.menuAdicionar:
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }
        protected override int FragmentId => Resource.Layout.OrdemServicoListFragment;
    }
}
