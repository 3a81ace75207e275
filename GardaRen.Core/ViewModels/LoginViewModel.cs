/*
 * Drives the login screen: it shows which company the device logs into, checks the entered
 * credentials and opens the main screen on success. Prepare reads Configuracao record 1 and the
 * Empresa list to pick the company name. AttemptLogin, reached through the cached LoginCommand,
 * validates the input, blocks login while a web configuration still has CdTablet 0, and then
 * defers to ILoginService. ExibeConfiguracao opens the initial settings screen.
 */
using System;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private readonly ILoginService _loginService;
        private readonly IDialogService _dialogService;
        private readonly IDataServiceFactory _dataServiceFactory;

        private string _username;
        private string _password;
        private string _nomeEmpresa;

        private bool _isLoading;
        private IMvxCommand _loginCommand;
        /// <summary>
        /// Funcionario repository created in the constructor; no method of this class reads it
        /// afterwards.
        /// </summary>
        private IDataService<Funcionario> _dataService;

        public LoginViewModel(ILoginService loginService, IDialogService dialogService, IDataServiceFactory dataServiceFactory, IMvxNavigationService navigationService) : base(navigationService)
        {
            _loginService = loginService;
            _dialogService = dialogService;
            _dataService = dataServiceFactory.CreateFactory<Funcionario>();
            _dataServiceFactory = dataServiceFactory;

            IsLoading = false;
        }
        /// <summary>
        /// When the configuration has a positive CdEmpresa, the Empresa with that code is used, and
        /// SingleOrDefault throws if more than one matches. Otherwise, or if none matches, the
        /// first Empresa is used; with no companies NomeEmpresa stays unset. As async void, this
        /// returns to its caller at the first pending await, so base.Prepare runs only after both
        /// reads finish.
        /// </summary>
        public override async void Prepare()
        {
            var config = await _dataServiceFactory.CreateFactory<Configuracao>().Get(1);
            var empresas = await _dataServiceFactory.CreateFactory<Empresa>().Get();
            Empresa empresa = null;
            // With a null config the lifted comparison is false, so the code falls through to the
            // first company.
            if (config?.CdEmpresa > 0)
            {
                empresa = empresas.Where(w => w.CdEmpresa == config.CdEmpresa).SingleOrDefault();
            }
            if (empresa == null)
            {
                empresa = empresas.FirstOrDefault();
            }
            if (empresa != null)
            {
                NomeEmpresa = empresa.Nome;
            }
            base.Prepare();
        }
        public string Username
        {
            get => _username;
            set
            {
                SetProperty(ref _username, value);
                RaisePropertyChanged(() => Username);
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                SetProperty(ref _password, value);
                RaisePropertyChanged(() => Password);
            }
        }

        public string NomeEmpresa
        {
            // Returns display text, not the stored name: a name "Loja" gives "Login em Loja", and
            // an unset name gives "Login em Empresa".
            get => $"Login em {_nomeEmpresa ?? "Empresa"}";
            set
            {
                SetProperty(ref _nomeEmpresa, value);
                RaisePropertyChanged(() => NomeEmpresa);
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        /// <summary>
        /// Built once and cached. CanExecuteLogin returns true, so the command never reports itself
        /// disabled.
        /// </summary>
        public virtual IMvxCommand LoginCommand => _loginCommand ?? (_loginCommand = new MvxCommand(AttemptLogin, CanExecuteLogin));

        public virtual IMvxCommand ExibeConfiguracao => new MvxCommand(DoExibeConfiguracao);

        private async void DoExibeConfiguracao()
        {
            await NavigationService.Navigate<SettingsInicialViewModel>();
        }

        /// <summary>
        /// Each failed check shows an alert and returns, in this order: empty user, empty password,
        /// then the configuration state. Only after all pass does the login service decide.
        /// </summary>
        private async void AttemptLogin()
        {
            if (string.IsNullOrEmpty(Username))
            {
                _dialogService.Alert("O usuário não foi informado.", "Informe o usuário", "OK", null, null, null, null, true);
                return;
            }
            if (string.IsNullOrEmpty(Password))
            {
                _dialogService.Alert("A senha do usuário não foi informada.", "Informe a senha", "OK", null, null, null, null, true);
                return;
            }

            try
            {
                var cfg = await _dataServiceFactory.CreateFactory<Configuracao>().Get(1);
                // A missing configuration passes; only a web configuration whose CdTablet is still
                // 0 stops the login and asks for a synchronization.
                if (cfg != null && cfg.IsWeb && cfg.CdTablet == 0)
                {
                    _dialogService.Alert("Faça a sincronização para fazer o login", "Não configurado", "Ok", null, null, null, null, true);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Only errors from reading the configuration are caught here, and their message
                // goes straight into the alert.
                _dialogService.Alert(ex.Message, "Erro inesperado", "Ok", null, null, null, null, true);
                return;
            }

            if (await _loginService.Login(Username, Password))
            {
                await NavigationService.Navigate<MainViewModel>();
            }
            else
            {
                // On a failed login the service's ErrorMessage supplies the alert text.
                _dialogService.Alert(_loginService.ErrorMessage, "Erro no login!", "OK", null, null, null, null, true);
            }
        }

        private bool CanExecuteLogin()
        {
            return true;
        }

    }
}
