/*
 * Creates or edits one vehicle. Prepare receives the Veiculo to show, or null for a new one, and
 * takes its OrdemServico and ModoPesquisa. Creating requires Global.CdVendedor to be nonzero; if
 * it is zero, an alert is shown and the user is sent to the vehicle list. Salvar checks that
 * Modelo is filled, then SalvarVeiculo stamps the change time, fills in the external person code,
 * inserts or updates, and goes either back to the order with this vehicle and its owner attached,
 * or to the vehicle list. Leaving asks for confirmation first.
 */
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmValidation;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using System.Threading.Tasks;

namespace GardaRen.Core.ViewModels
{
    public class VeiculoViewModel : BaseViewModel<Veiculo>
    {
        #region Variaveis de Apoio
        private IDialogService _dialogService;
        private Acr.UserDialogs.IUserDialogs _userDialogs;
        private readonly IDataService<Veiculo> _dataService;
        private readonly IDataService<Configuracao> _dataServiceConfiguracao;
        private readonly IDataService<Pessoa> _dataServicePessoa;
        /// <summary>
        /// Copied from the incoming vehicle and used after saving and on back to pick between the
        /// order and the vehicle list.
        /// </summary>
        private bool _modoPesquisa = false;
        #endregion

        #region Propriedades
        OrdemServico _ordemServico;
        private Veiculo _veiculo;
        public Veiculo Veiculo
        {
            get => _veiculo;
            set => this.RaiseAndSetIfChanged(ref _veiculo, value);
        }
        private Pessoa _pessoa;
        public Pessoa Pessoa
        {
            get => _pessoa;
            set => this.RaiseAndSetIfChanged(ref _pessoa, value);
        }

