/*
 * Lists the stored PosCadastrados records, sorted by Descricao, and opens ConfigurarPosViewModel
 * either for a blank record or for the one tapped. The list is reloaded only when that screen
 * returns true. Back navigation goes to the full settings screen for a logged-in user and to the
 * initial settings screen otherwise.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System.Threading.Tasks;

namespace GardaRen.Core.ViewModels
{
    public class PosControleListViewModel : BaseViewModel<PosCadastrados>
    {
        private readonly IDataService<PosCadastrados> _dataService;
        private readonly ILoginService _loginService;
        private MvxObservableCollection<PosCadastrados> _posControleList;

        public MvxObservableCollection<PosCadastrados> PosControleList
        {
            get => _posControleList;
            set => RaiseAndSetIfChanged(ref _posControleList, value);
        }

        public PosControleListViewModel(IDataServiceFactory dataServiceFactory, ILoginService loginService, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<PosCadastrados>();
            _loginService = loginService;
        }

        /// <summary>
        /// The list is loaded before base.Prepare runs, so the base sees a filled PosControleList.
        /// </summary>
        public override async void Prepare(PosCadastrados pos)
        {
            await Carregar();
            base.Prepare(pos);
        }

        private async Task Carregar()
        {
            // A new collection replaces the old one, with null in the filter position and
            // Descricao as the sort key, so a reload never mixes old and new items.
            PosControleList = new MvxObservableCollection<PosCadastrados>(await _dataService.Get<string>(null, p => p.Descricao));
        }

        /// <summary>
        /// Creating a POS uses the same edit screen as selecting one, starting from an empty
        /// record.
        /// </summary>
        public IMvxCommand NovoPos => new MvxCommand(async () => await Editar(new PosCadastrados()));

        public MvxCommand<PosCadastrados> SelecionaPos => new MvxCommand<PosCadastrados>(async pos => await Editar(pos));

        private async Task Editar(PosCadastrados pos)
        {
            // The edit screen returns a bool. A false result, such as a cancel, leaves the current
            // list without a reload.
            if (await NavigationService.Navigate<ConfigurarPosViewModel, PosCadastrados, bool>(pos))
            {
                await Carregar();
            }
        }

        public override void VoltarPressionado()
        {
            if (_loginService.IsAuthenticated)
            {
                NavigationService.Navigate<SettingsViewModel>();
            }
            else
            {
                NavigationService.Navigate<SettingsInicialViewModel>();
            }
        }
    }
}
