/*
 * Shows the company record. Prepare loads the Empresa table and exposes its first row, or null
 * when the table is empty, through the Empresa property, whose change notification lets the bound
 * view update once the asynchronous load ends. A back press returns to HomeViewModel.
 */
using MvvmCross.Navigation;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System.Linq;

namespace GardaRen.Core.ViewModels
{
    public class InfoViewModel : BaseViewModel
    {
        private IDataServiceFactory _dataServiceFactory;

        public InfoViewModel(IDataServiceFactory dsFactory, IMvxNavigationService navigationService) : base(navigationService)
        {
            _dataServiceFactory = dsFactory;
        }

        public override async void Prepare()
        {
            var empresa = await _dataServiceFactory.CreateFactory<Empresa>().Get<Empresa>();
            Empresa = empresa.FirstOrDefault();

            base.Prepare();
        }

        public override void VoltarPressionado()
        {
            NavigationService.Navigate<HomeViewModel>();
        }

        private Empresa _empresa;
        public Empresa Empresa
        {
            get { return _empresa; }
            set
            {
                _empresa = value;
                RaisePropertyChanged(() => Empresa);
            }
        }
    }
}
