/*
 * Shows the sale-type list, backed by TabelaPrecoListViewModel, in the main activity's flMain
 * frame. FragTabelaPrecoList is the layout that BaseFragment inflates after the hamburger flag,
 * the options-menu flag and the title are set.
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
    [Register("gardaren.droid.fragments.TabelaPrecoListFragment")]
    public class TabelaPrecoListFragment : BaseFragment<TabelaPrecoListViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;

            // This enables options-menu callbacks for this fragment, but this class adds no
            // handler of its own.
            HasOptionsMenu = true;

            Activity.Title = "Lista de Tipos de Venda";

            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        protected override int FragmentId => Resource.Layout.FragTabelaPrecoList;
    }
}
