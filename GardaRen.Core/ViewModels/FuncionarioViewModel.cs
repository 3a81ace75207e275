/*
 * Edits the device name kept in the Configuracao record with key 1, and logs the user out. Prepare
 * loads that record and copies its name into the bindable NomeDispositivo. Salvar writes the
 * edited name back and reports the result in an alert. Logout clears the stored credentials, opens
 * the login screen, and then calls FinalizaAtividadeAction so the host can close the current
 * screen.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using MvvmCross.Logging;
using Plugin.SimpleAudioPlayer;
using Plugin.Settings;
using Plugin.DeviceInfo.Abstractions;
using Plugin.DeviceInfo;

namespace GardaRen.Core.ViewModels
{
    public class FuncionarioViewModel : BaseViewModel
    {
        #region Propriedades

        private string _nomeDispositivo;

        public string NomeDispositivo
        {
            get { return _nomeDispositivo; }
            set { _nomeDispositivo = value; RaisePropertyChanged(() => NomeDispositivo); }
        }
        /// <summary>
        /// Set by the view; called after navigating to login.
        /// </summary>
        public System.Action FinalizaAtividadeAction { get; set; }

        private IDataService<Configuracao> _dataService;
        private Configuracao _config;
        private IDialogService _dialogService;

        #endregion

        #region Construtor        

        public FuncionarioViewModel(IMvxNavigationService navigationService, IDataServiceFactory dataServiceFactory, IDialogService dialogService) : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Configuracao>();
            _dialogService = dialogService;
        }

        public async override void Prepare()
        {
            // Because of the null-conditional, a null record leaves NomeDispositivo null instead
            // of throwing.
            _config = await _dataService.Get(1);
            NomeDispositivo = _config?.NomeDispositivo;
        }

        #endregion

        #region Commands

        public MvxCommand Salvar => new MvxCommand(() => DoSalvar());
        private void DoSalvar()
        {
            // Any exception from the assignment or Update shows a generic error alert instead of
            // the success message.
            try
            {
                _config.NomeDispositivo = NomeDispositivo;
                _dataService.Update(_config);
                _dialogService.Alert("O nome do dispositivo foi salvo", "Salvo com sucesso", "Ok");
            }
            catch (Exception)
            {
                _dialogService.Alert("Erro ao salvar", "Erro", "Ok");
            }
        }

        public MvxCommand Logout => new MvxCommand(() => DoLogout());
        private void DoLogout()
        {
            // Clearing all three stored credential settings means the login screen starts with no
            // saved user.
            Settings.CodigoUsuario = null;
            Settings.NomeUsuario = null;
            Settings.SenhaUsuario = null;
            NavigationService.Navigate<LoginViewModel>();
            // Called after Navigate, so the login screen is requested before the current activity
            // is closed.
            FinalizaAtividadeAction?.Invoke();
        }

        #endregion
    }
}
