/*
 * On its first appearance this screen opens the menu and, when Global.Vendedor is set, the home
 * screen; later appearances do nothing.
 */
using GardaRen.Core.Helpers;
using MvvmCross.Navigation;

namespace GardaRen.Core.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        private bool _menuExibido;

        public MainViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

        public override async void ViewAppearing()
        {
            base.ViewAppearing();

            // ViewAppearing can run again when the view returns, so the flag limits the menu and
            // home navigation to once.
            if (_menuExibido)
            {
                return;
            }

            _menuExibido = true;
            await NavigationService.Navigate<MenuViewModel>();
            if (Global.Vendedor != null)
            {
                await NavigationService.Navigate<HomeViewModel>();
            }
        }
    }
}
