/*
 * Shows the volume screen as a cancelable dialog and hands the view model a delegate that closes
 * it.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Android.Support.V7.Widget;
using GardaRen.Core.ViewModels;
using GardaRen.Droid;
using GardaRen.Core.Helpers;

namespace GardaRen.Droid.Fragments
{
    [MvxDialogFragmentPresentation(Cancelable = true)]
    [Register("gardaren.droid.fragments.VolumeFragment")]
    public class VolumeFragment : MvxAppCompatDialogFragment<VolumeViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Giving the view model Dismiss as FecharDialog lets its code close this dialog; it is
            // assigned after base.OnCreateView and before the layout is inflated.
            ViewModel.FecharDialog = Dismiss;

            // The bound layout is inflated with a null root.
            return this.BindingInflate(Resource.Layout.fragment_volume, null);
        }
    }
}
