/*
 * Deletes an order that was sent to a POS terminal, using whichever registered POS the user picks.
 * BuscarPosCadastrados loads the terminals sorted by description and selects the first one if none
 * is selected yet. DoPosSelectionChanged copies the chosen terminal's credentials and token into
 * the static ConfigPos, which the API request classes are then used with. DoDeletarPedido
 * validates and confirms, refreshes the token when needed, calls the delete request with one
 * retry, and saves any new token back to the terminal record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Sender.ApiPos;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class DeletarPedidoPosViewModel : BaseViewModel
    {
        private readonly IDataService<PosCadastrados> _dataService;
        private readonly IDialogService _dialogService;
        private readonly IUserDialogs _userDialogs;
        private List<PosCadastrados> _posCadastrados = new List<PosCadastrados>();
        private PosCadastrados _posSelecionado;
        private string _nrPedidoPos;

        public string NrPedidoPos
        {
            get => _nrPedidoPos;
            set => RaiseAndSetIfChanged(ref _nrPedidoPos, value);
        }

        public DeletarPedidoPosViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<PosCadastrados>();
            _dialogService = dialogService;
            _userDialogs = userDialogs;
        }

        public async Task<List<PosCadastrados>> BuscarPosCadastrados()
        {
            _posCadastrados = await _dataService.Get<string>(null, p => p.Descricao);
            // The first terminal is selected automatically only once; later reloads keep the
            // user's choice.
            if (_posSelecionado == null && _posCadastrados.Count > 0)
            {
                DoPosSelectionChanged(_posCadastrados[0].SerialPos);
            }

            return _posCadastrados;
        }

        public void DoPosSelectionChanged(string serialPos)
        {
            // The terminal is looked up by serial, and the first match wins. An unknown serial
            // clears the selection and leaves ConfigPos as it was, so DoDeletarPedido will then
            // ask the user to pick a POS.
            _posSelecionado = _posCadastrados.FirstOrDefault(p => p.SerialPos == serialPos);
            if (_posSelecionado == null)
            {
                return;
            }

            ConfigPos.UsuarioPos = _posSelecionado.UsuarioPos;
            ConfigPos.SenhaPos = _posSelecionado.SenhaPos;
            ConfigPos.ChaveAssinatura = _posSelecionado.ChaveAssinatura;
            ConfigPos.EmiteNfcePos = _posSelecionado.EmiteNfcePos;
            ConfigPos.SerialPos = _posSelecionado.SerialPos;
            ConfigPos.SeqCobranca = _posSelecionado.SeqCobranca;
            ConfigPos.IDCobranca = _posSelecionado.IdCobranca;
            ConfigPos.TokenPos = _posSelecionado.TokenPos;
            ConfigPos.TokenGeneratedTime = _posSelecionado.TokenGeneratedTime;
        }

        public IMvxCommand DeletarPedido => new MvxCommand(async () => await DoDeletarPedido());

        private async Task DoDeletarPedido()
        {
            if (_posSelecionado == null)
            {
                _dialogService.Alert("Selecione um POS.", "POS não selecionado", "OK");
                return;
            }

            if (string.IsNullOrWhiteSpace(NrPedidoPos))
            {
                _dialogService.Alert("Informe o número do pedido no POS.", "Pedido não informado", "OK");
                return;
            }

            var confirmado = await _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                Title = "Deletar Pedido POS",
                Message = $"Deseja deletar o pedido {NrPedidoPos} do POS {_posSelecionado.Descricao}?",
                OkText = "Sim",
                CancelText = "Não"
            });

            if (!confirmado)
            {
                return;
            }

            var carregando = _userDialogs.Loading("Deletando pedido no POS...");
            var authToken = new AuthToken();
            // A token generated more than 45 minutes ago is renewed before the request. For
            // example, one generated 50 minutes ago is renewed, while one generated 30 minutes ago
            // is reused.
            if ((DateTime.Now - ConfigPos.TokenGeneratedTime).TotalMinutes > 45)
            {
                await authToken.MakeRequest();
            }

            var requisicao = new CreateRequest();
            var resposta = await requisicao.DeletarPedido(NrPedidoPos.Trim());
            // A null response is treated as a possible token failure. A new token is requested and
            // the delete is retried once, and only when that token request reports success. Thanks
            // to short-circuit evaluation, no token request is made when the first call answered.
            if (resposta == null && await authToken.MakeRequest())
            {
                resposta = await requisicao.DeletarPedido(NrPedidoPos.Trim());
            }

            // Whenever either token request changed ConfigPos, the new token and its time are
            // stored on the terminal record, so the next session starts from the current token.
            if (ConfigPos.TokenPos != _posSelecionado.TokenPos)
            {
                _posSelecionado.TokenPos = ConfigPos.TokenPos;
                _posSelecionado.TokenGeneratedTime = ConfigPos.TokenGeneratedTime;
                await _dataService.Update(_posSelecionado);
            }

            carregando.Hide();

            // Only a response code of "200" counts as success. On success the field is cleared for
            // the next order; on failure the server's msg is appended when a response exists.
            if (resposta != null && resposta.responseCode == "200")
            {
                _dialogService.Alert($"Pedido {NrPedidoPos} deletado do POS.", "Pedido deletado", "OK");
                NrPedidoPos = string.Empty;
            }
            else
            {
                _dialogService.Alert("Não foi possível deletar o pedido no POS." + (resposta != null ? "\n" + resposta.msg : string.Empty), "Erro ao deletar pedido", "OK");
            }
        }

        public override void VoltarPressionado()
        {
            // Back always navigates to the home screen instead of closing this view.
            NavigationService.Navigate<HomeViewModel>();
        }
    }
}
