/*
 * Shows a product's price table in a cancelable dialog bound to its view model. The dialog hands
 * its own dismiss method to the view model, so the view model can close the dialog itself.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxDialogFragmentPresentation(Cancelable =true)]
    [Register("gardaren.droid.fragments.TabelaPrecoProdutoFragment")]
    public class TabelaPrecoProdutoFragment: MvxAppCompatDialogFragment<TabelaPrecoProdutoViewModel>
    {

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.fragment_tabelapreco_produto, null);
            // The view model gets Dismiss as a delegate. After inflation, calling FecharDialog
            // from core code closes this dialog.
            ViewModel.FecharDialog = Dismiss;
            return view;
        }
    }
}
