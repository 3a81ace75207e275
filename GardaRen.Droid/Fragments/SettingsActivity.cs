/*
 * Shows the startup settings screen as a portrait, no-history activity. It registers itself in
 * PropriedadesEstaticas.SettingsActivity so other code can reach it. It fills the version labels
 * from Global and hands the back button to the view model.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.WeakSubscription;
using GardaRen.Core.Helpers;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Activities;
using GardaRen.Droid.Helpers;

namespace GardaRen.Droid.Fragments
{
    [Activity(Label = "RMS Mobile", Theme = "@style/AppTheme.Settings", LaunchMode = LaunchMode.SingleTop,
        ConfigurationChanges = ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait,
        NoHistory = true, Name = "gardaren.droid.activities.SettingsActivity")]
    public class SettingsActivity : MvxAppCompatActivity<SettingsInicialViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.SettingsPage);

            // Stored so code outside this activity can reach the running settings instance.
            PropriedadesEstaticas.SettingsActivity = this;

            var textViewVersao = this.FindViewById<TextView>(Resource.Id.textViewVersao);

            if (textViewVersao != null)
            {
                textViewVersao.Text = "Versão RMS Mobile: v" + Global.VersaoSoftware;
            }

            // The minimum desktop version label is filled only when Global.IsWeb is false;
            // otherwise it keeps its layout text.
            if (!Global.IsWeb)
            {
                var textViewVesaoMinima = this.FindViewById<TextView>(Resource.Id.textViewVersaoMinima);

                if (textViewVesaoMinima != null)
                {
                    textViewVesaoMinima.Text = "Versão Mínima RMS Desktop: " + Global.VersaoRms;
                }
            }
        }

        public override void OnBackPressed()
        {
            // The base call is not made, so back does not close the activity by itself;
            // VoltarPressionado decides what happens.
            ViewModel.VoltarPressionado();
        }
    }
}
