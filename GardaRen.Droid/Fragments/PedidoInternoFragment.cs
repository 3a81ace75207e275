/*
 * Runs the general-data page of an internal order, which PedidoInternoPagerFragment shows as the
 * "Dados Gerais" tab. OnCreateView links the product, comanda and attendant fields to ViewModel
 * lookups. It then gives the view model four callbacks that move focus to the comanda, product,
 * mesa and quantity fields. The callbacks look their fields up in _view, so they do nothing until
 * OnCreateView has stored the inflated view there. Any focus change on the product field starts a
 * product lookup. Losing focus on the comanda field starts a comanda lookup. Releasing a touch on
 * the attendant field opens the attendant selection.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.Helpers;
using GardaRen.Core.ViewModels;
using System;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    [Register("gardaren.droid.fragments.PedidoInternoFragment")]
    public class PedidoInternoFragment : BaseFragment<PedidoInternoViewModel>
    {
        /// <summary>
        /// Root view stored by OnCreateView. Every Aplica* method searches it for its field and
        /// skips all work while it is null.
        /// </summary>
        View _view;
        #region Propriedades
        protected override int FragmentId
        {
            get { return Resource.Layout.fragment_pedidointerno; }
        }
        #endregion

        #region Ciclo de Vida
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {            
            ShowHamburgerMenu = true;            

            _view = base.OnCreateView(inflater, container, savedInstanceState);
            var editTextProduto = _view.FindViewById<EditText>(GardaRen.Droid.Resource.Id.pedidointerno_produto_codigo_editText);
            if (editTextProduto != null)
            {
                // There is no HasFocus check, so DoBuscaCodigoProduto runs when the field gains
                // focus as well as when it loses it.
                editTextProduto.FocusChange += async (v, e) =>
                {
                    await ViewModel.DoBuscaCodigoProduto();

                };

                // Global.PermiteLetrasProduto picks the keyboard: true allows text product codes,
                // false limits input to digits.
                editTextProduto.InputType = Global.PermiteLetrasProduto ? Android.Text.InputTypes.ClassText : Android.Text.InputTypes.ClassNumber;
            }
            var editTextComanda = _view.FindViewById<EditText>(GardaRen.Droid.Resource.Id.pedidointerno_comanda_editText);
            if (editTextComanda != null)
            {
                // Named handler rather than a lambda, so the drawer check and the focus-loss test
                // can live in FocusChangeComanda.
                editTextComanda.FocusChange += FocusChangeComanda;

            }

            var editTextAtendente = _view.FindViewById<EditText>(GardaRen.Droid.Resource.Id.pedidointerno_atendente_editText);
            if (editTextAtendente != null)
            {
                editTextAtendente.Touch += (v, e) =>
                {
                    // Only the Up action calls DoExibeSelecaoAtendente, so a single tap, which
                    // produces both Down and Up, opens the selection once.
                    if (e.Event.Action == MotionEventActions.Up)
                    {
                        ViewModel.DoExibeSelecaoAtendente();                       
                    }
                };
            }

            // These callbacks let the view model move focus without holding Android views. They
            // are assigned again each time the view is recreated, so they always point at the
            // current _view.
            ViewModel.FocoComanda = AplicaFocoComanda;
            ViewModel.FocoProduto = AplicaFocoProduto;
            ViewModel.FocoMesa = AplicaFocoMesa;
            ViewModel.FocoQuantidade = AplicaFocoQuantidade;

            return _view;
        }
        
        /// <summary>
        /// Returns early while the navigation drawer (nav_view) is shown, so focus lost while the
        /// drawer is open does not start a search. Otherwise DoBuscaComanda runs only when the
        /// field loses focus, not when it gains it.
        /// </summary>
        async void FocusChangeComanda(object sender, View.FocusChangeEventArgs e)
        {
            if (Activity.FindViewById<Android.Support.Design.Widget.NavigationView>(GardaRen.Droid.Resource.Id.nav_view)?.IsShown == true)
            {
                return;
            }
            if (!e.HasFocus)
            {
                await ViewModel.DoBuscaComanda();
            }
        }
        public void AplicaFocoComanda()
        {
            base.OnResume();
            if (_view != null)
            {
                var editTextComanda = _view.FindViewById<EditText>(GardaRen.Droid.Resource.Id.pedidointerno_comanda_editText);
                if (editTextComanda != null)
                {
                    editTextComanda.RequestFocus();
                    // Context is null once the fragment is detached, so the keyboard request is
                    // skipped then but the focus request still runs.
                    if (Context != null)
                        ((Android.Views.InputMethods.InputMethodManager)Context.GetSystemService(Android.Content.Context.InputMethodService)).ShowSoftInput(editTextComanda, Android.Views.InputMethods.ShowFlags.Implicit);
                }

            }
        }
        /// <summary>
        /// Focus and keyboard work is posted through Activity.RunOnUiThread, so the view model may
        /// call this from any thread. The keyboard is shown with the Forced flag, and the soft
        /// input mode is set to always visible on the whole activity window, not just on this
        /// field.
        /// </summary>
        public void AplicaFocoMesa()
        {
            base.OnResume();
            if (_view != null)
            {
                var editTextMesa = _view.FindViewById<EditText>(GardaRen.Droid.Resource.Id.pedidointerno_mesa_editText);
                if (editTextMesa != null)
                {
                    Activity.RunOnUiThread(
                        () =>
                        {
                            editTextMesa.RequestFocus();
                            ((Android.Views.InputMethods.InputMethodManager)Context.GetSystemService(Android.Content.Context.InputMethodService)).ShowSoftInput(editTextMesa, Android.Views.InputMethods.ShowFlags.Forced);

                            Activity.Window.SetSoftInputMode(Android.Views.SoftInput.StateAlwaysVisible);
                        });
                }
            }
        }
        /// <summary>
        /// Runs on the calling thread, unlike AplicaFocoMesa, and asks for the keyboard with the
        /// Implicit flag.
        /// </summary>
        public void AplicaFocoProduto()
        {
            base.OnResume();
            if (_view != null)
            {
                var editTextProduto = _view.FindViewById<EditText>(GardaRen.Droid.Resource.Id.pedidointerno_produto_codigo_editText);
                if (editTextProduto != null)
                {
                    editTextProduto.RequestFocus();
                    ((Android.Views.InputMethods.InputMethodManager)Context.GetSystemService(Android.Content.Context.InputMethodService)).ShowSoftInput(editTextProduto, Android.Views.InputMethods.ShowFlags.Implicit);
                }

            }
        }
        /// <summary>
        /// Only RequestFocus is posted to the UI thread. SelectAll runs right away, so the field's
        /// current quantity is selected and typing replaces it.
        /// </summary>
        public void AplicaFocoQuantidade()
        {
            base.OnResume();
            if (_view != null)
            {
                var editTextQuantidade = _view.FindViewById<EditText>(GardaRen.Droid.Resource.Id.pedidointerno_produto_quantidade_editText);
                if (editTextQuantidade != null)
                {
                    Activity.RunOnUiThread(
                        () =>
                        {
                            editTextQuantidade.RequestFocus();
                        });
                    editTextQuantidade.SelectAll();
                }

            }
        }
        #endregion
    }
}
