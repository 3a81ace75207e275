/*
 * Edits one Visita and moves it between Situacao values: 0 while it can still be registered or
 * cancelled, 1 after registering and 2 after cancelling. Prepare fills in the seller, person, city
 * and configuration from the data services. Commands open date/time prompts, person and city
 * pickers, a map search and note views. Saves go through Validate, and then SalvarVisita inserts
 * or updates the record and returns to VisitaListViewModel. Once Situacao is not 0, registering or
 * cancelling only returns to the list, and going back skips the confirmation. _config, loaded in
 * Prepare, decides whether GPS is required when registering.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmValidation;
using Plugin.Geolocator;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GardaRen.Core.ViewModels
{
    public class VisitaViewModel : BaseViewModel<Visita>
    {
        private readonly IDataService<Visita> _dataService;
        private readonly IAbreUrlService _abreUrlService;
        private IDataService<Pessoa> _dataServicePessoa;
        private IDataService<Funcionario> _dataServiceFuncionario;
        private readonly IDataService<Cidade> _dataServiceCidade;
        private readonly IDataService<Configuracao> _dataServiceConfiguracao;
        private IDialogService _dialogService;
        private IUserDialogs _userDialogs;
        private IMvxNavigationService _navigationService;
        /// <summary>
        /// The first Configuracao row, loaded at the end of Prepare. It stays null if Prepare
        /// failed before that point, and DoRegistrarVisita then treats GPS as required.
        /// </summary>
        private Configuracao _config;

        public VisitaViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService,
            IUserDialogs userDialogs, IMvxNavigationService navigationService, IAbreUrlService abreUrlService)
            : base(navigationService)
        {
            _dialogService = dialogService;
            _dataService = dataServiceFactory.CreateFactory<Visita>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
            _dataServiceFuncionario = dataServiceFactory.CreateFactory<Funcionario>();
            _dataServiceCidade = dataServiceFactory.CreateFactory<Cidade>();
            _dataServiceConfiguracao = dataServiceFactory.CreateFactory<Configuracao>();

            _userDialogs = userDialogs;
            _abreUrlService = abreUrlService;
            _navigationService = navigationService;
        }

        Visita _visita;
        public Visita Visita
        {
            get { return _visita; }
            set => this.RaiseAndSetIfChanged(ref _visita, value);
        }

        /// <summary>
        /// Validation messages produced by Validate. The whole dictionary is replaced on each call,
        /// not merged.
        /// </summary>
        private ObservableDictionary<string, string> _errors;

        public override async void Prepare(Visita visita)
        {
            try
            {
                // A null parameter starts a new Visita, so the rest of Prepare never works on
                // null.
                Visita = visita ?? new Visita();

                // A seller code of 0 stops loading here. The alert's callback sends the user back
                // to the list.
                if (Global.CdVendedor == 0)
                {
                    _dialogService.Alert("É necessário estar logado com um usuário diferente de 0.",
                        "Vendedor inválido", "OK", null, new Action<object>(async o =>
                        {
                            await this.NavigationService.Navigate<VisitaListViewModel, Visita>(new Visita());
                        }));
                    return;
                }

                // CdFuncionario 0 means no seller is assigned yet, so the logged-in one is used.
                // Otherwise the stored seller is fetched by code.
                if (Visita.CdFuncionario == 0)
                {
                    Visita.CdFuncionario = Global.CdVendedor;
                    Visita.Funcionario = Global.Vendedor;
                }
                else
                {
                    Visita.Funcionario = await _dataServiceFuncionario.Get(Visita.CdFuncionario);
                }

                if (Visita.CdPessoa > 0)
                {
                    Visita.Pessoa = await _dataServicePessoa.Get(Visita.CdPessoa);

                    // When OrigemPessoa is set, the contact and address fields, including
                    // CdCidade, are overwritten from the fetched Pessoa.
                    if (Visita.OrigemPessoa)
                    {
                        Visita.Telefone = Visita.Pessoa.Telefone;
                        Visita.Contato = Visita.Pessoa.Contato;
                        Visita.Cep = Visita.Pessoa.Cep;
                        Visita.Logradouro = Visita.Pessoa.Logradouro;
                        Visita.Numero = Visita.Pessoa.Numero;
                        Visita.Complemento = Visita.Pessoa.Complemento;
                        Visita.Bairro = Visita.Pessoa.Bairro;
                        Visita.CdCidade = Visita.Pessoa.CdCidade;
                    }
                }
                // The flag is reset on every path, so the copy above happens once each time the
                // flag is set, and a later Prepare keeps the user's edits.
                Visita.OrigemPessoa = false;

                // Runs after the possible copy, so the city loaded matches a CdCidade taken from
                // the Pessoa.
                if (Visita.CdCidade > 0)
                {
                    Visita.Cidade = await _dataServiceCidade.Get(Visita.CdCidade);
                }

                // One notification for everything, because many fields were set directly on the
                // model above.
                Visita.RaiseAllPropertiesChanged();

                // First() throws when no Configuracao exists. The catch below then swallows the
                // exception and _config stays null.
                var configuracoes = await _dataServiceConfiguracao.Get<Configuracao>(null, null, null, null, true);
                _config = configuracoes.First();
            }
            catch (Exception)
            {
            }
            // Reached even when loading failed, because the catch swallows the exception.
            base.Prepare(visita);
        }

        public MvxCommand RegistrarVisita
        {
            get
            {
                return new MvxCommand(DoRegistrarVisita);
            }
        }

        /// <summary>
        /// Shows a loading indicator, goes back to the list if the visit is no longer open, and
        /// requires GPS unless the configuration waives it. It then validates, stamps the position,
        /// Situacao 1 and a time, and saves. The finally hides the indicator on every exit,
        /// including the early returns and swallowed exceptions.
        /// </summary>
        private async void DoRegistrarVisita()
        {
            var progress = _userDialogs.Loading("Registrando");
            try
            {
                progress.Show();

                if (Visita.Situacao != 0)
                {
                    await this.NavigationService.Navigate<VisitaListViewModel, Visita>(new Visita());
                    return;
                }

                var geolocator = CrossGeolocator.Current;

                // With GPS off, registering stops unless _config exists and VisitasNaoObrigarGps
                // is true.
                if (!geolocator.IsGeolocationEnabled)
                {
                    if (_config == null || !_config.VisitasNaoObrigarGps)
                    {
                        _dialogService.Alert("A Geolocalização está desativa em seu celular'.", "Ative a Geolocalização", "OK", null);
                        return;
                    }
                }

                // When GPS is waived, these stay 0 and are saved as latitude 0, longitude 0.
                double lat = 0;
                double lon = 0;

                if (_config == null || !_config.VisitasNaoObrigarGps)
                {
                    // Waits up to 10 seconds. A null position returns without saving, and an
                    // exception is swallowed by the catch below, so nothing is saved in that case
                    // either.
                    var position = await geolocator.GetPositionAsync(TimeSpan.FromSeconds(10));

                    if (position == null)
                    {
                        return;
                    }

                    lat = position.Latitude;
                    lon = position.Longitude;
                }
                
                if (Validate())
                {
                    Visita.Latitude = Convert.ToDecimal(lat);
                    Visita.Longitude = Convert.ToDecimal(lon);
                    Visita.Situacao = 1;

                    // A time already chosen through SelecionarDataHoraVisita is kept. Only an
                    // unset MinValue is replaced by the current time.
                    if (Visita.DataHoraVisita == DateTime.MinValue)
                    {
                        Visita.DataHoraVisita = System.DateTime.Now;
                    }

                    // Situacao is already 1 here, so DoSalvar's check, which needs Situacao 0,
                    // does not refuse this save even though DataHoraVisita is now filled. Validate
                    // runs a second time inside DoSalvar.
                    await DoSalvar();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                progress.Hide();
            }
        }

        public IMvxCommand SelecionarPessoa => new MvxCommand<EventArgs>(DoSelecionarPessoa);

        /// <summary>
        /// Opens the person list in visit search mode, passing this Visita inside a Pedido. The
        /// navigation is not awaited.
        /// </summary>
        public void DoSelecionarPessoa(EventArgs e)
        {
            this.NavigationService.Navigate<PessoaListViewModel, Pedido>(new Pedido()
            {
                ModoPesquisaVisita = true,
                Visita = Visita
            });
        }


        public IMvxCommand SelecionarDataHoraMarcada => new MvxCommand<EventArgs>(DoSelecionaDataHoraMarcada);

        /// <summary>
        /// Acts only when TouchDown is true. It asks for a date and then a time, and both must be
        /// confirmed. The stored value is the date plus the time of day, so a date at midnight plus
        /// 14:30 gives that day at 14:30.
        /// </summary>
        private async void DoSelecionaDataHoraMarcada(EventArgs obj)
        {
            if (obj.TouchDown)
            {
                var dateResult = await this._userDialogs.DatePromptAsync(new DatePromptConfig
                {
                    Title = "Data Marcada",
                    IsCancellable = true,
                    CancelText = "Cancelar",
                    SelectedDate = Visita.DataHoraProgramada == DateTime.MinValue.Date ? DateTime.Today : Visita.DataHoraProgramada.Date
                });
                if (dateResult.Ok)
                {
                    var timeResult = await this._userDialogs.TimePromptAsync(new TimePromptConfig
                    {
                        Title = "Hora Marcada",
                        IsCancellable = true,
                        CancelText = "Cancelar",
                        SelectedTime = Visita.DataHoraProgramada == DateTime.MinValue ? DateTime.Now.TimeOfDay : Visita.DataHoraProgramada.TimeOfDay
                    });
                    if (timeResult.Ok)
                    {
                        Visita.DataHoraProgramada = dateResult.SelectedDate + timeResult.SelectedTime;
                    }
                }
            }
        }

        public IMvxCommand SelecionarDataHoraVisita => new MvxCommand<EventArgs>(DoSelecionaDataHoraVisita);

        /// <summary>
        /// Same prompt sequence as DoSelecionaDataHoraMarcada, but it fills DataHoraVisita.
        /// DoRegistrarVisita keeps this value when it is set, while DoSalvar refuses a plain save
        /// on an open visit when it is set.
        /// </summary>
        private async void DoSelecionaDataHoraVisita(EventArgs obj)
        {
            if (obj.TouchDown)
            {
                var dateResult = await this._userDialogs.DatePromptAsync(new DatePromptConfig
                {
                    Title = "Data Visita",
                    IsCancellable = true,
                    CancelText = "Cancelar",
                    SelectedDate = Visita.DataHoraVisita == DateTime.MinValue.Date ? DateTime.Today : Visita.DataHoraVisita.Date
                });
                if (dateResult.Ok)
                {
                    var timeResult = await this._userDialogs.TimePromptAsync(new TimePromptConfig
                    {
                        Title = "Hora Visita",
                        IsCancellable = true,
                        CancelText = "Cancelar",
                        SelectedTime = Visita.DataHoraVisita == DateTime.MinValue ? DateTime.Now.TimeOfDay : Visita.DataHoraVisita.TimeOfDay
                    });
                    if (timeResult.Ok)
                    {
                        Visita.DataHoraVisita = dateResult.SelectedDate + timeResult.SelectedTime;
                    }
                }
            }
        }

        public IMvxCommand SelecionarCidade => new MvxCommand<EventArgs>(DoSelecionarCidade);

        /// <summary>
        /// On TouchDown, opens the city list in visit search mode with a Pessoa that carries this
        /// Visita.
        /// </summary>
        public void DoSelecionarCidade(EventArgs e)
        {
            if (e.TouchDown)
            {
                var p = new Pessoa()
                {
                    Visita = _visita,
                    ModoPesquisaVisita = true
                };

                this.NavigationService.Navigate<CidadeListViewModel, Pessoa>(p);
            }
        }

        public MvxCommand<EventArgs> SelecionarFuncionario => new MvxCommand<EventArgs>(DoSelecionarFuncionario);

        /// <summary>
        /// Only marks the event handled. No picker is opened, so the seller set in Prepare stays as
        /// it is.
        /// </summary>
        public void DoSelecionarFuncionario(EventArgs args)
        {
            args.Handled = true;
        }

        public IMvxCommand LimpaDataVisitado => new MvxCommand<EventArgs>(DoLimpaDataVisitado);

        /// <summary>
        /// Resetting to MinValue lets a plain Salvar pass the DoSalvar check that refuses saving
        /// while a visit time is filled in.
        /// </summary>
        public void DoLimpaDataVisitado(EventArgs e)
        {
            _visita.DataHoraVisita = DateTime.MinValue;
        }

        public IMvxCommand ExibeObservacao => new MvxCommand<EventArgs>(DoExibeObservacao);

        /// <summary>
        /// Nothing happens when the note is null or empty. Otherwise TextoExibir is set before the
        /// Visita is passed on, so the same VisitaObsViewModel can show either this note or the
        /// pre-visit note.
        /// </summary>
        public async void DoExibeObservacao(EventArgs e)
        {
            if (!String.IsNullOrEmpty(Visita?.Observacao))
            {
                Visita.TextoExibir = Visita.Observacao;
                await _navigationService.Navigate<VisitaObsViewModel, Visita>(Visita = Visita);
            }
        }

        public IMvxCommand ExibeObservacaoPreVisita => new MvxCommand<EventArgs>(DoExibeObservacaoPreVisita);

        public async void DoExibeObservacaoPreVisita(EventArgs e)
        {
            if (!String.IsNullOrEmpty(Visita?.ObservacaoPreVisita))
            {
                Visita.TextoExibir = Visita.ObservacaoPreVisita;
                await _navigationService.Navigate<VisitaObsViewModel, Visita>(Visita = Visita);
            }
        }

        public MvxCommand AbrirMapa => new MvxCommand(DoAbrirMapa);

        /// <summary>
        /// Builds a Google Maps search URL. The street's words are joined by '+', then ',number' is
        /// added if the number is above 0, then '+city words'. For example, street 'A B', number 10
        /// and city 'C D' give search/A+B,10+C+D. Without a street, the Cep is appended as is. With
        /// neither, the bare search URL is opened.
        /// </summary>
        private void DoAbrirMapa()
        {
            string url = "https://www.google.com/maps/search/";

            if (!string.IsNullOrWhiteSpace(Visita?.Logradouro))
            {
                var logradouroEnd = string.Join("+", Visita?.Logradouro.Split(' '));
                var numero = Visita?.Numero > 0 ? string.Format(",{0}", Visita.Numero) : string.Empty;
                var cidadeEnd = string.Empty;

                if (!string.IsNullOrWhiteSpace(Visita?.Cidade?.Descricao))
                {
                    cidadeEnd = "+" + string.Join("+", Visita?.Cidade?.Descricao.Split(' '));
                }

                url = url + logradouroEnd + numero + cidadeEnd;
            }
            else if (!string.IsNullOrWhiteSpace(Visita?.Cep))
            {
                url = url + Visita?.Cep;
            }

            _abreUrlService.AbreUrl(url);
        }

        public MvxCommand Salvar
        {
            get => new MvxCommand(async () => await DoSalvar());
        }

        public MvxCommand Cancelar
        {
            get => new MvxCommand(async () => await DoCancelar());
        }

        /// <summary>
        /// A visit that is no longer open just goes back to the list. Otherwise validation with
        /// cancelar true also requires Observacao, and CancelarVisita is handed to the confirmation
        /// alert as its callback.
        /// </summary>
        private async Task DoCancelar()
        {
            if (Visita.Situacao != 0)
            {
                await this.NavigationService.Navigate<VisitaListViewModel, Visita>(new Visita());
                return;
            }

            if (!Validate(true))
            {
                return;
            }

            _dialogService.Alert("A ação não poderá ser desfeita.",
                           "Deseja cancelar a visita?",
                           "Sim",
                           "Não",
                           CancelarVisita);
        }

        private async void CancelarVisita(object obj)
        {
            // Situacao 2 is set before the GPS attempt, so the cancellation is saved even when no
            // position is obtained. Location errors are ignored, and the coordinates keep their
            // previous values.
            Visita.Situacao = 2;

			try
			{
                var position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10));

                if (position != null)
                {
                    Visita.Latitude = Convert.ToDecimal(position.Latitude);
                    Visita.Longitude = Convert.ToDecimal(position.Longitude);
                }
            }
            catch (Exception) { }

            await SalvarVisita(null);
        }

        public ObservableDictionary<string, string> Errors
        {
            get
            {
                return _errors;
            }
            set
            {
                _errors = value;
                RaisePropertyChanged(() => Errors);
            }
        }

        /// <summary>
        /// A visit time filled in on a still-open visit blocks this plain save, so that state can
        /// only be stored through RegistrarVisita, which sets Situacao to 1 first.
        /// </summary>
        private async Task DoSalvar(bool registrarVisita = false)
        {
            if (!Validate())
            {
                return;
            }
            if (!registrarVisita && Visita.DataHoraVisita != DateTime.MinValue && Visita.Situacao == 0)
            {
                _dialogService.Alert("A data de visita foi preenchida, para registrar a visita é necessário utilizar o botão 'Registrar Visita'.", "Não permitido", "OK", null, null, null, null, false, false);
                return;
            }

            await SalvarVisita(null);
        }

        /// <summary>
        /// The login check is repeated here because CancelarVisita reaches this method without
        /// going through Prepare's check. Sincronizado is cleared on every save. CdVisitaInterno 0
        /// means the record has not been stored, so it is inserted; otherwise it is updated. The
        /// method then always opens a fresh list.
        /// </summary>
        private async Task SalvarVisita(object obj)
        {
            if (Global.CdVendedor == 0)
            {
                _dialogService.Alert("É necessário estar logado com um usuário diferente de 0.",
                    "Vendedor inválido");
                return;
            }
            _visita.Sincronizado = false;
            if (_visita.CdVisitaInterno == 0)
            {
                await _dataService.Insert(_visita);
            }
            else
            {
                await _dataService.Update(_visita);
            }

            await this.NavigationService.Navigate<VisitaListViewModel, Visita>(new Visita());
        }

        /// <summary>
        /// Pessoa is satisfied by a code above 0 or a non-blank NomePessoa, and Cidade needs a code
        /// above 0. Cancelling adds a required Observacao. The result replaces Errors so that bound
        /// fields show the messages.
        /// </summary>
        private bool Validate(bool cancelar = false)
        {
            var validacao = new MvvmValidation.ValidationHelper();
            validacao.AddRule(() => Visita.CdPessoa, () => RuleResult.Assert(Visita.CdPessoa > 0 || !string.IsNullOrWhiteSpace(Visita.NomePessoa), "Pessoa é obrigatória."));
            validacao.AddRule(() => Visita.CdCidade, () => RuleResult.Assert(Visita.CdCidade > 0, "Cidade é obrigatória."));

            if (cancelar)
            {
                validacao.AddRequiredRule(() => Visita.Observacao, "Observação é obrigatória no cancelamento.");
            }

            var validationResult = validacao.ValidateAll();
            this.Errors = validationResult.AsObservableDictionary();
            return validationResult.IsValid;
        }

        /// <summary>
        /// An open visit (Situacao 0) asks before discarding edits. Any other state goes straight
        /// back.
        /// </summary>
        public override void VoltarPressionado()
        {
            if (Visita.Situacao == 0)
            {
                _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.",
                                    "Deseja voltar para a lista de visitas?",
                                    "Sim",
                                    "Não",
                                    VoltarParaLista);
            }
            else
            {
                VoltarParaLista(null);
            }
        }

        /// <summary>
        /// A visit that is not open may leave at once. An open one needs the user to confirm in the
        /// dialog.
        /// </summary>
        public override async Task<bool> PermiteSair()
        {
            var retorno = Visita.Situacao != 0;
            if (!retorno)
            {
                retorno = await this._userDialogs.ConfirmAsync(new ConfirmConfig
                {
                    CancelText = "Não",
                    OkText = "Sim",
                    Message = "Quaisquer alterações não salvas serão perdidas.",
                    Title = "Deseja cancelar a alteração/inclusão da visita?",
                });
            }
            return retorno;
        }

        /// <summary>
        /// The object parameter is ignored so that this method can serve as an alert callback. The
        /// navigation is not awaited.
        /// </summary>
        private void VoltarParaLista(object obj)
        {
            this.NavigationService.Navigate<VisitaListViewModel, Visita>(new Visita());
        }
    }
}
