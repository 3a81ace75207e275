/*
 * Presents the reversal screen as a cancelable dialog whose controls bind directly to its view
 * model.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxDialogFragmentPresentation(Cancelable = true)]
    [Register("gardaren.droid.fragments.EstornoFragment")]
    public class EstornoFragment : MvxAppCompatDialogFragment<EstornoViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The view from the base call is discarded. The layout is inflated through the
            // MvvmCross binding context so its bindings attach, and no parent is given.
            var view = this.BindingInflate(Resource.Layout.fragment_estorno, null);
            return view;
        }
    }
}
