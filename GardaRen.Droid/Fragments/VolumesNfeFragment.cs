/*
 * Shows the transport and volumes tab of the NF-e order editor. It is presented in the main frame
 * container with back-stack support and built by the base class from FragmentId.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Assets;
using GardaRen.Core.Helpers;
using Android.Support.V7.Widget;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.frame_container, AddToBackStack = true)]
    [Register("gardaren.droid.fragments.VolumesNfeFragment")]
    public class VolumesNfeFragment : BaseFragment<VolumesNfeViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_volumesnfe;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The hamburger menu flag is set ahead of the base call. Its add-volume action is
            // driven from the pager's floating button, not from this fragment.
            ShowHamburgerMenu = true;
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            return view;
        }
    }

}
