/*
 * Exposes a fixed set of three order-screen titles and a command that opens the view model
 * matching a given title, passing each one a new empty Pedido.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using System.Windows.Input;

namespace GardaRen.Core.ViewModels
{
    public class TitlesViewModel : BaseViewModel
    {
        /// <summary>
        /// Static and shared by every instance. The order matches the branches in ShowCommand.
        /// </summary>
        private static string[] _titles = new[] { "Dados do Pedido", "Itens do Pedido", "Último Pedido" };

        public TitlesViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }
        public string[] Titles
        {
            get
            {
                return _titles;
            }
        }

        public ICommand ShowCommand
        {
            get
            {
                // Each access builds a new command. The title is compared with the entries in
                // order, and a title matching none of them navigates nowhere.
                return new MvxCommand<string>((title) =>
                {
                    int titleIndex;
                    for (titleIndex = 0; titleIndex < _titles.Length; titleIndex++)
                    {
                        if (_titles[titleIndex] == title)
                            break;
                    }
                    if (title == _titles[0])
                        NavigationService.Navigate<PedidoViewModel, Pedido>(new Pedido());
                    else if (title == _titles[1])
                        NavigationService.Navigate<ItensPedidoViewModel, Pedido>(new Pedido());
                    else if (title == _titles[2])
                        NavigationService.Navigate<UltimoPedidoViewModel, Pedido>(new Pedido());
                });
            }
        }
    }
}
