/*
 * Hosts the order-items page. PedidoPagerPdvFragment places it as the second ViewPager tab with
 * ViewModel.Second. It only sets the hamburger flag before BaseFragment inflates
 * FragItensPedidoPdv.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Activities;
using GardaRen.Droid.Helpers;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.flMain)]
    [Register("gardaren.droid.fragments.ItensPedidoPdvFragment")]
    public class ItensPedidoPdvFragment : BaseFragment<ItensPedidoPdvViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;

            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        protected override int FragmentId => Resource.Layout.FragItensPedidoPdv;
    }
}
