/*
 * Shows a cancelable MvvmCross dialog fragment that inflates its layout with bindings to its view
 * model, then resizes its window once the dialog starts.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxDialogFragmentPresentation(Cancelable = true)]
    [Register("gardaren.droid.fragments.AdicionarDetalheOrdemServicoFragment")]
    public class AdicionarDetalheOrdemServicoFragment : MvvmCross.Droid.Support.V7.AppCompat.MvxAppCompatDialogFragment<AdicionarDetalheOrdemServicoViewModel>
    {
        public override void OnStart()
        {
            base.OnStart();

            // Runs after base.OnStart so the dialog window exists; the casts truncate, so a 1080 x
            // 1920 screen gives 1069 x 1536 pixels (1069.2 and 1536.0).
            Dialog.Window.SetLayout((int)(Resources.DisplayMetrics.WidthPixels * 0.99), (int)(Resources.DisplayMetrics.HeightPixels * 0.8));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            HasOptionsMenu = true;

            // Sets the host activity's title, not the dialog's.
            Activity.Title = "Detalhes dos Serviços";
            var view = this.BindingInflate(Resource.Layout.AdicionarDetalheOrdemServicoFragment, container);
            return view;
        }
    }
}
