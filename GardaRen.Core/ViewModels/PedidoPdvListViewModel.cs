/*
 * Order list screen built on ListaMovimentoViewModel for PedidoPagerPdvViewModel. It differs from
 * the NFe list only in passing false as the base's first argument.
 */
using Acr.UserDialogs;
using MvvmCross.Navigation;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class PedidoPdvListViewModel : ListaMovimentoViewModel<PedidoPagerPdvViewModel>
    {
        public PedidoPdvListViewModel(IDataServiceFactory dataServiceFactory, IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(false, dataServiceFactory, userDialogs, navigationService)
        {
        }
    }
}
