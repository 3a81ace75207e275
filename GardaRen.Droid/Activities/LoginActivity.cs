/*
 * Hosts the login screen for LoginViewModel: it inflates activity_login, keeps the title on
 * NomeEmpresa, copies the typed username and password into the view model and runs the login and
 * configuration commands from the buttons.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Activities
{
    [Activity(Label = "RMS Mobile", Theme = "@style/AppTheme", LaunchMode = LaunchMode.SingleTop,
        ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true, Name = "gardaren.droid.activities.LoginActivity")]
    public class LoginActivity : MvxAppCompatActivity<LoginViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_login);

            Title = ViewModel.NomeEmpresa;
            // Any property change rewrites the title, not only a change of NomeEmpresa.
            ViewModel.PropertyChanged += (s, e) => Title = ViewModel.NomeEmpresa;

            var usuario = FindViewById<EditText>(Resource.Id.TbxUsername);
            var senha = FindViewById<EditText>(Resource.Id.TbxPassword);

            // Text flows only from the fields to the view model, on every change; view model
            // values never reach the fields.
            usuario.TextChanged += (s, e) => ViewModel.Username = usuario.Text;
            senha.TextChanged += (s, e) => ViewModel.Password = senha.Text;

            FindViewById<Button>(Resource.Id.BtnLogin).Click += (s, e) => ViewModel.LoginCommand.Execute();
            FindViewById<Button>(Resource.Id.BtnConfiguracao).Click += (s, e) => ViewModel.ExibeConfiguracao.Execute();
        }
    }
}
