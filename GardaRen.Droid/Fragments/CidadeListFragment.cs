/*
 * City list screen placed in page_container rather than content_frame, with the drawer button and
 * title set before BaseFragment inflates fragment_lista_cidade.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.page_container, false)]
    [Register("gardaren.droid.fragments.CidadeListFragment")]
    public class CidadeListFragment : BaseFragment<CidadeListViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_lista_cidade;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Must precede the base call, which decides on the drawer toggle from it.
            ShowHamburgerMenu = true;

            Activity.Title = "Lista de Cidades";

            return base.OnCreateView(inflater, container, savedInstanceState);
        }
    }
}
