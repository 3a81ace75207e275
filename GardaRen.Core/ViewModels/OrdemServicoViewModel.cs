/*
 * Backs a screen that edits one service order. Inicio loads the order and its item, detail and
 * image collections into bindable properties, and fetches the customer, vehicle and status records
 * by code when the order carries only the codes. The Selected* properties hold the chosen lookups
 * and feed the Descricao* display strings; Salvar copies them back onto the order before writing.
 * Saving runs Validate, ValidaOrdemServico, ValidacoesEspecificas and ValidaDesconto in that order
 * and stops at the first failure. It then writes the order before its items and details, can
 * synchronise, and returns to the list. Leaving for a lookup screen sets ModoPesquisa, so the next
 * Inicio quietly saves an order that already has items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmValidation;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    /// <summary>
    /// Holds one order at a time in OrdemServico. The lookups, the collections and Errors all
    /// describe that order.
    /// </summary>
    public class OrdemServicoViewModel :
        BaseViewModel<OrdemServico>
    {
        private IDialogService _dialogService;
        private IFileService _fileService;
        private IMontaDocumentoService _montaDocumentoService;
        private IDataServiceFactory _dataServiceFactory;
        /// <summary>
        /// The readonly data services are built once in the constructor, one per entity type, from
        /// the injected factory.
        /// </summary>
        private readonly IDataService<OrdemServico> _dataService;
        private readonly IDataService<ItemOrdemServico> _dataServiceItem;
        private readonly IDataService<ItemDetalheOrdemServico> _dataServiceItemDetalhe;
        private readonly IDataService<Pessoa> _dataServicePessoa;
        private readonly IDataService<Produto> _dataServiceProduto;
        private readonly IDataService<CondicaoPagamento> _dataServiceCondicao;
        private readonly IDataService<Veiculo> _dataServiceVeiculo;
        private readonly IDataService<SituacaoOrdemServico> _dataServiceSituacaoOs;
        private readonly IDataService<Configuracao> _dataServiceConfiguracao;
        private IUserDialogs _userDialogs;
        private IFetchDataService _fetchDataService;
        private IMvxNavigationService _navigationService;

        public Action<OrdemServico, MvxObservableCollection<ItemOrdemServico>> InicioItensOrdemServico;

        /// <summary>
        /// Display text for the chosen customer. SelectedPessoa's setter writes it, so it follows
        /// the selection and is an empty string when nothing is selected.
        /// </summary>
        public string DescricaoPessoa
        {
            get
            {
                return _descricaoPessoa;
            }
            set
            {
                _descricaoPessoa = value;
                RaisePropertyChanged(() => DescricaoPessoa);
            }
        }

        /// <summary>
        /// Holds the chosen vehicle's plate, or an empty string; it is kept in step by
        /// SelectedVeiculo's setter.
        /// </summary>
        public string DescricaoVeiculo
        {
            get
            {
                return _descricaoVeiculo;
            }
            set
            {
                _descricaoVeiculo = value;
                RaisePropertyChanged(() => DescricaoVeiculo);
            }
        }

        /// <summary>
        /// Holds the chosen status description, or an empty string; it is kept in step by
        /// SelectedSituacaoOs's setter.
        /// </summary>
        public string DescricaoSituacao
        {
            get
            {
                return _descricaoSituacaoOs;
            }
            set
            {
                _descricaoSituacaoOs = value;
                RaisePropertyChanged(() => DescricaoSituacao);
            }
        }

        /// <summary>
        /// Starts as true through its field initialiser. Inicio then sets it to the opposite of
        /// Global.SemVeiculoOs, so the vehicle field is hidden when orders run without vehicles.
        /// </summary>
        public bool ExibeVeiculo
        {
            get
            {
                return _exibeVeiculo;
            }
            set
            {
                _exibeVeiculo = value;
                RaisePropertyChanged(() => ExibeVeiculo);
            }
        }

        private string _descricaoPessoa;
        private string _descricaoVeiculo;
        private string _descricaoSituacaoOs;
        private bool _exibeVeiculo = true;

        /// <summary>
        /// Only this class can set the selection. The setter raises its own change and then
        /// refreshes DescricaoPessoa from Nome.
        /// </summary>
        public Pessoa SelectedPessoa
        {
            get { return _selectedPessoa;}
            private set {
                _selectedPessoa = value;
                RaisePropertyChanged(() => SelectedPessoa);  
                DescricaoPessoa = SelectedPessoa != null ? SelectedPessoa.Nome : string.Empty;
            }
        }

        /// <summary>
        /// Same pattern as SelectedPessoa, using Placa as the display text.
        /// </summary>
        public Veiculo SelectedVeiculo
        {
            get { return _selectedVeiculo; }
            private set
            {
                _selectedVeiculo = value;
                RaisePropertyChanged(() => SelectedVeiculo);
                DescricaoVeiculo = SelectedVeiculo != null ? SelectedVeiculo.Placa : string.Empty;
            }
        }

        /// <summary>
        /// Same pattern as SelectedPessoa, using Descricao as the display text.
        /// </summary>
        public SituacaoOrdemServico SelectedSituacaoOs
        {
            get { return _selectedSituacaoOs; }
            private set
            {
                _selectedSituacaoOs = value;
                RaisePropertyChanged(() => SelectedSituacaoOs);
                DescricaoSituacao = SelectedSituacaoOs != null ? SelectedSituacaoOs.Descricao : string.Empty;
            }
        }

        /// <summary>
        /// RaiseAndSetIfChanged assigns the field and raises the named property change.
        /// </summary>
        public OrdemServico OrdemServico
        {
            get { return _ordemServico; }
            set {
                this.RaiseAndSetIfChanged(ref _ordemServico, value, "OrdemServico");
            }
        }
        public Pessoa Pessoa
        {
            get { return _pessoa; }
            set {
                this.RaiseAndSetIfChanged(ref _pessoa, value, "Pessoa");
            }
        }
        public Funcionario Funcionario
        {
            get { return _funcionario; }
            set {
                this.RaiseAndSetIfChanged(ref _funcionario, value, "Funcionario");
            }
        }
        public MvxObservableCollection<ItemOrdemServico> ItemOrdemServicoList
        {
            get { return _itemOrdemServicoList; }
            set {
                this.RaiseAndSetIfChanged(ref _itemOrdemServicoList, value, "ItemOrdemServicoList");
            }
        }
        public MvxObservableCollection<ItemDetalheOrdemServico> ItemDetalheOrdemServicoList
        {
            get { return _itemDetalheOrdemServicoList; }
            set {
                this.RaiseAndSetIfChanged(ref _itemDetalheOrdemServicoList, value, "ItemDetalheOrdemServicoList");
            }
        }
        public MvxObservableCollection<ImagemOrdemServico> ImagemOrdemServicoList
        {
            get { return _imagemOrdemServicoList; }
            set {
                this.RaiseAndSetIfChanged(ref _imagemOrdemServicoList, value, "ImagemOrdemServicoList");
            }
        }

        Pessoa _selectedPessoa;
        Veiculo _selectedVeiculo;
        SituacaoOrdemServico _selectedSituacaoOs;
        OrdemServico _ordemServico;
        Pessoa _pessoa;
        Funcionario _funcionario;
        MvxObservableCollection<ItemOrdemServico> _itemOrdemServicoList;
        MvxObservableCollection<ItemDetalheOrdemServico> _itemDetalheOrdemServicoList;
        MvxObservableCollection<ImagemOrdemServico> _imagemOrdemServicoList;
        ObservableDictionary<string, string> _errors;   

        /// <summary>
        /// Validate replaces this dictionary as a whole on every run, so bindings receive a fresh
        /// set of messages instead of edits to the old one.
        /// </summary>
        public ObservableDictionary<string, string> Errors
        {
            get { return _errors; }
            set
            {
                _errors = value;
                RaisePropertyChanged(() => Errors);
            }
        }

        /// <summary>
        /// Keeps the factory itself as well as the services built from it, because SincronizarTudo
        /// needs the factory for its own data access.
        /// </summary>
        public OrdemServicoViewModel(IDataServiceFactory dataServiceFactory
            , IDialogService dialogService, IUserDialogs userDialogs
            , IMontaDocumentoService montaDocumentoService
            , IMvxNavigationService navigationService
            , IFetchDataService fetchDataService
            , IFileService fileService)
            : base(navigationService)
        {
            _dataServiceFactory = dataServiceFactory;
            _dataService = dataServiceFactory.CreateFactory<OrdemServico>();
            _dataServiceItem = dataServiceFactory.CreateFactory<ItemOrdemServico>();
            _dataServiceItemDetalhe = dataServiceFactory.CreateFactory<ItemDetalheOrdemServico>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
            _dataServiceProduto = dataServiceFactory.CreateFactory<Produto>();
            _dataServiceCondicao = dataServiceFactory.CreateFactory<CondicaoPagamento>();
            _dataServiceConfiguracao = dataServiceFactory.CreateFactory<Configuracao>();
            _dataServiceVeiculo = dataServiceFactory.CreateFactory<Veiculo>();
            _dataServiceSituacaoOs = dataServiceFactory.CreateFactory<SituacaoOrdemServico>();
            _dialogService = dialogService;
            _userDialogs = userDialogs;
            _montaDocumentoService = montaDocumentoService;
            _fetchDataService = fetchDataService;
            _fileService = fileService;
            _navigationService = navigationService;
        }

        /// <summary>
        /// Prepares the screen for an order. The three collection arguments are fallbacks: each is
        /// used only when the order's own list of that kind is empty, and it is then attached to
        /// the order as well.
        /// </summary>
        public async Task Inicio(OrdemServico ordemServico
            , MvxObservableCollection<ItemOrdemServico> itensOrdemServico
            , MvxObservableCollection<ItemDetalheOrdemServico> itensDetalhesOrdemServico
            , MvxObservableCollection<ImagemOrdemServico> imagensOrdemServico)
        {
            try
            {
                // With no logged-in seller code, the method shows an alert whose callback returns
                // to the list with a fresh order, and it stops before any state is set.
                if (Global.CdVendedor == 0)
                {
                    this._dialogService.Alert("É necessário estar logado com um usuário diferente de 0.", "Vendedor inválido", "OK", null, new System.Action<object>(async (obj) =>
                    {
                        await NavigationService.Navigate<OrdemServicoListViewModel, OrdemServico>(new OrdemServico(), null);
                    }));
                    return;
                }
                   
                Errors = new ObservableDictionary<string, string>();

                // A date still at DateTime.MinValue counts as unset and gets the current time.
                if (ordemServico.DtOrdemServico == DateTime.MinValue)
                {
                    ordemServico.DtOrdemServico = DateTime.Now;
                }
                OrdemServico = ordemServico;

                // A code above zero means the order points at a customer. The record is loaded
                // only when the navigation property is empty, so an already attached Pessoa is
                // reused without a lookup.
                if (ordemServico.CdPessoa > 0)
                {
                    if (ordemServico.Pessoa == null)
                        ordemServico.Pessoa = await this._dataServicePessoa.Get(ordemServico.CdPessoa);
                    SelectedPessoa = ordemServico.Pessoa;
                }
                else
                {
                   SelectedPessoa = null;
                }

                // Vehicle follows the same rule: a positive code with no attached Veiculo triggers
                // one Get by that code.
                if (ordemServico.CdVeiculo > 0)
                {
                    if (ordemServico.Veiculo == null)
                        ordemServico.Veiculo = await this._dataServiceVeiculo.Get(ordemServico.CdVeiculo);
                    SelectedVeiculo = ordemServico.Veiculo;
                }
                else
                {
                    SelectedVeiculo = null;
                }

                // The status is resolved in the same way as the customer and vehicle.
                if (ordemServico.CdSituacaoOrdemServico > 0)
                {
                    if (ordemServico.SituacaoOrdemServico == null)
                        ordemServico.SituacaoOrdemServico = await this._dataServiceSituacaoOs.Get(ordemServico.CdSituacaoOrdemServico);
                    SelectedSituacaoOs = ordemServico.SituacaoOrdemServico;
                }
                else
                {
                    SelectedSituacaoOs = null;
                }

                // DoExibeAdicaoProduto parks the discount in ValorDescontoString before navigating
                // away. Here it is converted back and cleared, so it is applied only once. A
                // string that fails to convert throws, and the catch below then ends setup at that
                // point.
                if (ordemServico.ItemOSList.Count > 0)
                {
                    if (!string.IsNullOrWhiteSpace(ordemServico.ValorDescontoString))
                    {
                        ordemServico.ValorDesconto = Convert.ToDecimal(ordemServico.ValorDescontoString);
                        ordemServico.ValorDescontoString = null;
                    }

                    ItemOrdemServicoList = ordemServico.ItemOSList;
                }
                else
                {
                    // The passed collection becomes both the bound list and the order's
                    // ItemOSList. Edits made through either one therefore reach the same instance,
                    // which Salvar later iterates.
                    ItemOrdemServicoList = itensOrdemServico;
                    ordemServico.ItemOSList = ItemOrdemServicoList;

                    if (!string.IsNullOrWhiteSpace(ordemServico.ValorDescontoString))
                    {
                        ordemServico.ValorDesconto = Convert.ToDecimal(ordemServico.ValorDescontoString);
                        ordemServico.ValorDescontoString = null;
                    }
                }

                // Details use the same fallback rule as items, sharing one instance between the
                // screen and the order.
                if (ordemServico.ItemDetalheOSList.Count > 0)
                {
                    ItemDetalheOrdemServicoList = ordemServico.ItemDetalheOSList;
                }
                else
                {
                    ItemDetalheOrdemServicoList = itensDetalhesOrdemServico;
                    ordemServico.ItemDetalheOSList = itensDetalhesOrdemServico;
                }

                // Images follow the same rule, although Salvar writes only items and details.
                if (ordemServico.ImagemOSList.Count > 0)
                {
                    ImagemOrdemServicoList = ordemServico.ImagemOSList;
                }
                else
                {
                    ImagemOrdemServicoList = imagensOrdemServico;
                    ordemServico.ImagemOSList = imagensOrdemServico;
                }

                // ModoPesquisa is set just before leaving for a lookup screen. On return, an order
                // with any items or details is saved without synchronising, so the work done so
                // far is stored.
                if (ordemServico.ItemOSList.Count > 0 || ordemServico.ItemDetalheOSList.Count > 0)
                {
                    if (ordemServico.ModoPesquisa) {
                        await Salvar();  
                    }
                }

                // ExibeVeiculo is the inverse of the global flag, matching the vehicle rule that
                // Validate adds only when SemVeiculoOs is false.
                this.ExibeVeiculo = !Global.SemVeiculoOs;

                // The handler is removed before it is added, so calling Inicio again on the same
                // order object leaves exactly one subscription.
                OrdemServico.PropertyChanged -= OrdemServico_PropertyChanged;
                OrdemServico.PropertyChanged += OrdemServico_PropertyChanged;
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Sends changes of the discount, surcharge value and surcharge percentage to their
        /// validators. Those validators assign corrected values back to the order, which raises
        /// this event again and re-runs the check on the corrected value.
        /// </summary>
        private void OrdemServico_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(OrdemServico.ValorDesconto))
            {
                ValidaDesconto();
            }
            if (e.PropertyName == nameof(OrdemServico.ValorAcrescimo))
            {
                ValidaAcrescimo();
            }
            if (e.PropertyName == nameof(OrdemServico.PercentualAcrescimo))
            {
                ValidaPercAcrescimo();
            }
        }

        /// <summary>
        /// Returns true only when the user confirms with "Sim". The caller uses the answer to
        /// decide whether leaving is allowed.
        /// </summary>
        public override async Task<bool> PermiteSair()
        {
            var isOk = await _userDialogs.ConfirmAsync(new ConfirmConfig()
            {
                CancelText = "Não",
                OkText = "Sim",
                Message = "Quaisquer alterações não salvas serão perdidas.",
                Title = "Deseja sair da O.S.?"
            });
            return isOk;
        }

        /// <summary>
        /// Shows a two-button alert and passes VoltarParaLista as its callback.
        /// </summary>
        public override void VoltarPressionado()
        {
            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", "Deseja voltar para a lista de O.S.?", "Sim", "Não", VoltarParaLista);
        }

        /// <summary>
        /// The maximum general discount is the seller's percentage limit applied to ValorProdutos,
        /// minus the discounts already given on items. Example: products 200, limit 10% gives 20;
        /// with item discounts of 5 the maximum is 15. A discount of 18 triggers the alert and is
        /// set to 15.00.
        /// </summary>
        private bool ValidaDesconto()
        {
            var descontoMaximo = (OrdemServico.ValorProdutos * (Global.Vendedor.LimiteDesconto / 100m)) - OrdemServico.ItemOSList.Sum(s => s.ValorDesconto);
            if (descontoMaximo < OrdemServico.ValorDesconto)
            {
                var mensagem = string.Format("O funcionário atual não tem permissão para dar desconto superior ao limite máximo. Limite: {0}%", Global.Vendedor.LimiteDesconto);
                _dialogService.Alert(mensagem, "Desconto geral superior ao limite máximo", "Ok", null);

                // Rounding toward zero to two places keeps a positive cap from rounding upward.
                // For example, 15.678 becomes 15.67, so the reassigned value passes when the
                // handler re-checks it.
                OrdemServico.ValorDesconto = Math.Round(descontoMaximo, 2, MidpointRounding.ToZero);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Only positive surcharges are checked. With no items, or with a value above 10000, the
        /// surcharge is reset to 0 rather than clamped. That reset fires the handler again, which
        /// now passes because the value is no longer above zero.
        /// </summary>
        private bool ValidaAcrescimo()
        {
            if (OrdemServico.ValorAcrescimo > 0)
            {
                if (OrdemServico.ItemOSList == null || OrdemServico.ItemOSList.Count == 0)
                {
                    OrdemServico.ValorAcrescimo = 0;
                    _dialogService.Alert("Para inserir o acréscimo é necessário ter algum item na O.S.", "Acréscimo inválido", "Ok", null);
                    return false;
                }

                if (OrdemServico.ValorAcrescimo > 10000)
                {
                    OrdemServico.ValorAcrescimo = 0;
                    _dialogService.Alert("O valor do acréscimo não pode ser superior a R$10.000,00", "Acréscimo inválido", "Ok", null);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The percentage surcharge has only the no-items rule; unlike the value surcharge, it has
        /// no upper bound here.
        /// </summary>
        private bool ValidaPercAcrescimo()
        {
            if (OrdemServico.PercentualAcrescimo > 0)
            {
                if (OrdemServico.ItemOSList == null || OrdemServico.ItemOSList.Count == 0)
                {
                    OrdemServico.PercentualAcrescimo = 0;
                    _dialogService.Alert("Para inserir o percentual de acréscimo é necessário ter algum item na O.S.", "Perc. Acréscimo inválido", "Ok", null);
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Executa validações nos campos obrigatórios
        /// </summary>
        private bool Validate(bool validarDesconto = true)
        {
            // Each rule is keyed by an order property, but its check reads the Selected* fields.
            // The selection is what counts, because Salvar copies it onto the order only
            // afterwards.
            var helper = new ValidationHelper();
            helper.AddRule(() => OrdemServico.Pessoa, () => RuleResult.Assert(SelectedPessoa != null, "Pessoa é obrigatório."));
            if (!Global.SemVeiculoOs)
            {
                helper.AddRule(() => OrdemServico.Veiculo, () => RuleResult.Assert(SelectedVeiculo != null, "Veículo é obrigatório."));
            }
            helper.AddRule(() => OrdemServico.SituacaoOrdemServico, () => RuleResult.Assert(SelectedSituacaoOs != null, "Situação é obrigatória."));
            // DoExibeAdicaoProduto passes false, so a negative total does not stop the user from
            // opening the product screen to fix the order.
            if (validarDesconto)
            {
                helper.AddRule("ValorDesconto", () => RuleResult.Assert(OrdemServico.ValorOrdemServico >= 0, "O.S. com valor negativo, verifique o desconto."));
            }

            var result = helper.ValidateAll();
            // The dictionary of failed rules drives the field error display; an empty result
            // leaves Errors empty and IsValid true.
            Errors = result.AsObservableDictionary();

            return result.IsValid;
        }

        /// <summary>
        /// An order needs at least one item or one detail. For example, zero items with one detail
        /// passes this check, and no items with no details is refused.
        /// </summary>
        private bool ValidaOrdemServico()
        {
            if (_ordemServico.ItemOSList == null || _ordemServico.ItemOSList.Count == 0)
            {
                if (_ordemServico.ItemDetalheOSList == null || _ordemServico.ItemDetalheOSList.Count == 0)
                {
                    _dialogService.Alert("Não é possível salvar sem itens ou detalhes dos serviços.", "Não permitido", "Ok", null);
                    return false;
                }
            }
                

            // A null item list is allowed when details exist, so the zero-quantity check runs only
            // when the list is present.
            if(_ordemServico.ItemOSList != null)
            {
                if (_ordemServico.ItemOSList.Any(a => a.Quantidade == 0))
                {
                    _dialogService.Alert("Não é possível salvar contendo itens com 0 de quantidade, remova-os ou ajuste a quantidade.", "Não permitido", "Ok", null);
                    return false;
                }
            }

            if (_ordemServico.ValorOrdemServico < 0)
            {
                _dialogService.Alert("Não é possível salvar contendo valor negativo, verifique o desconto.", "Não permitido", "Ok", null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies customer and pricing rules that can block saving or adding products. It returns
        /// false on the first blocking case and may change item prices before returning.
        /// </summary>
        private bool ValidacoesEspecificas()
        {
            if (SelectedPessoa != null)
            {
                // A blocked customer stops the operation. The warning type shows the customer's
                // Observacao only once per order, because ObsClienteJaInformada is set right after
                // the alert.
                if (SelectedPessoa.TipoVenda == (int)GardaRen.Core.Models.Enums.PessoaTipoVenda.Bloqueada)
                {
                    _dialogService.Alert("A venda para esse cliente está bloqueada.", "Não permitido", "Ok", null);
                    return false;

                }
                else if (SelectedPessoa.TipoVenda == (int)GardaRen.Core.Models.Enums.PessoaTipoVenda.PermiteMasMostraMensagem &&
                    !string.IsNullOrWhiteSpace(SelectedPessoa.Observacao) && !OrdemServico.ObsClienteJaInformada)
                {
                    _dialogService.Alert(SelectedPessoa.Observacao, "Cliente com observação", "Ok", null);
                    OrdemServico.ObsClienteJaInformada = true;
                }
            }

            if (ItemOrdemServicoList != null)
            {
                List<ItemOrdemServico> itensParaAjuste = null;
                // Quantidade % 1 is the fractional part. For example, 2.5 gives 0.5 and is flagged
                // when the product's unit does not allow fractions, while 3 gives 0 and passes.
                var quantidadeFracionada = ItemOrdemServicoList.Where(w => (w.Quantidade % 1) != 0 && !w.Produto.FracionaUnidade).ToList();
                if (quantidadeFracionada.Count > 0)
                {
                    itensParaAjuste = quantidadeFracionada;
                }

                if (itensParaAjuste != null)
                {
                    // Lists each offending product as its code and unit symbol, so the user can
                    // find the lines to fix.
                    _dialogService.Alert("Alguns itens estão com quantidade fracionadas em unidades que não permitem, verifique.\n" +
                        "Código(s) do(s) produto(s): " + string.Join(", ", itensParaAjuste.Select(s => s.Produto.Codigo + " - " + s.Produto.SimboloUnidade)), "Não permitido", "Ok", null);
                    return false;
                }

                if (ItemOrdemServicoList.Any(a => a.Quantidade == 0))
                {
                    _dialogService.Alert("Verifique a quantidade dos itens, deve ser maior que zero.", "Quantidade inválida", "Ok", null);
                    return false;
                }


                // Regras de preço
                bool itensAjustados = false;
                // For special-price or promotion customers, the product's PrVendaOSDefinido is
                // overwritten with the non-zero special or promotion price. The reference price is
                // PrVendaOSDefinido when set, otherwise PrPraticado.
                foreach (var item in ItemOrdemServicoList)
                {
                    if (_ordemServico.Pessoa != null && _ordemServico.Pessoa.TipoVenda == (int)GardaRen.Core.Models.Enums.PessoaTipoVenda.PrecoEspecial
                        && item.Produto.PrEspecial != 0)
                    {
                        item.Produto.PrVendaOSDefinido = item.Produto.PrEspecial;
                    }
                    if(_ordemServico.Pessoa != null && _ordemServico.Pessoa.TipoVenda == (int)GardaRen.Core.Models.Enums.PessoaTipoVenda.ParticipaTablePromocao
                        && item.Produto.PrPromocao != 0)
                    {
                        item.Produto.PrVendaOSDefinido = item.Produto.PrPromocao;
                    }
                    var precoMaior = item.PrUnitario > (item.Produto.PrVendaOSDefinido ?? item.Produto.PrPraticado);
                    var precoMenor = item.PrUnitario < (item.Produto.PrVendaOSDefinido ?? item.Produto.PrPraticado);
                    // Example: reference 10 and PrUnitario 12 with BloqueiaPrecoMaior gives an
                    // item reset to 10, and the save is refused. A missing seller counts as no
                    // block, through the ?? false.
                    if (precoMaior && (Global.Vendedor?.BloqueiaPrecoMaior ?? false))
                    {
                        item.PrUnitario = item.Produto.PrVendaOSDefinido ?? item.Produto.PrPraticado;
                        itensAjustados = true;
                    }
                    if (precoMenor && (Global.Vendedor?.BloqueiaPrecoMenor ?? false))
                    {
                        item.PrUnitario = item.Produto.PrVendaOSDefinido ?? item.Produto.PrPraticado;
                        itensAjustados = true;
                    }
                }
                // The corrected prices stay on the items in memory. The user sees the adjusted
                // values after the alert, and the next attempt passes the price rules.
                if (itensAjustados)
                {
                    if (Global.Vendedor?.BloqueiaPrecoMaior ?? false)
                    {
                        _dialogService.Alert("Não é possível aplicar um preço unitário maior que o praticado. Um ou mais itens tiveram os seus preços ajustados, verifique.", "Não permitido", "OK", null);
                        return false;
                    }
                    if (Global.Vendedor?.BloqueiaPrecoMenor ?? false)
                    {
                        _dialogService.Alert("Não é possível aplicar um preço unitário menor que o praticado. Um ou mais itens tiveram os seus preços ajustados, verifique.", "Não permitido", "OK", null);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Runs as the confirmation callback of DoDelete. An order with internal code 0 was never
        /// stored, so it only navigates back to the list.
        /// </summary>
        private async void ExcluirOrdemServico(object obj)
        {
            if (_ordemServico.CdOrdemServicoInterno > 0)
            {
                _userDialogs.Loading("Aguarde, sincronizando!");

                // The stored copy is re-read, so the external code reflects any synchronisation
                // that happened after the screen opened.
                var ordem = await _dataService.Get(_ordemServico.CdOrdemServicoInterno);

                // An order with no external code was never sent, so its local rows are removed
                // outright. A sent order is instead flagged for deletion with the seller's code
                // and synchronised, so the other side learns of it.
                if (ordem.CdOrdemServicoExterno == 0)
                {
                    await DeletarOrdemServico(_ordemServico);
                }
                else
                {
                    ordem.Excluir = true;
                    ordem.CdFuncionarioExclusao = Global.CdVendedor;
                    await _dataService.Update(ordem);

                    // The call skips its own synchronisation when one is already running; the flag
                    // and seller code remain saved for the later run.
                    if (!_fetchDataService.Sincronizando)
                    {
                        await _fetchDataService.SincronizarTudo(_dataServiceFactory, null, _fileService);
                    }
                }

                _userDialogs.Loading().Hide();
            }

            await NavigationService.Navigate<OrdemServicoListViewModel, OrdemServico>(new OrdemServico(), null);
        }

        /// <summary>
        /// Items and details are deleted before the order itself, so no child row is left pointing
        /// at a removed order.
        /// </summary>
        private async Task DeletarOrdemServico(OrdemServico ordemServico)
        {
            foreach (var item in ordemServico.ItemOSList)
            {
                await _dataServiceItem.Delete(item);
            }

            foreach (var item in ordemServico.ItemDetalheOSList)
            {
                await _dataServiceItemDetalhe.Delete(item);
            }

            await _dataService.Delete(ordemServico);
        }

        /// <summary>
        /// Each return to the list passes a fresh empty order as the navigation parameter.
        /// </summary>
        private void VoltarParaLista(object obj)
        {
            NavigationService.Navigate<OrdemServicoListViewModel, OrdemServico>(new OrdemServico(), null);
        }

        /// <summary>
        /// The four checks run in order and stop at the first failure. Only a fully valid order is
        /// saved with synchronisation and followed by a return to the list.
        /// </summary>
        private async Task DoSave()
        {
            if (!Validate()) return;

            if (!ValidaOrdemServico()) return;

            if (!ValidacoesEspecificas()) return;

            if (!ValidaDesconto()) return;

            await Salvar(true);

            await NavigationService.Navigate<OrdemServicoListViewModel, OrdemServico>(new OrdemServico(), null);
        }

        /// <summary>
        /// Writes the order and its items and details to local storage. When sincronizar is true
        /// and no synchronisation is running, it then synchronises everything.
        /// </summary>
        private async Task Salvar(bool sincronizar = false)
        {
            if (Global.CdVendedor == 0)
            {
                this._dialogService.Alert("É necessário estar logado com um usuário diferente de 0.", "Vendedor inválido", "OK", null);
                return;
            }

            _userDialogs.Loading(sincronizar ? "Aguarde, sincronizando!" : "Aguarde, salvando!");

            // ordemTela is the same instance bound to the screen, so every default filled in below
            // is also visible to the view.
            var ordemTela = _ordemServico;
            if (ordemTela.DtOrdemServico == DateTime.MinValue)
            {
                ordemTela.DtOrdemServico = DateTime.Now;
            }
            // The selections are copied onto the order, and each code is taken from the selected
            // record's internal key. A null selection gives 0.
            ordemTela.Pessoa = SelectedPessoa;
            ordemTela.CdPessoa = ordemTela?.Pessoa?.CdPessoaInterno ?? 0;

            ordemTela.Veiculo = SelectedVeiculo;
            ordemTela.CdVeiculo = ordemTela?.Veiculo?.CdVeiculoInterno ?? 0;

            ordemTela.SituacaoOrdemServico = SelectedSituacaoOs;
            ordemTela.CdSituacaoOrdemServico = ordemTela?.SituacaoOrdemServico?.CdSituacaoOrdemServico ?? 0;

            if (ordemTela.CdEmpresa == 0)
            {
                // The company code comes from the configuration row with key 1; when that row is
                // missing the code stays 0.
                var config = await _dataServiceConfiguracao.Get(1);
                if (config != null)
                    ordemTela.CdEmpresa = config.CdEmpresa;
            }
            // The default payment condition is the one with the lowest external code. For example,
            // codes 3, 1 and 7 give 1.
            if (ordemTela.CdCondicaoPagamento == 0)
            {
                var condicoes = await _dataServiceCondicao.Get<CondicaoPagamento>();
                if (condicoes != null && condicoes.Count > 0)
                    ordemTela.CdCondicaoPagamento = condicoes.OrderBy(o => o.CdCondicaoPagamentoExterno)
                        .First().CdCondicaoPagamentoExterno;
            }
            if (ordemTela.CdVendedor == 0)
                ordemTela.CdVendedor = Global.CdVendedor;

            // The 20-character external id is generated only once, so later saves keep the same
            // identifier.
            if (string.IsNullOrEmpty(ordemTela.IdOrdemServicoExterno))
            {
                ordemTela.IdOrdemServicoExterno = Commons.RandomString(20);
            }

            // Items below read CdOrdemServicoInterno after this write, so the order is stored
            // before any of its children.
            if (ordemTela.CdOrdemServicoInterno == 0)
            {
                await _dataService.Insert(ordemTela);
            }
            else
            {
                // Compares the stored copy with the screen values and sets DadosAlterados when the
                // customer, status, vehicle, notes or mileage differ. Nothing here clears the
                // flag.
                var osAntiga = await _dataService.Get(g => g.CdOrdemServicoInterno == ordemTela.CdOrdemServicoInterno);
                if (osAntiga != null)
                {
                    if (osAntiga.CdPessoa != ordemTela.CdPessoa || osAntiga.CdSituacaoOrdemServico != ordemTela.CdSituacaoOrdemServico
                     || osAntiga.CdVeiculo != ordemTela.CdVeiculo || osAntiga.Observacao != ordemTela.Observacao
                     || osAntiga.Km != ordemTela.Km)
                    {
                        ordemTela.DadosAlterados = true;
                    }

                }
                await _dataService.Update(ordemTela);
            }

            // Each item is linked to the order by code and reference. New items are inserted, and
            // existing ones are compared field by field so DadosAlterados marks a changed price,
            // quantity, total or note.
            foreach (var item in ItemOrdemServicoList)
            {
                item.CdOrdemServico = ordemTela.CdOrdemServicoInterno;
                item.OrdemServico = ordemTela;

                if (item.CdItemOrdemServicoInterno == 0)
                {
                    await _dataServiceItem.Insert(item);
                }
                else 
                {
                    var itemAntigo = await _dataServiceItem.Get(g => g.CdItemOrdemServicoInterno == item.CdItemOrdemServicoInterno);
                    if (itemAntigo != null)
                    {
                        if (itemAntigo.PrUnitario != item.PrUnitario || itemAntigo.Quantidade != item.Quantidade 
                            || itemAntigo.ValorTotal != item.ValorTotal || itemAntigo.Observacao != item.Observacao)
                        {
                            item.DadosAlterados = true;
                        }
                    }

                    await _dataServiceItem.Update(item);
                }
            }

            // Details are linked and written the same way, but without any change tracking.
            foreach (var item in ItemDetalheOrdemServicoList)
            {
                item.CdOrdemServico = ordemTela.CdOrdemServicoInterno;
                item.OrdemServico = ordemTela;

                if (item.CdItemDetalheOrdemServicoInterno == 0)
                {
                    await _dataServiceItemDetalhe.Insert(item);
                }
                else
                {
                    await _dataServiceItemDetalhe.Update(item);
                }
            }

            if (sincronizar && !_fetchDataService.Sincronizando)
            {
                await _fetchDataService.SincronizarTudo(_dataServiceFactory, null, _fileService);
            }

            // The loading indicator shown at the start is hidden only when the method reaches this
            // line.
            _userDialogs.Loading().Hide();
        }

        /// <summary>
        /// An order whose status is marked Emitida cannot be deleted. Otherwise the confirmation
        /// alert calls ExcluirOrdemServico as its callback.
        /// </summary>
        private void DoDelete()
        {
            if (this.OrdemServico == null || this.OrdemServico?.SituacaoOrdemServico?.Emitida == true)
            {
                _dialogService.Alert("Não é possível deletar uma ordem de serviço finalizada.", "Não permitido", "OK", null);
                return;
            }

            _dialogService.Alert("A ação não poderá ser cancelada.", "Deseja excluir a O.S.?", "Sim", "Não", this.ExcluirOrdemServico);
        }

        /// <summary>
        /// Setting e.Handled to true tells the caller the tap was refused for a missing or emitted
        /// order. When allowed, ModoPesquisa marks the order so Inicio saves it on return, and a
        /// Pedido wrapper carries the order to the customer list.
        /// </summary>
        public void DoExibeAdicaoPessoa(EventArgs e)
        {
            if (this.OrdemServico == null || this.OrdemServico?.SituacaoOrdemServico?.Emitida == true)
            {
                e.Handled = true;
                return;
            }

            e.Handled = false;

            OrdemServico.ModoPesquisa = true;
            var param = new Pedido() { ModoPesquisaOrdemServico = true, OrdemServico = OrdemServico };
            NavigationService.Navigate<PessoaListViewModel, Pedido>(param, null);
        }

        /// <summary>
        /// Same guard and search-mode flag as the customer picker; the order itself is the
        /// navigation parameter.
        /// </summary>
        public void DoExibeAdicaoVeiculo(EventArgs e)
        {
            if (this.OrdemServico == null || this.OrdemServico?.SituacaoOrdemServico?.Emitida == true)
            {
                e.Handled = true;
                return;
            }

            e.Handled = false;

            OrdemServico.ModoPesquisa = true;
            NavigationService.Navigate<VeiculoListViewModel, OrdemServico>(OrdemServico, null);
        }

        /// <summary>
        /// Same guard and search-mode flag, opening the status list with the order as parameter.
        /// </summary>
        public void DoExibeSelecaoSituacaoOs(EventArgs e)
        {
            if (this.OrdemServico == null || this.OrdemServico?.SituacaoOrdemServico?.Emitida == true)
            {
                e.Handled = true;
                return;
            }

            e.Handled = false;

            OrdemServico.ModoPesquisa = true;
            NavigationService.Navigate<OrdemServicoSituacaoListViewModel, OrdemServico>(OrdemServico, null);
        }

        /// <summary>
        /// Before opening the product list, the customer and selection rules must pass with the
        /// discount check off. The current discount is then stored as text, which Inicio converts
        /// back on return.
        /// </summary>
        public async Task DoExibeAdicaoProduto()
        {
            if (this.OrdemServico != null && this.OrdemServico?.SituacaoOrdemServico?.Emitida == true)
            {
                _dialogService.Alert("Não é possível adicionar itens a uma ordem de serviço finalizada.", "Não permitido", "OK", null);
                return;
            }

            if (!Validate(false))
            {
                return;
            }

            if (!ValidacoesEspecificas()) return;

            OrdemServico.ModoPesquisa = true;
            // ToString and the Convert.ToDecimal in Inicio both use the current culture, so the
            // value round-trips within one culture.
            OrdemServico.ValorDescontoString = OrdemServico.ValorDesconto.ToString();

            await NavigationService.Navigate<ProdutoListaAdicaoOrdemServicoViewModel, OrdemServico>(OrdemServico, null);
        }

        /// <summary>
        /// Each read of the property builds a new command that wraps the async DoSave.
        /// </summary>
        public MvxCommand Save
        {
            get
            {
                return new MvxCommand(
                    async () =>
                    {
                        await DoSave();
                    });
            }
        }

        /// <summary>
        /// Each read builds a new command that runs DoDelete.
        /// </summary>
        public MvxCommand Delete
        {
            get
            {
                return new MvxCommand(this.DoDelete);
            }
        }

        /// <summary>
        /// The view passes its event arguments into the command, so DoExibeAdicaoPessoa can set
        /// e.Handled.
        /// </summary>
        public IMvxCommand ExibeAdicaoPessoa
        {
            get
            {
                return new MvxCommand<EventArgs>(this.DoExibeAdicaoPessoa);
            }
        }

        /// <summary>
        /// The vehicle picker passes its event arguments into DoExibeAdicaoVeiculo in the same way.
        /// </summary>
        public IMvxCommand ExibeSelecaoVeiculo
        {
            get
            {
                return new MvxCommand<EventArgs>(this.DoExibeAdicaoVeiculo);
            }
        }

        /// <summary>
        /// Each read builds a new command that awaits DoExibeAdicaoProduto.
        /// </summary>
        public IMvxCommand ExibeAdicaoProduto
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    await DoExibeAdicaoProduto();
                });
            }
        }

        /// <summary>
        /// The status picker passes its event arguments into DoExibeSelecaoSituacaoOs in the same
        /// way.
        /// </summary>
        public IMvxCommand ExibeSelecaoSituacaoOs
        {
            get
            {
                return new MvxCommand<EventArgs>(this.DoExibeSelecaoSituacaoOs);
            }
        }
    }
}
