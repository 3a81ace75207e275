/*
 * Edits one registered POS terminal and can request an authentication token for it before saving.
 * Prepare works on a JSON round-trip copy of the record passed in, or on a new record when none is
 * passed. Validar guards both GerarToken and Salvar. GerarToken pushes the form fields into the
 * static ConfigPos, runs AuthToken, and copies the resulting token back into Pos. The token
 * reaches storage only when Salvar inserts or updates the record and closes with true; Excluir
 * also closes with true, while Fechar closes with false.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Sender.ApiPos;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class ConfigurarPosViewModel : MvxViewModel<PosCadastrados, bool>, IBaseViewModel
    {
        private readonly IDataService<PosCadastrados> _dataService;
        private readonly IDialogService _dialogService;
        private readonly IUserDialogs _userDialogs;
        private readonly IMvxNavigationService _navigationService;
        private PosCadastrados _pos;

        public PosCadastrados Pos
        {
            get => _pos;
            set => SetProperty(ref _pos, value);
        }

        /// <summary>
        /// True only for records with a positive key, so a new, unsaved POS (key 0) cannot be
        /// deleted.
        /// </summary>
        public bool PermiteExcluir => Pos != null && Pos.CdPosCadastrados > 0;

        public ConfigurarPosViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IUserDialogs userDialogs, IMvxNavigationService navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<PosCadastrados>();
            _dialogService = dialogService;
            _userDialogs = userDialogs;
            _navigationService = navigationService;
        }

        /// <summary>
        /// A null argument means "create a new POS", and the later save then takes the insert
        /// branch because the new record's key is still 0.
        /// </summary>
        public override void Prepare(PosCadastrados pos)
        {
            // Uma cópia: "Fechar" não deixa as edições no objeto da lista
            Pos = pos == null ? new PosCadastrados() : JsonConvert.DeserializeObject<PosCadastrados>(JsonConvert.SerializeObject(pos));
        }

        /// <summary>
        /// Returns null when valid, otherwise the message for the first rule that fails. User,
        /// password, serial and signature key are all required. IdCobranca is optional, but when
        /// filled it must be all digits: "123" passes, and "12a" returns the second message.
        /// </summary>
        private string Validar()
        {
            if (string.IsNullOrWhiteSpace(Pos.UsuarioPos) || string.IsNullOrWhiteSpace(Pos.SenhaPos)
                || string.IsNullOrWhiteSpace(Pos.SerialPos) || string.IsNullOrWhiteSpace(Pos.ChaveAssinatura))
            {
                return "Informe usuário, senha, serial e chave de assinatura do POS.";
            }

            if (!string.IsNullOrWhiteSpace(Pos.IdCobranca) && !Pos.IdCobranca.All(char.IsDigit))
            {
                return "O ID de cobrança deve conter apenas números.";
            }

            return null;
        }

        /// <summary>
        /// Each read of this property builds a new command that runs DoGerarToken.
        /// </summary>
        public IMvxCommand GerarToken => new MvxCommand(async () => await DoGerarToken());

        private async Task DoGerarToken()
        {
            var erro = Validar();
            if (erro != null)
            {
                _dialogService.Alert(erro, "POS não configurado", "OK");
                return;
            }

            // AuthToken takes no arguments, so the credentials for the request are placed in the
            // static ConfigPos first. This overwrites whatever terminal was configured there
            // before.
            ConfigPos.UsuarioPos = Pos.UsuarioPos;
            ConfigPos.SenhaPos = Pos.SenhaPos;
            ConfigPos.SerialPos = Pos.SerialPos;
            ConfigPos.ChaveAssinatura = Pos.ChaveAssinatura;
            ConfigPos.EmiteNfcePos = Pos.EmiteNfcePos;
            ConfigPos.IDCobranca = Pos.IdCobranca;
            ConfigPos.SeqCobranca = Pos.SeqCobranca;

            var carregando = _userDialogs.Loading("Gerando token...");
            var gerado = await new AuthToken().MakeRequest();
            carregando.Hide();

            if (!gerado)
            {
                _dialogService.Alert("Não foi possível gerar o token. Verifique os dados do POS.", "Erro ao gerar token", "OK");
                return;
            }

            // The token and its generation time are copied from ConfigPos into the edited copy
            // only. They are not persisted until Salvar runs.
            Pos.TokenPos = ConfigPos.TokenPos;
            Pos.TokenGeneratedTime = ConfigPos.TokenGeneratedTime;
            _dialogService.ShortToastAlert("Token gerado com sucesso.");
        }

        public IMvxCommand Salvar => new MvxCommand(async () => await DoSalvar());

        private async Task DoSalvar()
        {
            var erro = Validar();
            if (erro != null)
            {
                _dialogService.Alert(erro, "POS não configurado", "OK");
                return;
            }

            // A key of 0 marks a record that has never been stored; any other key is treated as
            // existing and updated.
            if (Pos.CdPosCadastrados == 0)
            {
                await _dataService.Insert(Pos);
            }
            else
            {
                await _dataService.Update(Pos);
            }

            // The true result tells the caller the list changed and should be reloaded.
            await _navigationService.Close(this, true);
        }

        /// <summary>
        /// Does nothing for unsaved records. The delete and the close with true run only inside the
        /// dialog callback that the confirmation triggers.
        /// </summary>
        public IMvxCommand Excluir => new MvxCommand(() =>
        {
            if (!PermiteExcluir)
            {
                return;
            }

            _dialogService.Alert("Deseja realmente excluir este POS?", "Excluir POS", "Sim", "Não", async o =>
            {
                await _dataService.Delete(Pos);
                await _navigationService.Close(this, true);
            });
        });

        public IMvxCommand Fechar => new MvxCommand(VoltarPressionado);

        public void VoltarPressionado()
        {
            // Closes with false so the caller knows nothing was saved; the edited copy is simply
            // dropped.
            _navigationService.Close(this, false);
        }

        public Task<bool> PermiteSair()
        {
            return Task.FromResult(true);
        }
    }
}
