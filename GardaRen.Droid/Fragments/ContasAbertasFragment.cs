/*
 * Shows the list of open account movements as a cancelable dialog bound to its view model. Each
 * time the dialog starts it is resized to almost the full screen width. The list also gets a
 * scroll listener that holds the view model, so scrolling can ask it for more rows.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxDialogFragmentPresentation(Cancelable = true)]
    [Register("gardaren.droid.fragments.ContasAbertasFragment")]
    public class ContasAbertasFragment : MvxAppCompatDialogFragment<ContasAbertasViewModel>
    {
        public override void OnStart()
        {
            base.OnStart();
            // Sizes the window from the screen metrics. For example, a 1080x1920 display gives
            // 1069x1152 pixels. This runs after base.OnStart, which shows the dialog, so the size
            // set here is applied to the visible dialog.
            Dialog.Window.SetLayout((int)(Resources.DisplayMetrics.WidthPixels * 0.99), (int)(Resources.DisplayMetrics.HeightPixels * 0.60));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            HasOptionsMenu = true;
            Activity.Title = "Lista de Mov. de Contas";
            var view = this.BindingInflate(Resource.Layout.fragment_listamovimentocontasemaberto, null);

            var content = view.FindViewById<MvxListView>(Resource.Id.file_list);
            // The layout must contain file_list, because the result of FindViewById is used
            // without a null check.
            content.SetOnScrollListener(new EndlessScrollListener(ViewModel));
            
            return view;
        }

    }
}
