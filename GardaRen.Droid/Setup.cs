/*
 * Starts the Android side of the app in a fixed order. It sets the version, points settings at a
 * file in the data folder, opens and registers the database, and registers the MvvmCross
 * singletons and the platform services. Only then does it initialize the core App and start the
 * first screen.
 */
using System.IO;
using System.Threading.Tasks;
using Android.App;
using GardaRen.Core;
using GardaRen.Core.Helpers;
using GardaRen.Core.Services;
using GardaRen.Droid.Services;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Json;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Plugin.Settings;

namespace GardaRen.Droid
{
    // Monta o lado da plataforma na pasta de dados do app, depois o App do core e o AppStart
    public class Setup
    {
        private readonly string _pastaDados;

        public Setup(string pastaDados)
        {
            _pastaDados = pastaDados;
        }

        public async Task Inicializar()
        {
            Global.VersaoSoftware = typeof(Setup).Assembly.GetName().Version.ToString();
            // This is set before anything reads settings, so every value comes from this file.
            CrossSettings.Arquivo = Path.Combine(_pastaDados, "settings.json");
            // The database is opened and registered before App exists, so core code that resolves
            // it during Initialize finds it.
            Mvx.RegisterSingleton(await GardaRen.Core.Database.Database.Abrir(Path.Combine(_pastaDados, "GardaRen.db3")));

            var app = new App();
            Mvx.RegisterSingleton<IMvxApplication>(app);
            Mvx.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());
            Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            Mvx.RegisterSingleton<IMvxJsonConverter>(new MvxJsonConverter());
            Mvx.RegisterSingleton<IMvxViewPresenter>(AndroidHost.Presenter);
            // These services are built only when first resolved, and then one instance is reused,
            // so the timer inside TaskService lives on.
            Mvx.LazyConstructAndRegisterSingleton<IDialogService, DialogService>();
            Mvx.LazyConstructAndRegisterSingleton<IFileService, FileService>();
            Mvx.LazyConstructAndRegisterSingleton<IGpsService, GpsService>();
            Mvx.LazyConstructAndRegisterSingleton<ITaskService, TaskService>();
            Mvx.LazyConstructAndRegisterSingleton<IUpdateService, UpdateService>();
            Mvx.LazyConstructAndRegisterSingleton<IMontaDocumentoService, MontaDocumentoService>();
            Mvx.LazyConstructAndRegisterSingleton<IAwsService, AwsService>();
            Mvx.LazyConstructAndRegisterSingleton<IAbreUrlService, AbreUrlService>();

            app.Initialize();
            // AppStart is resolved only after app.Initialize, after every registration above is in
            // place.
            Mvx.Resolve<IMvxAppStart>().Start();
        }
    }
}
