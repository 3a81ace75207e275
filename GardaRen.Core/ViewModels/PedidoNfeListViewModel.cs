/*
 * Order list screen built on ListaMovimentoViewModel for PedidoPagerNfeViewModel. It differs from
 * the PDV list only in passing true as the base's first argument.
 */
using Acr.UserDialogs;
using MvvmCross.Navigation;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class PedidoNfeListViewModel : ListaMovimentoViewModel<PedidoPagerNfeViewModel>
    {
        public PedidoNfeListViewModel(IDataServiceFactory dataServiceFactory, IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(true, dataServiceFactory, userDialogs, navigationService)
        {
        }
    }
}
