/*
 * Shows the EditTextPedidoViewModel screen as a cancelable MvvmCross dialog. It inflates and binds
 * the EditTextPedidoView layout and resizes the window when the dialog starts.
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
    [Register("gardaren.droid.fragments.EditTextPedidoFragment")]
    public class EditTextPedidoFragment : MvxAppCompatDialogFragment<EditTextPedidoViewModel>
    {
        public override void OnStart()
        {
            base.OnStart();
            // After base.OnStart the dialog window exists. It is set to 99% of width and 50% of
            // height, so 1080x1920 becomes 1069x960.
            Dialog.Window.SetLayout((int)(Resources.DisplayMetrics.WidthPixels * .99), (int)(Resources.DisplayMetrics.HeightPixels * .5));
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            HasOptionsMenu = true;
            return this.BindingInflate(Resource.Layout.EditTextPedidoView, container);
        }
    }
}
