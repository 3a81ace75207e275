/*
 * Shows the POS Controle screen in the main activity's content frame. It sets the activity title
 * and enables the hamburger menu and the options menu before the base class creates the view.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Activities;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    [Register("gardaren.droid.fragments.PosControleFragment")]
    public class PosControleFragment : BaseFragment<PosControleViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            // Lets this fragment take part in the toolbar options menu.
            HasOptionsMenu = true;

            Activity.Title = "POS Controle";

            return base.OnCreateView(inflater, container, savedInstanceState);
        }        

        protected override int FragmentId => Resource.Layout.PosControleView;
    }
}
