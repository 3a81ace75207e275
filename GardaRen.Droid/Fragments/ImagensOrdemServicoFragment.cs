/*
 * Shows the service-order images screen in the main content frame. Its recycler view gets an item
 * decoration and an ImageListAdapter that shares the fragment's binding context. The fragment also
 * initialises Xamarin.Essentials with the host activity and passes permission results on to
 * Plugin.Permissions.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Assets;
using Xamarin.Essentials;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    [Register("gardaren.droid.fragments.ImagensOrdemServicoFragment")]
    public class ImagensOrdemServicoFragment : BaseFragment<ImagensOrdemServicoViewModel>
    {
        private MvxRecyclerView _imagensView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            _imagensView = view.FindViewById<MvxRecyclerView>(Resource.Id.imagensView);
            _imagensView.AddItemDecoration(new SimpleItemDecoration(Context));
            // The "as" cast yields null if the binding context is not an
            // IMvxAndroidBindingContext; the adapter receives whatever the cast produces.
            _imagensView.Adapter = new ImageListAdapter(Context, BindingContext as IMvxAndroidBindingContext);
            return view;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Xamarin.Essentials needs the current activity for its platform calls, so it is
            // initialised here, before the view is built.
            Xamarin.Essentials.Platform.Init(Activity, savedInstanceState);
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override int FragmentId => Resource.Layout.ImagensOrdemServicoView;
    }
}
