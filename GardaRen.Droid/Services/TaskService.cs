/*
 * Runs a background synchronization on a timer and reports progress and errors through a single
 * system notification. After each successful sync, it checks whether the logged-in seller still
 * exists with the same password and is still active. If not, it clears the saved login and raises
 * Global.DeveDeslogar. The timer is the only state, and StartTask decides whether it is kept,
 * replaced or stopped.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Droid.Services
{
    public class TaskService : ITaskService
    {
        /// <summary>
        /// Progress, error and cancel calls all use this id, so each new message replaces the last
        /// one.
        /// </summary>
        private const int IdNotificacao = 1001;
        private Timer _timer;

        public void StartTask(int intervalo, IFetchDataService fetchDataService, IDataServiceFactory dataServiceFactory, IDialogService dialogService, IFileService fileService, bool restart = false)
        {
            // A running timer is kept unless restart is set, which makes repeated calls harmless.
            if (_timer != null && !restart)
            {
                return;
            }
            _timer?.Dispose();
            _timer = null;
            // An interval of zero or less stops synchronization, because the old timer has already
            // been disposed.
            if (intervalo <= 0)
            {
                return;
            }
            var periodo = TimeSpan.FromSeconds(intervalo);
            // The first tick comes one full period after the start. With intervalo 300, it comes
            // after 5 minutes and then every 5 minutes.
            _timer = new Timer(async _ => await Sincroniza(fetchDataService, dataServiceFactory, dialogService, fileService), null, periodo, periodo);
        }

        private async Task Sincroniza(IFetchDataService fetchDataService, IDataServiceFactory dataServiceFactory, IDialogService dialogService, IFileService fileService)
        {
            // A tick that finds a manual or earlier background sync still running is skipped, not
            // queued.
            if (Global.Sincronizando || fetchDataService.Sincronizando)
            {
                return;
            }
            // The password is taken before syncing. The seller record is then checked against it,
            // so a password changed on the server no longer matches and the seller is logged out.
            var senhaAntiga = Global.Vendedor?.Senha;
            string erro;
            try
            {
                erro = await fetchDataService.SincronizarTudo(dataServiceFactory, new ProgressoNotificacao(dialogService), fileService);
            }
            catch (Exception ex)
            {
                erro = ex.Message;
            }
            // An empty result means success and clears any earlier error notification. Otherwise
            // the error replaces the progress notification.
            if (string.IsNullOrWhiteSpace(erro))
            {
                dialogService.CancelNotification(IdNotificacao);
                await VerificaVendedor(dataServiceFactory, senhaAntiga);
            }
            else
            {
                dialogService.Notification(erro, "Erro na sincronização", IdNotificacao);
            }
        }

        // Como HomeViewModel.AtualizaVendedor após a sincronização manual: vendedor alterado ou inativado no escritório
        // sai; a Home leva ao login pelo Global.DeveDeslogar
        private static async Task VerificaVendedor(IDataServiceFactory dataServiceFactory, string senhaAntiga)
        {
            // Só com um vendedor logado (Settings.CodigoUsuario, que o "sair" apaga)
            if (Global.IsWeb || Global.Vendedor == null || Settings.CodigoUsuario == null || senhaAntiga == null)
            {
                return;
            }
            // UPPER on both sides makes the password comparison case-insensitive.
            string query = "SELECT f.* FROM Funcionario f WHERE f.CdFuncionario = ? AND UPPER(f.Senha) = ?;";
            var vendedor = await dataServiceFactory.CreateFactory<Funcionario>().Query(query, Global.Vendedor.CdFuncionario, senhaAntiga.ToUpper());
            // No matching row, or an inactive seller, clears the stored user data and asks the UI
            // to log out.
            if (vendedor == null || vendedor.Count <= 0 || vendedor.First().Inativo)
            {
                Settings.CodigoUsuario = null;
                Settings.NomeUsuario = null;
                Settings.SenhaUsuario = null;
                Global.DeveDeslogar = true;
            }
        }

        // O andamento da sincronização em segundo plano aparece na notificação
        private class ProgressoNotificacao : IProgressDialog
        {
            private readonly IDialogService _dialogService;
            private string _title;

            public ProgressoNotificacao(IDialogService dialogService)
            {
                _dialogService = dialogService;
            }

            public string Title
            {
                get { return _title; }
                set
                {
                    _title = value;
                    // Each title change posts a notification with line breaks turned into spaces,
                    // because the notification shows a single line.
                    _dialogService.Notification(value?.Replace("\n", " "), "Sincronização", IdNotificacao);
                }
            }

            public int PercentComplete { get; set; }

            /// <summary>
            /// Show, Hide and IsShowing do nothing useful, because the notification already shows
            /// the progress.
            /// </summary>
            public bool IsShowing => false;

            public void Show()
            {
            }

            public void Hide()
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
