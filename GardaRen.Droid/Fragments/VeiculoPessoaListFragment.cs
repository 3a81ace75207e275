/*
 * Shows the person's vehicle list as a cancelable dialog, sized in OnStart to nearly the full
 * screen width and most of its height, with its bound layout inflated by MvvmCross.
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
    [Register("gardaren.droid.fragments.VeiculoPessoaListFragment")]
    public class VeiculoPessoaListFragment : MvxAppCompatDialogFragment<VeiculoPessoaListViewModel>
    {
        public override void OnStart()
        {
            base.OnStart();
            // Size is set in OnStart, once the dialog window exists; on a 1080x1920 screen it
            // becomes 1069x1536 pixels after the int casts truncate.
            Dialog.Window.SetLayout((int)(Resources.DisplayMetrics.WidthPixels * 0.99), (int)(Resources.DisplayMetrics.HeightPixels * 0.8));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            HasOptionsMenu = true;

            return this.BindingInflate(Resource.Layout.fragment_veiculopessoa, container);
        }
    }
}
