/*
 * Home screen in content_frame; before the base inflates fragment_home, it gives HomeViewModel
 * callbacks into the Android side.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Activities;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    [Register("gardaren.droid.fragments.HomeFragment")]
    public class HomeFragment : BaseFragment<HomeViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_home;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;

            Activity.Title = "RMS Mobile";

            // FinalizaAtividadeAction finishes the hosting activity when invoked.
            ViewModel.FinalizaAtividadeAction = Activity.Finish;
            // Refreshes drawer item visibility; it does nothing while MainActivity has no
            // MenuFragment, which MenuFragment sets when its view is created.
            ViewModel.AlterarNomeBotoesAction = () => ((MainActivity)Activity).MenuFragment?.AtualizaItens();

            return base.OnCreateView(inflater, container, savedInstanceState);
        }
    }
}
