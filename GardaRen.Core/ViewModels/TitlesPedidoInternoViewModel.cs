/*
 * Supplies the two section titles of an internal order and a command that opens the screen
 * matching a given title, each time with a new empty Pedido.
 */
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Models;

namespace GardaRen.Core.ViewModels
{
    public class TitlesPedidoInternoViewModel : BaseViewModel
    {
        private static readonly string[] _titles = { "Dados do Pedido", "Itens do Pedido" };

        public TitlesPedidoInternoViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

        public string[] Titles => _titles;

        public ICommand ShowCommand => new MvxCommand<string>(title =>
        {
            // Titles are compared by exact string against the array; any other value, including
            // null, does nothing.
            if (title == _titles[0])
            {
                NavigationService.Navigate<PedidoInternoViewModel, Pedido>(new Pedido());
            }
            else if (title == _titles[1])
            {
                NavigationService.Navigate<ItensPedidoInternoViewModel, Pedido>(new Pedido());
            }
        });
    }
}
