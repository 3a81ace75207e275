/*
 * Shows a bound list screen in the main view model's host container. OnCreateView turns on the
 * hamburger icon and the options menu and sets the activity title, then lets the base class
 * inflate the layout named by FragmentId.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.nav_host_fragment)]
    [Register("gardaren.droid.fragments.FormaPagamentoListFragment")]
    public class FormaPagamentoListFragment : BaseFragment<FormaPagamentoListViewModel>
    {
        protected override int FragmentId => Resource.Layout.FormaPagamentoListFragment;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;

            HasOptionsMenu = true;

            Activity.Title = "Lista de Formas de Pagamento";
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Inflates no menu here, so the menu holds only items added by the base class or the
            // activity.
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The add item is reported as handled with no other action, so the base handler
                // never receives it.
                case Resource.Id.menuAdicionar:
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
