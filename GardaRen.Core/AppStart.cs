/*
 * Picks the first screen when the MvvmCross app starts. It awaits ILoginService.Login and opens
 * MainViewModel on true or LoginViewModel on false. The login service comes in through the
 * constructor from the container that App.Initialize fills.
 */
using GardaRen.Core.ViewModels;
using MvvmCross;
using MvvmCross.Exceptions;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Services;

namespace GardaRen.Core
{
    public class AppStart : MvxAppStart
    {
        private readonly ILoginService _loginService;

        public AppStart(IMvxApplication application, IMvxNavigationService navigationService, ILoginService loginService) : base(application, navigationService)
        {
            _loginService = loginService;
        }

        protected override async void NavigateToFirstViewModel(object hint = null)
        {
            if(await _loginService.Login())
                await NavigationService.Navigate<MainViewModel>();
            else
                await NavigationService.Navigate<LoginViewModel>();
        }
    }
}
