/*
 * Shows the attendant list in the main activity's flMain frame, with FragFuncionarioList as the
 * layout that BaseFragment inflates. OnCreateView turns on the hamburger menu and the options menu
 * and sets the title before the base class creates the bound view.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Activities;
using GardaRen.Droid.Assets;
using GardaRen.Droid.Helpers;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.flMain)]
    [Register("gardaren.droid.fragments.FuncionarioListFragment")]
    public class FuncionarioListFragment : BaseFragment<FuncionarioListViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;

            // Without this flag, Android does not route the options-menu callbacks below to this
            // fragment.
            HasOptionsMenu = true;

            Activity.Title = "Lista de Atendentes";

            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The add action is consumed here by returning true, which keeps it from reaching
                // the base handler.
                case Resource.Id.action_add:
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);

            }
        }

        protected override int FragmentId => Resource.Layout.FragFuncionarioList;
    }
}
