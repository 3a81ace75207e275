using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Activities
{
    // Atividade principal: menu lateral (MenuFragment em navigation_frame) e as áreas onde os fragmentos são exibidos
    [Activity(Label = "RMS Mobile", Theme = "@style/AppTheme", LaunchMode = LaunchMode.SingleTop,
        ConfigurationChanges = ConfigChanges.ScreenSize, Name = "gardaren.droid.activities.MainActivity")]
    public class MainActivity : MvxAppCompatActivity<MainViewModel>
    {
        public DrawerLayout DrawerLayout { get; private set; }

        public Fragments.MenuFragment MenuFragment { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_main);

            DrawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

            foreach (var id in new[] { Resource.Id.navigation_frame, Resource.Id.content_frame, Resource.Id.page_container,
                Resource.Id.flMain, Resource.Id.nav_host_fragment, Resource.Id.frame_container })
            {
                DrawerLayout.FindViewById<FrameLayout>(id);
            }
        }

        public override void OnBackPressed()
        {
            if (DrawerLayout.IsDrawerOpen(GravityCompat.Start))
            {
                DrawerLayout.CloseDrawers();
            }
            else
            {
                base.OnBackPressed();
            }
        }
    }
}
