/*
 * Shows the POS list screen in the main content frame. It sets the title and menus, then
 * configures the poslist recycler view in the base-built layout with a vertical
 * WrapLinearLayoutManager and a SimpleItemDecoration. OnCreate initialises Xamarin.Essentials with
 * the host activity.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Droid.Support.V7.RecyclerView;
using GardaRen.Core.ViewModels;
using MvvmCross.Platforms.Android.Views;
using GardaRen.Droid.Activities;
using Android.Support.Design.Widget;
using GardaRen.Droid.Assets;
using Xamarin.Essentials;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    [Register("gardaren.droid.fragments.PosControleListFragment")]
    public class PosControleListFragment : BaseFragment<PosControleListViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            HasOptionsMenu = true;

            Activity.Title = "Lista de POS";

            var view = base.OnCreateView(inflater, container, savedInstanceState);

            MvxRecyclerView recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.poslist);

            // Vertical orientation with reverseLayout false, so items run top to bottom in adapter
            // order.
            WrapLinearLayoutManager linearLayoutManager = new WrapLinearLayoutManager(Context, LinearLayoutManager.Vertical, false);

            recyclerView.SetLayoutManager(linearLayoutManager);

            recyclerView.AddItemDecoration(new SimpleItemDecoration(Context));

            view.FindViewById<FloatingActionButton>(Resource.Id.fabNovoPos);

            return view;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Runs before OnCreateView, so Essentials is tied to the host activity from early in
            // the fragment's lifecycle.
            Xamarin.Essentials.Platform.Init(Activity, savedInstanceState);
        }

        protected override int FragmentId => Resource.Layout.PosControleListView;
    }
}
