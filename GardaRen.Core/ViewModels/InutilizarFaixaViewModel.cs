/*
 * Collects a number-range voiding request (year, series, start and end numbers, justification and
 * model), checks it in a fixed order and sends it through IFetchDataService. Prepare fills Ano
 * with the current year. The view sets the Foco* callbacks and calls DoModeloSelectionChanged when
 * its model picker changes. On click, the first failing check shows an alert, moves focus to that
 * field and stops. Only when every check passes is an InutilizarFaixaDTO built and synchronized
 * behind a loading dialog. A blank reply counts as success and clears the range fields; any other
 * reply is shown as the error text.
 */
using System;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Helpers;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class InutilizarFaixaViewModel : BaseViewModel
    {
        /// <summary>
        /// Only passed on, together with _fileService, to SincronizarInutilizacaoFaixa; this class
        /// never queries it itself.
        /// </summary>
        private IDataServiceFactory _dataServiceFactory;
        private IDialogService _dialogService;
        private readonly IUserDialogs _userDialogs;
        private readonly IFetchDataService _fetchDataService;
        private readonly IFileService _fileService;

        /// <summary>
        /// Nullable so that an empty input differs from zero; the click handler rejects null with
        /// an alert asking for the field before it checks ranges.
        /// </summary>
        private int? _modelo;
        private int? _ano;
        private int? _serie;
        private int? _nrInicial;
        private int? _nrFinal;
        private string _justificativa;

        /// <summary>
        /// Focus callbacks supplied by the view. Each is invoked with ?. so an unassigned one just
        /// skips the focus move; Modelo has no such callback.
        /// </summary>
        public Action FocoAno { get; set; }
        public Action FocoSerie { get; set; }
        public Action FocoNrInicial { get; set; }
        public Action FocoNrFinal { get; set; }
        public Action FocoJustificativa { get; set; }

        public InutilizarFaixaViewModel(IDataServiceFactory dsFactory, IDialogService dialogService, IMvxNavigationService navigationService, IUserDialogs userDialogs, IFetchDataService fetchDataService, IFileService fileService) : base(navigationService)
        {
            _dataServiceFactory = dsFactory;
            _dialogService = dialogService;
            _userDialogs = userDialogs;
            _fetchDataService = fetchDataService;
            _fileService = fileService;
        }

        public override void Prepare()
        {
            base.Prepare();
            // Fills Ano from the device date; the user may still change or clear it before the
            // click checks run.
            Ano = DateTime.Today.Year;
        }

        public int? Modelo
        {
            get { return _modelo; }
            set
            {
                _modelo = value;
                RaisePropertyChanged(() => Modelo);
            }
        }

        public int? Ano
        {
            get { return _ano; }
            set
            {
                _ano = value;
                RaisePropertyChanged(() => Ano);
            }
        }

        public int? Serie
        {
            get { return _serie; }
            set
            {
                _serie = value;
                RaisePropertyChanged(() => Serie);
            }
        }

        public int? NrInicial
        {
            get { return _nrInicial; }
            set
            {
                _nrInicial = value;
                RaisePropertyChanged(() => NrInicial);
            }
        }

        public int? NrFinal
        {
            get { return _nrFinal; }
            set
            {
                _nrFinal = value;
                RaisePropertyChanged(() => NrFinal);
            }
        }

        public string Justificativa
        {
            get { return _justificativa; }
            set
            {
                _justificativa = value;
                RaisePropertyChanged(() => Justificativa);
            }
        }

        /// <summary>
        /// Maps the picker text to a model code: exactly "NF-e" gives 55, any other non-empty text
        /// gives 65, and null or empty keeps the previous value. It writes the backing field, so no
        /// change notification is raised for Modelo.
        /// </summary>
        public void DoModeloSelectionChanged(string modelo)
        {
            if (string.IsNullOrEmpty(modelo))
            {
                return;
            }
            _modelo = modelo.Equals("NF-e") ? 55 : 65;
        }

        /// <summary>
        /// A new MvxCommand is built on every read of this property; each one forwards its
        /// EventArgs to DoInutilizarFaixaClick, which ignores the argument.
        /// </summary>
        public IMvxCommand InutilizarFaixaClick => new MvxCommand<EventArgs>(DoInutilizarFaixaClick);

        /// <summary>
        /// Checks run top to bottom and the first failure returns: Ano within 2010–2100, Serie
        /// within 1–899, both numbers at least 1, NrFinal not below NrInicial (10 to 10 passes, 10
        /// to 9 fails), then Justificativa of at least 15 characters. Modelo is checked last and
        /// moves no focus. Because this is async void, the command does not await its completion.
        /// </summary>
        public async void DoInutilizarFaixaClick(EventArgs e)
        {
            if (Ano == null)
            {
                _dialogService.Alert("É necessário informar o ano.", "Informe o ano");
                FocoAno?.Invoke();
                return;
            }
            if (Ano < 2010)
            {
                _dialogService.Alert("O ano não pode ser menor que 2010.", "Ano inválido");
                FocoAno?.Invoke();
                return;
            }
            if (Ano > 2100)
            {
                _dialogService.Alert("O ano não pode ser maior que 2100", "Ano inválido");
                FocoAno?.Invoke();
                return;
            }
            if (Serie == null)
            {
                _dialogService.Alert("É necessário informar a série.", "Informe a série");
                FocoSerie?.Invoke();
                return;
            }
            if (Serie < 1)
            {
                _dialogService.Alert("O número da série deve ser maior que zero.", "Série inválida");
                FocoSerie?.Invoke();
                return;
            }
            if (Serie > 899)
            {
                _dialogService.Alert("Não é permitido inutilizar séries fora da faixa de 1 a 899.", "Série inválida");
                FocoSerie?.Invoke();
                return;
            }
            if (NrInicial == null)
            {
                _dialogService.Alert("É necessário informar o número inicial.", "Informe o número inicial");
                FocoNrInicial?.Invoke();
                return;
            }
            if (NrInicial < 1)
            {
                _dialogService.Alert("O número inicial deve ser maior que zero.", "Número inicial inválido");
                FocoNrInicial?.Invoke();
                return;
            }
            if (NrFinal == null)
            {
                _dialogService.Alert("É necessário informar o número final.", "Informe o número final");
                FocoNrFinal?.Invoke();
                return;
            }
            if (NrFinal < 1)
            {
                _dialogService.Alert("O número final deve ser maior que zero.", "Número final inválido");
                FocoNrFinal?.Invoke();
                return;
            }
            if (NrFinal < NrInicial)
            {
                _dialogService.Alert("O número final não pode ser inferior ao número inicial.", "Número final inválido");
                FocoNrFinal?.Invoke();
                return;
            }
            if (string.IsNullOrEmpty(Justificativa))
            {
                _dialogService.Alert("É necessário informar uma justificativa.", "Informe uma justificativa");
                FocoJustificativa?.Invoke();
                return;
            }
            // Length counts every character, spaces included, so a 14-character text fails and a
            // 15-character one passes.
            if (Justificativa.Length < 15)
            {
                _dialogService.Alert("A justificatica deve conter no mínimo 15 caracteres.", "Justificativa inválida");
                FocoJustificativa?.Invoke();
                return;
            }

            if (Modelo == null)
            {
                _dialogService.Alert("É necessário informar o modelo.", "Informe o modelo");
                return;
            }

            // Every nullable was checked non-null above, so the .Value reads cannot throw; Modelo
            // is sent as CdModelo.
            var dto = new InutilizarFaixaDTO
            {
                Ano = Ano.Value,
                CdModelo = Modelo.Value,
                Justificativa = Justificativa,
                NrFinal = NrFinal.Value,
                NrInicial = NrInicial.Value,
                Serie = Serie.Value
            };

            // The loading dialog stays on screen across the awaited call and is hidden once the
            // service returns.
            var dialog = _userDialogs.Loading("Inutilizando...");

            dialog.Show();

            var resp = await _fetchDataService.SincronizarInutilizacaoFaixa(dto, _dataServiceFactory, _fileService);

            dialog.Hide();

            // The returned string is the outcome: null, empty or whitespace means success, and
            // anything else is the message shown in the error alert.
            if (string.IsNullOrWhiteSpace(resp))
            {
                _dialogService.Alert("Inutilização de faixa realizada com sucesso", "Inutilizado com sucesso", "OK");
                LimpaCampos();
            }
            else
            {
                _dialogService.Alert(resp, "Erro ao inutilizar faixa", "OK");
            }
        }

        /// <summary>
        /// Setting through the properties raises change notifications, so bound fields clear. Ano
        /// and Modelo keep their values for the next range; Justificativa becomes empty rather than
        /// null, which the empty check still rejects.
        /// </summary>
        private void LimpaCampos()
        {
            Serie = null;
            NrInicial = null;
            NrFinal = null;
            Justificativa = string.Empty;
        }

    }
}