        private ObservableDictionary<string, string> _errors;
        public ObservableDictionary<string, string> Errors
        {
            get => _errors;
            set
            {
                _errors = value;
                RaisePropertyChanged(() => Errors);
            }
        }
        #endregion
        #region Construtor
        public VeiculoViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, Acr.UserDialogs.IUserDialogs userDialogs, IMvxNavigationService navigationService) : base(navigationService)
        {
            _dialogService = dialogService;
            _dataService = dataServiceFactory.CreateFactory<Veiculo>();
            _dataServiceConfiguracao = dataServiceFactory.CreateFactory<Configuracao>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
            _userDialogs = userDialogs;
        }
        public override void Prepare(Veiculo veiculo)
        {
            try
            {   
                // When no vehicle is passed, there is no order, so search mode stays false.
                _ordemServico = veiculo?.OrdemServico;
                if (veiculo == null)
                {
                    Veiculo = new Veiculo();

                    // A new vehicle needs a logged-in vendor. The early return skips base.Prepare,
                    // and the alert's callback moves the user to the list with an empty order.
                    if (Global.CdVendedor == 0)
                    {
                        _dialogService.Alert("É necessário estar logado com um usuário diferente de 0.", "Vendedor inválido", "OK", null, (o) => { NavigationService.Navigate<VeiculoListViewModel, OrdemServico>(new OrdemServico()); });
                        return;
                    }
                }
                else
                {
                    _modoPesquisa = veiculo.ModoPesquisa;

                    // An already stored vehicle, meaning CdVeiculoInterno is not 0, can be opened
                    // without a vendor; only unsaved ones are blocked.
                    if (veiculo.CdVeiculoInterno == 0 && Global.CdVendedor == 0)
                    {
                        _dialogService.Alert("É necessário estar logado com um usuário diferente de 0.", "Vendedor inválido", "OK", null, (o) => { NavigationService.Navigate<VeiculoListViewModel, OrdemServico>(new OrdemServico()); });
                        return;
                    }

                    Veiculo = veiculo;
                }

            }
            catch (Exception)
            {

            }

            // Runs after any exception in the block above has been swallowed, but not after the
            // two early returns.
            base.Prepare(veiculo);
        }
        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);
        }

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);
        }

        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            base.SaveStateToBundle(bundle);
        }
        #endregion

        #region Comandos
        public MvxCommand Salvar
        {
            get => new MvxCommand(async () => await DoSalvar());
        }

        #endregion
        #region Métodos Internos
        private async Task DoSalvar()
        {
            // Saving stops when validation fails, and Errors then holds the messages to show.
            if (!Validate())
                return;

            await SalvarVeiculo(null);
            return;
        }
        private async Task SalvarVeiculo(object obj)
        {   
            // Checked again at save time, so even an existing vehicle cannot be saved while the
            // vendor code is 0.
            if (Global.CdVendedor == 0)
            {
                _dialogService.Alert("É necessário estar logado com um usuário diferente de 0.", "Vendedor inválido", "OK");
                return;
            }

            _veiculo.DhAlteracaoInterna = System.DateTime.Now;

            // The external person code is copied from the stored Pessoa only when it is missing
            // and an internal code exists. If no Pessoa matches, the code stays 0.
            if (_veiculo.CdPessoaExterno == 0 && _veiculo.CdPessoaInterno > 0)
            {
                Pessoa pessoa = await _dataServicePessoa.Get(g => g.CdPessoaInterno == _veiculo.CdPessoaInterno);
                if (pessoa != null)
                {
                    _veiculo.CdPessoaExterno = pessoa.CdPessoaExterno;
                }
            }

            // CdVeiculoInterno 0 marks a vehicle that has not been stored yet, so it is inserted;
            // any other value updates the existing row.
            if (_veiculo.CdVeiculoInterno == 0)
                await _dataService.Insert(_veiculo);
            else
                await _dataService.Update(_veiculo);

            //recarregar lista de veiculos
            Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(MvxViewModelRequest<VeiculoListViewModel>.GetDefaultRequest(), null);
            // In search mode the saved vehicle becomes the order's vehicle before returning to the
            // order pager.
            if (_modoPesquisa)
            {
                _ordemServico.Veiculo = _veiculo;
                _ordemServico.CdVeiculo = _veiculo.CdVeiculoInterno;
                // The owner is fetched again by internal code. If none is found, Pessoa becomes
                // null and CdPessoa becomes 0.
                _ordemServico.Pessoa = await _dataServicePessoa.Get(g => g.CdPessoaInterno == _veiculo.CdPessoaInterno);
                _ordemServico.CdPessoa = _ordemServico.Pessoa?.CdPessoaInterno ?? 0;
                await NavigationService.Navigate<OrdemServicoPagerViewModel, OrdemServico>(_ordemServico);
            }
            else
                await NavigationService.Navigate<VeiculoListViewModel, OrdemServico>(new OrdemServico());
            return;

        }
        #endregion
        #region Validaçãoo
        private bool Validate()
        {
            // Modelo is the only rule. Errors is replaced on each call, so messages from an
            // earlier attempt are cleared once the field is filled.
            ValidationHelper validador = new ValidationHelper();
            validador.AddRequiredRule(() => Veiculo.Modelo, "O modelo é obrigatório.");
            ValidationResult resultado = validador.ValidateAll();
            Errors = resultado.AsObservableDictionary();
            return resultado.IsValid;
        }
        #endregion

        #region Metodos da classe BaseViewModel
        /// <summary>
        /// Both branches show a confirmation whose callback is VoltarParaLista, which takes the
        /// user to the order or to the list depending on the mode.
        /// </summary>
        public override void VoltarPressionado()
        {
            if (_modoPesquisa)
            {
                _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", "Deseja voltar para a ordem de serviço?", "Sim", "Não", VoltarParaLista);
            }
            else
            {
                _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", "Deseja voltar para a lista de veículos?", "Sim", "Não", VoltarParaLista);
            }
        }
        /// <summary>
        /// Returns the user's choice, which is true when they confirm leaving.
        /// </summary>
        public override async Task<bool> PermiteSair()
        {
            return
                await _userDialogs.ConfirmAsync(new ConfirmConfig()
                {
                    CancelText = "Não",
                    OkText = "Sim",
                    Message = "Quaisquer alterações não salvas serão perdidas.",
                    Title = "Deseja cancelar a inclusão do veículo?"
                });
        }
        /// <summary>
        /// Sends the user to the order pager in search mode, otherwise to the vehicle list with an
        /// empty order.
        /// </summary>
        private void VoltarParaLista(object obj)
        {
            if (_modoPesquisa)
            {
                NavigationService.Navigate<OrdemServicoPagerViewModel, OrdemServico>(_ordemServico);
            }
            else
            {
                NavigationService.Navigate<VeiculoListViewModel, OrdemServico>(new OrdemServico());
            }            
        }
        #endregion
        public IMvxCommand BuscarUsuario { get => new MvxCommand<EventArgs>(DoBuscarUsuario); }
        private void DoBuscarUsuario(EventArgs e)
        {
            // The person list receives a Pedido that carries this vehicle and has
            // ModoPesquisaVeiculo set to true.
            Pedido pedido = new Pedido();
            pedido.Veiculo = _veiculo;
            pedido.ModoPesquisaVeiculo = true;
            NavigationService.Navigate<PessoaListViewModel, Pedido>(pedido);
        }
    }
}
