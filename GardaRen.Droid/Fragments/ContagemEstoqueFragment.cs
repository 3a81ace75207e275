/*
 * Drives a screen with a product-code field, a quantity field and a bound item list. OnCreateView
 * inflates the layout through the base class, sends each focus change and text change of the code
 * field to async view-model methods, and hands the view model three callbacks. These callbacks
 * move focus to the code or quantity field or scroll the list to the top. They find views in the
 * stored root view and post the focus or scroll work to the UI thread. The menu's sync item runs
 * the view model's sync command.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Controls;
using System;
using System.Linq;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.nav_host_fragment)]
    [Register("gardaren.droid.fragments.ContagemEstoqueFragment")]
    public class ContagemEstoqueFragment : BaseFragment<ContagemEstoqueViewModel>
    {
        /// <summary>
        /// Root view kept from OnCreateView; every callback below does nothing while it is null.
        /// </summary>
        private View _view;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            HasOptionsMenu = true;
            Activity.Title = "Contagem de Estoque";
            _view = base.OnCreateView(inflater, container, savedInstanceState);
            var editTextCodigoProduto = _view.FindViewById<Android.Widget.EditText>(Resource.Id.editTextCodigoProduto);
            if (editTextCodigoProduto != null)
            {
                // FocusChange fires both when focus is gained and when it is lost, and the handler
                // does not read e.HasFocus, so the view-model method runs in both cases.
                editTextCodigoProduto.FocusChange += async (v, e) =>
                {
                    await ViewModel.DoBuscaCodigoProdutoLostFocus();
                };
                // Called on every edit, including edits made from code, with the field's full
                // current text.
                editTextCodigoProduto.TextChanged += async (v, e) =>
                {
                    await ViewModel.DoBuscaCodigoProdutoTextChange(editTextCodigoProduto.Text);
                };
            }
            // Each OnCreateView assigns these again, so the view model always calls methods that
            // read the latest _view.
            ViewModel.FocoCodigo = AplicaFocoCodigo;
            ViewModel.FocoQuantidade = AplicaFocoQuantidade;
            ViewModel.ScrollToTop = ScrollToTop;
            return _view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.top_navigation_menu, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case (Resource.Id.menuSync):
                    if (ViewModel != null)
                    {
                        ViewModel.Sincroniza.Execute();
                    }
                    // Returns true even when ViewModel is null, so the sync item never reaches the
                    // base handler.
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnResume()
        {
            // Requested before base.OnResume, every time the fragment returns to the foreground.
            AplicaFocoCodigo();
            base.OnResume();
        }

        protected override int FragmentId => Resource.Layout.ContagemEstoqueFragment;
        public void AplicaFocoCodigo()
        {
            if (_view != null)
            {
                var editTextCodigo = _view.FindViewById<Android.Widget.EditText>(Resource.Id.editTextCodigoProduto);
                if (editTextCodigo != null)
                {
                    // Only the focus request is posted to the UI thread; the keyboard request
                    // below runs at once on the calling thread.
                    Activity.RunOnUiThread(() =>
                    {
                        editTextCodigo.RequestFocus();
                    });
                    Android.Views.InputMethods.InputMethodManager imm = (Android.Views.InputMethods.InputMethodManager)this.Context.GetSystemService(Context.InputMethodService); // Context from fragment
                    imm.ShowSoftInput(editTextCodigo, Android.Views.InputMethods.ShowFlags.Implicit);
                }
            }
        }

        public void AplicaFocoQuantidade()
        {
            if (_view != null)
            {
                var editTextQuantidade = _view.FindViewById<EditTextCustomKeyboard>(Resource.Id.editTextQuantidade);
                if (editTextQuantidade != null)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        editTextQuantidade.RequestFocus();

                        Android.Views.InputMethods.InputMethodManager imm = (Android.Views.InputMethods.InputMethodManager)this.Context.GetSystemService(Context.InputMethodService); // Context from fragment
                        imm.ShowSoftInput(editTextQuantidade, Android.Views.InputMethods.ShowFlags.Implicit);
                        // Inside the same UI-thread post, the implicit show is followed by a
                        // forced toggle of the soft input.
                        imm.ToggleSoftInput(Android.Views.InputMethods.ShowFlags.Forced, Android.Views.InputMethods.HideSoftInputFlags.ImplicitOnly);
                    });
                }
            }
        }

        public void ScrollToTop()
        {
            if (_view != null)
            {
                var listItens = _view.FindViewById<MvxRecyclerView>(Resource.Id.listItens);
                // Scrolls only when the bound source holds at least one item; Cast and Count walk
                // the whole source to find that out.
                if (listItens != null && (listItens.ItemsSource).Cast<object>().Count() > 0)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        listItens.ScrollToPosition(0);
                    });
                }
            }
        }
    }
}
