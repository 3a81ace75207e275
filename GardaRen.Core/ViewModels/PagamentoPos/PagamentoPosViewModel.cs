/*
 * Waits for an order's payment on a POS terminal and closes with the Payment, or with null on
 * failure, timeout or cancel. Initialize starts a background loop that queries the charge every 2
 * seconds for up to 5 minutes; Fechar ends the wait once and cancels the shared token, which stops
 * the loop and any pending delay. The user can cancel but cannot leave by other means.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Sender.ApiPos;
using Sender.ApiPos.Model.Returns;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels.PagamentoPos
{
    public class PagamentoPosViewModel : MvxViewModel<Pedido, Payment>, IBaseViewModel
    {
        private static readonly TimeSpan Intervalo = TimeSpan.FromSeconds(2);
        private static readonly TimeSpan TempoMaximo = TimeSpan.FromMinutes(5);

        private readonly IMvxNavigationService _navigationService;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Shared by the loop, Fechar and Cancelar; once cancelled it stays cancelled, so one
        /// instance waits for one payment.
        /// </summary>
        private readonly CancellationTokenSource _cancelamento = new CancellationTokenSource();
        private string _idCobranca;
        private Pedido _pedido;
        private bool _fechado;

        public string Mensagem => $"Aguardando o pagamento de R$ {_pedido?.ValorPedido:0.00} no POS...";

        public PagamentoPosViewModel(IDialogService dialogService, IMvxNavigationService navigationService)
        {
            _dialogService = dialogService;
            _navigationService = navigationService;
        }

        public override void Prepare(Pedido pedido)
        {
            _pedido = pedido;
            // Built once; the same id is used to query, to match the sale and to delete the order
            // on the POS.
            _idCobranca = ConfigPos.IDCobranca + "0000" + ConfigPos.SeqCobranca;
        }

        public override Task Initialize()
        {
            // Not awaited, so the screen opens while the loop runs.
            Task.Run(AguardarPagamento);
            return base.Initialize();
        }

        private async Task AguardarPagamento()
        {
            var requisicao = new CreateRequest();
            var limite = DateTime.Now + TempoMaximo;
            var tokenRenovado = false;

            while (!_cancelamento.IsCancellationRequested && DateTime.Now < limite)
            {
                var pagamento = await requisicao.ConsultarPagamento(_idCobranca);

                // A null answer gets one token renewal and an immediate retry without delay;
                // another null, or a failed renewal, closes with an error. tokenRenovado is never
                // reset, so only one renewal happens per wait.
                if (pagamento == null)
                {
                    if (tokenRenovado || !await new AuthToken().MakeRequest())
                    {
                        await Fechar(null, "Não foi possível consultar o pagamento no POS.");
                        return;
                    }

                    tokenRenovado = true;
                    continue;
                }

                // Only a sale whose NrPedidoPos equals the charge id counts as this payment.
                if (pagamento.Sales.Any(s => s.NrPedidoPos == _idCobranca))
                {
                    await Fechar(pagamento, null);
                    return;
                }

                try
                {
                    await Task.Delay(Intervalo, _cancelamento.Token);
                }
                catch (TaskCanceledException)
                {
                    // Cancellation during the pause ends the loop without the timeout steps below.
                    return;
                }
            }

            // Reached on timeout: the order is deleted on the POS before closing with a message.
            if (!_cancelamento.IsCancellationRequested)
            {
                await requisicao.DeletarPedido(_idCobranca);
                await Fechar(null, "Tempo esgotado aguardando o pagamento no POS.");
            }
        }

        private async Task Fechar(Payment pagamento, string mensagem)
        {
            // A second call returns at once, so the screen closes and the message appears only
            // once.
            if (_fechado)
            {
                return;
            }

            _fechado = true;
            _cancelamento.Cancel();
            if (mensagem != null)
            {
                _dialogService.Alert(mensagem, "Pagamento POS", "OK");
            }

            await _navigationService.Close(this, pagamento);
        }

        public IMvxAsyncCommand CancelCommand => new MvxAsyncCommand(Cancelar);

        private async Task Cancelar()
        {
            if (_fechado)
            {
                return;
            }

            _cancelamento.Cancel();
            await new CreateRequest().DeletarPedido(_idCobranca);
            await Fechar(null, null);
        }

        public async void VoltarPressionado()
        {
            await Cancelar();
        }

        public Task<bool> PermiteSair()
        {
            // Always refuses; leaving goes through Cancelar, from the command or from
            // VoltarPressionado.
            return Task.FromResult(false);
        }
    }
}
