/*
 * Shows the latest sales in a cancelable dialog with a vertical recycler list. OnCreateView
 * inflates the bound layout and sets a wrap-aware linear layout manager. It attaches a scroll
 * listener that holds the view model and installs an ImageListAdapter on the dialog's binding
 * context. OnStart then sizes the dialog window.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Droid.Support.V7.RecyclerView;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Assets;
using AndroidApp = Android.Support.V7.Widget.RecyclerView;

namespace GardaRen.Droid.Fragments
{
    [MvxDialogFragmentPresentation(Cancelable = true)]
    [Register("gardaren.droid.fragments.UltimasVendasFragment")]
    public class UltimasVendasFragment : MvxAppCompatDialogFragment<UltimasVendasViewModel>
    {
        public override void OnStart()
        {
            base.OnStart();

            // The size is relative to the screen and truncated to int; a 1080x1920 display gives a
            // 1069x1152 window (99% width, 60% height).
            Dialog.Window.SetLayout((int)(Resources.DisplayMetrics.WidthPixels * 0.99), (int)(Resources.DisplayMetrics.HeightPixels * 0.6));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Inflating with the binding context ties the list's bindings to this dialog's view
            // model.
            var view = this.BindingInflate(Resource.Layout.FragUltimasVendas, null);

            var recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.recyclerUltimasVendas);

            var layoutManager = new WrapLinearLayoutManager(Context, (int)LinearLayoutManager.Vertical, false);

            recyclerView.SetLayoutManager(layoutManager);

            // The listener gets the same layout manager instance that the list uses, along with
            // the view model and context.
            recyclerView.AddOnScrollListener(new EndlessRecyclerScrollListener(layoutManager, ViewModel, Context));

            recyclerView.Adapter = new ImageListAdapter(Context, BindingContext as IMvxAndroidBindingContext);

            return view;
        }
    }
}
