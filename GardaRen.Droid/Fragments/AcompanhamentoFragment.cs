/*
 * Shows AcompanhamentoViewModel as a dialog the user can dismiss, with the bound
 * fragment_acompanhamentos layout as its content.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxDialogFragmentPresentation(Cancelable = true)]
    [Register("gardaren.droid.fragments.AcompanhamentoFragment")]
    public class AcompanhamentoFragment : MvxAppCompatDialogFragment<AcompanhamentoViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base view is discarded; the returned view comes from BindingInflate, which ties
            // the layout to the view model.
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_acompanhamentos, container);
        }
    }
}
