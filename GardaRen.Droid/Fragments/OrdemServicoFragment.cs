/*
 * Shows the service-order screen in the main activity's content frame with the hamburger menu
 * enabled. The base class creates the view.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    [Register("gardaren.droid.fragments.OrdemServicoFragment")]
    public class OrdemServicoFragment : BaseFragment<OrdemServicoViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        /// <summary>
        /// The layout resource id this screen exposes through the FragmentId override.
        /// </summary>
        protected override int FragmentId => Resource.Layout.OrdemServicoView;
    }
}
