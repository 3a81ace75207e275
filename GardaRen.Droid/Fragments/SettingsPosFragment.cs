/*
 * Shows the ConfigurarPosViewModel screen as a cancelable dialog bound to the ConfigurarPosView
 * layout. The dialog is sized to the full screen width and 95% of its height.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Activities;

namespace GardaRen.Droid.Fragments
{
    [MvxDialogFragmentPresentation(Cancelable = true)]
    [Register("gardaren.droid.fragments.SettingsPosFragment")]
    public class SettingsPosFragment : MvxAppCompatDialogFragment<ConfigurarPosViewModel>
    {
        public override void OnStart()
        {
            base.OnStart();
            // Width is not scaled and height is truncated, so 1080x1920 gives 1080x1824.
            Dialog.Window.SetLayout(Resources.DisplayMetrics.WidthPixels, (int)(Resources.DisplayMetrics.HeightPixels * .95));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            base.OnCreateView(inflater, container, savedInstanceState);
            HasOptionsMenu = true;

            // Sets the host activity's title, not the dialog's.
            Activity.Title = "Configuração POS";

            // The view from base.OnCreateView is discarded; the result of BindingInflate, bound to
            // the view model, is returned instead.
            return this.BindingInflate(Resource.Layout.ConfigurarPosView, container);
        }        
    }
}
