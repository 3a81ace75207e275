/*
 * Shows the settings screen in the main content frame and fills two version labels from Global
 * after the base class builds the view. The desktop minimum-version label is filled only when
 * Global.IsWeb is false.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using GardaRen.Core.Helpers;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Activities;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    [Register("gardaren.droid.fragments.SettingsFragment")]
    public class SettingsFragment : BaseFragment<SettingsViewModel>
    {

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            Activity.Title = "Configuração";

            var view = base.OnCreateView(inflater, container, savedInstanceState);

            var versaoapp = view.FindViewById<TextView>(Resource.Id.versaoapp);
            // Labels are filled only if the layout contains them; a missing view is skipped rather
            // than causing a failure.
            if (versaoapp != null)
            {
                // With Global.VersaoSoftware set to "1.4", the label reads "Versão RMS Mobile:
                // v1.4".
                versaoapp.Text = "Versão RMS Mobile: v" + Global.VersaoSoftware;
            }

            // When IsWeb is true, versaorms keeps whatever text the layout gives it.
            if (!Global.IsWeb)
            {
                var versaorms = view.FindViewById<TextView>(Resource.Id.versaorms);
                if (versaorms != null)
                {
                    versaorms.Text = "Versão Mínima RMS Desktop: " + Global.VersaoRms;
                }
            }            

            return view;
        }

        protected override int FragmentId => Resource.Layout.SettingsView;
    }
}
