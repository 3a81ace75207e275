/*
 * Shows the NF-e data tab of the order editor, placed in the main frame container with back-stack
 * support. Its view is built by the base class from FragmentId.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.frame_container, AddToBackStack = true)]
    [Register("gardaren.droid.fragments.PedidoNfeFragment")]
    public class PedidoNfeFragment : BaseFragment<PedidoNfeViewModel>
    {

        protected override int FragmentId => Resource.Layout.fragment_pedidonfe;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Set ahead of the base call so the view the base builds is created with the hamburger
            // menu enabled.
            ShowHamburgerMenu = true;

            var view = base.OnCreateView(inflater, container, savedInstanceState);

            return view;
        }
    }
}
