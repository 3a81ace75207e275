/*
 * Hosts the order-data page shown as tab 0 by PedidoPagerPdvFragment. It keeps the inflated view
 * and gives the view model a callback, FocoPessoa. Through this callback the view model can move
 * focus to the person field and bring up the soft keyboard.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Activities;
using GardaRen.Droid.Helpers;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.flMain)]
    [Register("gardaren.droid.fragments.PedidoPdvFragment")]
    public class PedidoPdvFragment : BaseFragment<PedidoPdvViewModel>
    {
        private View _view;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;

            // The view is kept so AplicaFocoPessoa can find the person field later; before
            // creation, _view is null and the callback does nothing.
            _view = base.OnCreateView(inflater, container, savedInstanceState);

            ViewModel.FocoPessoa = AplicaFocoPessoa;

            return _view;
        }

        public void AplicaFocoPessoa()
        {
            base.OnResume();

            if (_view != null)
            {
                var editTextPessoa = _view.FindViewById<EditText>(Resource.Id.editTextPessoa);

                if (editTextPessoa != null)
                {
                    // Focus is posted to the UI thread, while the keyboard request is made right
                    // away from the calling thread.
                    Activity.RunOnUiThread(() =>
                    {
                        editTextPessoa.RequestFocus();
                    });

                    InputMethodManager input = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
                    input.ShowSoftInput(editTextPessoa, ShowFlags.Implicit);
                }
            }
        }

        protected override int FragmentId => Resource.Layout.FragPedidoPdv;
    }
}
