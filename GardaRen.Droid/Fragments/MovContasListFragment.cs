/*
 * Shows a bound list screen with start and end date fields and a list that loads more as it
 * scrolls. OnCreateView adds touch handlers that run the matching view-model date command for each
 * field. It also attaches an EndlessScrollListener built from the view model to the list.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.Helpers;
using GardaRen.Core.ViewModels;
using System;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.nav_host_fragment)]
    [Register("gardaren.droid.fragments.MovContasListFragment")]
    public class MovContasListFragment : BaseFragment<MovContasListViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;

            HasOptionsMenu = true;

            Activity.Title = "Lista de Mov. de Contas";
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            var editTextDataInicio = view.FindViewById<EditText>(Resource.Id.editTextDataInicio);
            if (editTextDataInicio != null)
            {
                editTextDataInicio.Touch += (v, e) => {
                    // Only the Down action runs the command, so one tap runs it once and not again
                    // for Move or Up events.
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
            var listItens = view.FindViewById<MvxListView>(Resource.Id.listItens);
            // listItens has no null check, unlike the date fields, so the layout must contain it.
            listItens.SetOnScrollListener(new EndlessScrollListener(ViewModel));
            return view;
        }

        /// <summary>
        /// Inflates no menu despite HasOptionsMenu; any items come from the base class or the
        /// activity.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            return base.OnOptionsItemSelected(item);
        }
        protected override int FragmentId => Resource.Layout.MovContasListFragment;
    }
}
