/*
 * Edits the POS credentials kept in the Configuracao row with key 1, or in a blank Configuracao
 * when that row is absent. Both commands run Completo first, and it stops them with an alert if
 * user, password, serial or signature key is blank. GerarToken copies the settings into the static
 * ConfigPos, runs AuthToken.MakeRequest behind a loading dialog, then copies the token and its
 * generation time back and saves. Salvar only saves.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Sender.ApiPos;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class PosControleViewModel : BaseViewModel
    {
        private readonly IDataService<Configuracao> _dataService;
        private readonly IDialogService _dialogService;
        private readonly IUserDialogs _userDialogs;
        private Configuracao _configuracao;

        public Configuracao Configuracao
        {
            get => _configuracao;
            set => RaiseAndSetIfChanged(ref _configuracao, value);
        }

        public PosControleViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Configuracao>();
            _dialogService = dialogService;
            _userDialogs = userDialogs;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // A missing row gives a blank Configuracao, so the commands always have an object to
            // validate and save.
            Configuracao = await _dataService.Get(1) ?? new Configuracao();
        }

        private bool Completo()
        {
            // Only these four strings are checked. EmiteNfcePos, IdCobranca and SeqCobranca are
            // copied as they are, even when empty or zero.
            if (string.IsNullOrWhiteSpace(Configuracao.UsuarioPos) || string.IsNullOrWhiteSpace(Configuracao.SenhaPos)
                || string.IsNullOrWhiteSpace(Configuracao.SerialPos) || string.IsNullOrWhiteSpace(Configuracao.ChaveAssinatura))
            {
                _dialogService.Alert("Informe usuário, senha, serial e chave de assinatura do POS.", "POS não configurado", "OK");
                return false;
            }

            return true;
        }

        public IMvxCommand GerarToken => new MvxCommand(async () =>
        {
            if (!Completo())
            {
                return;
            }

            // ConfigPos is filled before the request and the token is read back from it
            // afterwards, so these assignments must come before MakeRequest.
            ConfigPos.UsuarioPos = Configuracao.UsuarioPos;
            ConfigPos.SenhaPos = Configuracao.SenhaPos;
            ConfigPos.SerialPos = Configuracao.SerialPos;
            ConfigPos.ChaveAssinatura = Configuracao.ChaveAssinatura;
            ConfigPos.EmiteNfcePos = Configuracao.EmiteNfcePos;
            // ConfigPos takes the charge id as a string, so the numeric IdCobranca is converted
            // here.
            ConfigPos.IDCobranca = Configuracao.IdCobranca.ToString();
            ConfigPos.SeqCobranca = Configuracao.SeqCobranca;

            var carregando = _userDialogs.Loading("Gerando token...");
            var gerado = await new AuthToken().MakeRequest();
            carregando.Hide();

            // When generation fails, nothing is saved, including any fields the user just edited.
            if (!gerado)
            {
                _dialogService.Alert("Não foi possível gerar o token. Verifique os dados do POS.", "Erro ao gerar token", "OK");
                return;
            }

            // The token and its time are saved together with the rest of the edited configuration
            // in one Update.
            Configuracao.TokenPos = ConfigPos.TokenPos;
            Configuracao.TokenGeneratedTime = ConfigPos.TokenGeneratedTime;
            await _dataService.Update(Configuracao);
            _dialogService.ShortToastAlert("Token gerado com sucesso.");
        });

        public IMvxCommand Salvar => new MvxCommand(async () =>
        {
            if (!Completo())
            {
                return;
            }

            // Saving does not create a token. It only stores the validated fields.
            await _dataService.Update(Configuracao);
            _dialogService.ShortToastAlert("Configuração do POS salva.");
        });

        public override void VoltarPressionado()
        {
            NavigationService.Navigate<SettingsViewModel>();
        }
    }
}
