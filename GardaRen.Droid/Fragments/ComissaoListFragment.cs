/*
 * Commission list screen in content_frame; it turns on the drawer button and titles the activity
 * before BaseFragment inflates fragment_lista_comissao.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    [Register("gardaren.droid.fragments.ComissaoListFragment")]
    public class ComissaoListFragment : BaseFragment<ComissaoListViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_lista_comissao;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base reads this during the call below, so it has to be set first.
            ShowHamburgerMenu = true;

            Activity.Title = "Comissões";

            return base.OnCreateView(inflater, container, savedInstanceState);
        }
    }
}
