/*
 * Person screen in page_container; after the base setup, touching the city or person group field
 * calls ExibeAdicaoCidade or ExibeAdicaoGrupoPessoa on the view model.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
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

            View view = base.OnCreateView(inflater, container, savedInstanceState);

            var cidadeEditText = view.FindViewById<EditText>(Resource.Id.cidade_pessoa);
            // A field missing from the layout is skipped, leaving that hook out.
            if (cidadeEditText != null)
            {
                cidadeEditText.Touch += (v, e) =>
                {
                    // Only the Down action counts, so one tap, which also sends Up and possibly
                    // Move events, calls ExibeAdicaoCidade once.
                    if (e.Event.Action == MotionEventActions.Down)
                    {
                        ViewModel.ExibeAdicaoCidade();
                    }
                };
            }

            var grupoPessoaEditText = view.FindViewById<EditText>(Resource.Id.grupo_pessoa_pessoa);
            if (grupoPessoaEditText != null)
            {
                grupoPessoaEditText.Touch += (v, e) =>
                {
                    // Same Down-only check as the city field, so ExibeAdicaoGrupoPessoa is called
                    // once per tap.
                    if (e.Event.Action == MotionEventActions.Down)
                    {
                        ViewModel.ExibeAdicaoGrupoPessoa();
                    }
                };
            }

            return view;
        }
    }
}
