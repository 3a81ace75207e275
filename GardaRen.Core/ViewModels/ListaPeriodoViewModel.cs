/*
 * Base for lists filtered by a date period: subclasses set _dataInicio and _dataFim in Prepare,
 * and the two date commands let the user change either bound through a dialog, after which the
 * subclass's AtualizarPeriodo reloads. LerData restores dates passed as text between screens, and
 * PaginaDePedidos attaches people to a page of orders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    // Base das listas filtradas por período: datas de início e fim escolhidas no diálogo de data
    public abstract class ListaPeriodoViewModel<T> : BaseViewModel<T>
    {
        private readonly IUserDialogs _userDialogs;
        protected DateTime _dataInicio;
        protected DateTime _dataFim;

        protected ListaPeriodoViewModel(IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _userDialogs = userDialogs;
        }

        /// <summary>
        /// Same dd/MM/yyyy format that LerData parses, so these strings can go to another screen
        /// and be read back.
        /// </summary>
        public string DataInicioString => _dataInicio.ToString("dd/MM/yyyy");
        public string DataFimString => _dataFim.ToString("dd/MM/yyyy");

        public IMvxCommand SelecionaDataInicio => new MvxCommand(async () => await DoSelecionaData(true));

        public IMvxCommand SelecionaDataFim => new MvxCommand(async () => await DoSelecionaData(false));

        // Recarrega a lista depois que o período mudou
        protected abstract Task AtualizarPeriodo();

        /// <summary>
        /// Parses exactly dd/MM/yyyy with the invariant culture; null, empty or any other format
        /// gives padrao instead of throwing.
        /// </summary>
        protected static DateTime LerData(string texto, DateTime padrao)
        {
            return DateTime.TryParseExact(texto, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var data) ? data : padrao;
        }

        // Os pedidos de uma página com as suas pessoas, na lista
        protected static async Task<MvxObservableCollection<Pedido>> PaginaDePedidos(MvxObservableCollection<Pedido> atual, List<Pedido> pagina, int offset,
            IDataService<Pessoa> pessoas)
        {
            // Orders with CdPessoa of 0 or less keep Pessoa unset; lookups are awaited one after
            // another and fill the page's own objects before they go to ComPagina.
            foreach (var pedido in pagina.Where(p => p.CdPessoa > 0))
            {
                pedido.Pessoa = await pessoas.Get(pedido.CdPessoa);
            }
            return atual.ComPagina(pagina, offset);
        }

        private async Task DoSelecionaData(bool inicio)
        {
            var resultado = await _userDialogs.DatePromptAsync(new DatePromptConfig
            {
                Title = inicio ? "Data Início" : "Data Fim",
                CancelText = "Cancelar",
                SelectedDate = inicio ? _dataInicio : _dataFim
            });

            // Cancelling the dialog keeps the old date and skips the reload.
            if (!resultado.Ok)
            {
                return;
            }

            if (inicio)
            {
                // The time part is dropped; nothing checks that the start stays before the end,
                // and a start after the end just makes the range empty.
                _dataInicio = resultado.SelectedDate.Date;
                RaisePropertyChanged(() => DataInicioString);
            }
            else
            {
                _dataFim = resultado.SelectedDate.Date;
                RaisePropertyChanged(() => DataFimString);
            }

            await AtualizarPeriodo();
        }
    }
}
