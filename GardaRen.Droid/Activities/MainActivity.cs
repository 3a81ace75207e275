using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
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

            // Must be set here, because OnBackPressed uses it.
            DrawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            // O menu lateral fica dentro da gaveta, como no layout (fechada, ele não está visível)
            DrawerLayout.FindViewById<NavigationView>(Resource.Id.nav_view);
        }

        public override void OnBackPressed()
        {
            // An open drawer consumes Back and only closes.
            if (DrawerLayout.IsDrawerOpen(GravityCompat.Start))
            {
                DrawerLayout.CloseDrawers();
            }
            else if (TelaAtual() is IBaseViewModel tela && !(tela is HomeViewModel))
            {
                // The screen decides where Back goes. Home, or no screen found, falls through to
                // the default behaviour.
                tela.VoltarPressionado();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        // O view model do fragmento exibido por último no conteúdo (o menu lateral não conta)
        private object TelaAtual() => SupportFragmentManager.Fragments.OfType<MvvmCross.Droid.Support.V4.MvxFragment>()
            .LastOrDefault(f => f.View != null && !(f is Fragments.MenuFragment))?.ViewModel;
    }
}
