/*
 * Registers the core's services with the MvvmCross IoC container at startup and names AppStart as
 * the class that picks the first screen. Services found by name are registered lazily. The fetch
 * service is built at once, so it depends on the registrations made before it.
 */
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using MvvmCross;
using Acr.UserDialogs;
using GardaRen.Core.Services;

namespace GardaRen.Core
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            // Scans this assembly for creatable classes whose names end in "Service" and registers
            // each under its interfaces. Each instance is created on the first resolve.
            CreatableTypes()
                .EndingWith("Service")
                .AsInterfaces()
                .RegisterAsLazySingleton();

            var autoServices = new List<System.Type>
            {
                typeof(IDataServiceFactory)
            };

            autoServices
                .AsInterfaces()
                .RegisterAsLazySingleton();

            // RegisterType gives a new DataServiceFactory on every resolve of IDataServiceFactory,
            // not a shared instance.
            Mvx.RegisterType<IDataServiceFactory, DataServiceFactory>();

            // Built immediately rather than lazily, so any constructor dependencies must already
            // be registered by the lines above.
            Mvx.ConstructAndRegisterSingleton<IFetchDataService, FetchDataService>();

            // The lambda defers reading UserDialogs.Instance until IUserDialogs is first resolved.
            Mvx.RegisterSingleton<IUserDialogs>(() => UserDialogs.Instance);

            RegisterCustomAppStart<AppStart>();
        }
    }
}
