/*
 * Builds a form with a model spinner and year, series, start-number and end-number fields that
 * refill with "0" when cleared. OnCreateView inflates the bound layout and fills the spinner from
 * two global module flags. It attaches one shared handler to the numeric fields and gives the view
 * model five callbacks, each of which focuses a field and asks for the soft keyboard. The text of
 * each spinner selection goes to the view model. When the activity is created, focus starts on the
 * series field.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.Helpers;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Activities;
using System.Collections;

namespace GardaRen.Droid.Fragments
{
    /// <summary>
    /// The third argument is the back-stack flag, so this fragment is added to the back stack when
    /// presented.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.nav_host_fragment, true)]
    [Register("gardaren.droid.fragments.InutilizarFaixaFragment")]
    public class InutilizarFaixaFragment : BaseFragment<InutilizarFaixaViewModel>
    {
        /// <summary>
        /// Root view from OnCreateView; each focus callback looks its field up here and does
        /// nothing while it is null.
        /// </summary>
        private View _view;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;

            ((MainActivity)Activity).Title = "Inutilizar Faixa";
            _view = base.OnCreateView(inflater, container, savedInstanceState);
            var spinner = _view.FindViewById<Spinner>(Resource.Id.spinner1);

            if (spinner != null)
            {
                // Items follow the order of the checks: with both flags set the spinner lists
                // "NF-e" then "NFC-e"; with neither it is empty and nothing can be selected.
                ArrayList tipos = new ArrayList();
                if (Global.ModuloNfe)
                {
                    tipos.Add("NF-e");
                }
                if (Global.ModuloNfce)
                {
                    tipos.Add("NFC-e");
                }
                ArrayAdapter adapter = new ArrayAdapter(_view.Context, Resource.Layout.spinner_custom_layout, tipos);
                // Closed and drop-down rows use separate layouts.
                adapter.SetDropDownViewResource(Resource.Layout.spinner_dropdown_item);
                spinner.Adapter = adapter;
                spinner.Prompt = "Modelo";
                // Android can raise ItemSelected for the initial position after the adapter is
                // set, so the view model may get the first model without a tap.
                spinner.ItemSelected += Spinner_ItemSelected;
            }

            var editTextAno = _view.FindViewById<EditText>(Resource.Id.editTextAno);
            if (editTextAno != null)
            {
                // All four numeric fields share this handler, which acts on whichever field raised
                // the event.
                editTextAno.TextChanged += TextChangedNumberFields;
            }

            var editTextSerie = _view.FindViewById<EditText>(Resource.Id.editTextSerie);
            if (editTextSerie != null)
            {
                editTextSerie.TextChanged += TextChangedNumberFields;
            }

            var editTextNrInicial = _view.FindViewById<EditText>(Resource.Id.editTextNrInicial);
            if (editTextNrInicial != null)
            {
                editTextNrInicial.TextChanged += TextChangedNumberFields;
            }

            var editTextNrFinal = _view.FindViewById<EditText>(Resource.Id.editTextNrFinal);
            if (editTextNrFinal != null)
            {
                editTextNrFinal.TextChanged += TextChangedNumberFields;
            }

            // These let the view model move focus between fields without holding Android views.
            ViewModel.FocoAno = AplicaFocoAno;
            ViewModel.FocoSerie = AplicaFocoSerie;
            ViewModel.FocoNrInicial = AplicaFocoNrInicial;
            ViewModel.FocoNrFinal = AplicaFocoNrFinal;
            ViewModel.FocoJustificativa = AplicaFocoJustificativa;
            return _view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            // Focus goes to the series field before base.OnActivityCreated; _view is already set
            // because OnCreateView has returned.
            AplicaFocoSerie();
            base.OnActivityCreated(savedInstanceState);
        }

        private void TextChangedNumberFields(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Any sender that is not an EditText is ignored.
            var textControl = sender as EditText;

            // When a field is emptied it becomes "0" with all text selected, so the next digit
            // replaces it. Setting Text raises TextChanged again, but the text is then "0", so the
            // handler stops.
            if (textControl != null && string.IsNullOrEmpty(textControl.Text))
            {
                textControl.Text = "0";
                textControl.SelectAll();
            }
        }

        private void Spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var spinner = (Spinner)sender;

            // Reads the item at the reported position, one of the strings added in OnCreateView,
            // and passes its text to the view model.
            var selectedItem = spinner.GetItemAtPosition(e.Position);

            ViewModel.DoModeloSelectionChanged(selectedItem.ToString());
        }

        protected override int FragmentId => Resource.Layout.InutilizarFaixaFragment;

        /// <summary>
        /// Focuses the year field and asks for the keyboard with the implicit flag, with no
        /// UI-thread post, so it must be called on the UI thread.
        /// </summary>
        public void AplicaFocoAno()
        {
            base.OnResume();
            if (_view != null)
            {
                var editTextAno = _view.FindViewById<EditText>(Resource.Id.editTextAno);
                if (editTextAno != null)
                {
                    editTextAno.RequestFocus();
                    Android.Views.InputMethods.InputMethodManager imm = (Android.Views.InputMethods.InputMethodManager)this.Context.GetSystemService(Context.InputMethodService); // Context from fragment
                    imm.ShowSoftInput(editTextAno, Android.Views.InputMethods.ShowFlags.Implicit);
                }
            }
        }

        /// <summary>
        /// Also called from OnActivityCreated to choose the starting field.
        /// </summary>
        public void AplicaFocoSerie()
        {
            base.OnResume();
            if (_view != null)
            {
                var editTextSerie = _view.FindViewById<EditText>(Resource.Id.editTextSerie);
                if (editTextSerie != null)
                {
                    editTextSerie.RequestFocus();
                    Android.Views.InputMethods.InputMethodManager imm = (Android.Views.InputMethods.InputMethodManager)this.Context.GetSystemService(Context.InputMethodService); // Context from fragment
                    imm.ShowSoftInput(editTextSerie, Android.Views.InputMethods.ShowFlags.Implicit);
                }
            }
        }

        /// <summary>
        /// Here the local editTextSerie holds the start-number field.
        /// </summary>
        public void AplicaFocoNrInicial()
        {
            base.OnResume();
            if (_view != null)
            {
                var editTextSerie = _view.FindViewById<EditText>(Resource.Id.editTextNrInicial);
                if (editTextSerie != null)
                {
                    editTextSerie.RequestFocus();
                    Android.Views.InputMethods.InputMethodManager imm = (Android.Views.InputMethods.InputMethodManager)this.Context.GetSystemService(Context.InputMethodService); // Context from fragment
                    imm.ShowSoftInput(editTextSerie, Android.Views.InputMethods.ShowFlags.Implicit);
                }
            }
        }

        /// <summary>
        /// Same steps as the other focus callbacks, applied to the end-number field.
        /// </summary>
        public void AplicaFocoNrFinal()
        {
            base.OnResume();
            if (_view != null)
            {
                var editTextSerie = _view.FindViewById<EditText>(Resource.Id.editTextNrFinal);
                if (editTextSerie != null)
                {
                    editTextSerie.RequestFocus();
                    Android.Views.InputMethods.InputMethodManager imm = (Android.Views.InputMethods.InputMethodManager)this.Context.GetSystemService(Context.InputMethodService); // Context from fragment
                    imm.ShowSoftInput(editTextSerie, Android.Views.InputMethods.ShowFlags.Implicit);
                }
            }
        }

        /// <summary>
        /// Focuses editTextJustificativa, which has no TextChanged handler, so clearing it leaves
        /// it empty instead of "0".
        /// </summary>
        public void AplicaFocoJustificativa()
        {
            base.OnResume();
            if (_view != null)
            {
                var editText = _view.FindViewById<EditText>(Resource.Id.editTextJustificativa);
                if (editText != null)
                {
                    editText.RequestFocus();
                    Android.Views.InputMethods.InputMethodManager imm = (Android.Views.InputMethods.InputMethodManager)this.Context.GetSystemService(Context.InputMethodService); // Context from fragment
                    imm.ShowSoftInput(editText, Android.Views.InputMethods.ShowFlags.Implicit);
                }
            }
        }
    }
}
