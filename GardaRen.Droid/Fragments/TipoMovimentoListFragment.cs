/*
 * Lists movement types inside the main frame container, added to the back stack. The base class
 * builds the view from FragmentId, after the hamburger menu, options menu and activity title are
 * set.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.frame_container, AddToBackStack = true)]
    [Register("gardaren.droid.fragments.TipoMovimentoListFragment")]
    public class TipoMovimentoListFragment: BaseFragment<TipoMovimentoListViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_listatipomovimento;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // All three settings are made before base.OnCreateView, so the base sees them while
            // creating the view.
            ShowHamburgerMenu = true;
            HasOptionsMenu = true;
            Activity.Title = "Lista de Tipos de Movimento";
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            return view;
        }
    }


}
