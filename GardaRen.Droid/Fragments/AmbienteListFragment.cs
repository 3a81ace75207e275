/*
 * Ambiente list screen placed in MainActivity's content_frame, with the drawer button and title
 * set before BaseFragment inflates fragment_lista_ambiente.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    [Register("gardaren.droid.fragments.AmbienteListFragment")]
    public class AmbienteListFragment : BaseFragment<AmbienteListViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_lista_ambiente;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Set before calling the base, which reads it while building the toolbar.
            ShowHamburgerMenu = true;

            Activity.Title = "Lista de Ambientes";

            return base.OnCreateView(inflater, container, savedInstanceState);
        }
    }
}
