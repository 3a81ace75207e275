using Android.App;
using Android.Content.PM;
using Android.OS;
using MvvmCross.Droid.Support.V7.AppCompat;

namespace GardaRen.Droid.Activities
{
    // Atividade de entrada: executa o Setup na pasta de dados do app, que inicia o App e o AppStart
    [Activity(MainLauncher = true, Label = "RMS Mobile", Theme = "@style/Theme.Splash", NoHistory = true,
        ScreenOrientation = ScreenOrientation.Portrait, Name = "gardaren.droid.activities.SplashScreen")]
    public class SplashScreen : MvxSplashScreenAppCompatActivity
    {
        public SplashScreen() : base(Resource.Layout.SplashScreen)
        {
        }

        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Runs after base.OnCreate; Setup gets the app's private files directory as its data
            // folder.
            await new Setup(FilesDir.AbsolutePath).Inicializar();
        }
    }
}
