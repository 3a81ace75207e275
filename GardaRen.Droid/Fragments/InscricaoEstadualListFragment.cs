/*
 * Shows the state registration list in the main content frame, setting the activity title, the
 * hamburger menu and options-menu participation. Both menu overrides simply defer to the base
 * class.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    [Register("gardaren.droid.fragments.InscricaoEstadualListFragment")]
    public class InscricaoEstadualListFragment : BaseFragment<InscricaoEstadualListViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            // Without this, Android never calls OnCreateOptionsMenu or OnOptionsItemSelected for
            // this fragment.
            HasOptionsMenu = true;
            Activity.Title = "Lista de Inscrições";
            return base.OnCreateView(inflater, container, savedInstanceState);
        }
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {            
            base.OnCreateOptionsMenu(menu, inflater);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {            
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The layout resource this fragment reports to BaseFragment through the FragmentId
        /// override.
        /// </summary>
        protected override int FragmentId => Resource.Layout.InscricaoEstadualListView;
    }
}
