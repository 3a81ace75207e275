/*
 * Shows the items tab of the NF-e order editor. It is presented in the main frame container and
 * added to the back stack, and the base class builds it from the layout named by FragmentId.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Assets;
using Android.Widget;
using Android.Support.V7.Widget;
using GardaRen.Core.Helpers;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.frame_container, AddToBackStack = true)]
    [Register("gardaren.droid.fragments.ItensPedidoNfeFragment")]
    public class ItensPedidoNfeFragment : BaseFragment<ItensPedidoNfeViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_itempedidonfe;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The flag is assigned before base.OnCreateView runs, so the base view creation
            // already sees it as true.
            ShowHamburgerMenu = true;
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            return view;
        }
    }

}
