using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.page_container, false)]
    [Register("gardaren.droid.fragments.PessoaFragment")]
    public class PessoaFragment : BaseFragment<PessoaViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_pessoa;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;

            Activity.Title = "Pessoa";

            return base.OnCreateView(inflater, container, savedInstanceState);
        }
    }
}
