/*
 * Full settings screen that reuses SettingsInicialViewModel with the same services. It differs
 * only in clearing the base's _isSettings flag after the base constructor runs, and in going back
 * to HomeViewModel rather than following the base's back behaviour.
 */
using Acr.UserDialogs;
using MvvmCross.Navigation;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class SettingsViewModel : SettingsInicialViewModel
    {
        public SettingsViewModel(IDataServiceFactory dataServiceFactory,
                                 IFetchDataService fetchDataService,
                                 IUserDialogs userDialogs,
                                 IAwsService awsService,
                                 IDialogService dialogService,
                                 ITaskService task,
                                 IUpdateService updateService,
                                 IFileService fileService,
                                 IMvxNavigationService navigationService,
                                 ILoginService loginService)
            : base(dataServiceFactory, fetchDataService, userDialogs, awsService, dialogService, task, updateService, fileService, navigationService, loginService)
        {
            // This runs after the base constructor, so it overrides whatever value the base set
            // for _isSettings.
            _isSettings = false;
        }

        public override void VoltarPressionado()
        {
            NavigationService.Navigate<HomeViewModel>();
        }
    }
}
