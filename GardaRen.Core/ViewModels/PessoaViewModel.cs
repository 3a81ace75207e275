/*
 * Drives the screen that creates or edits a person record (Pessoa) and sends the user on to
 * whichever screen opened it. Prepare receives the record plus mode flags that say where it came
 * from (visit, vehicle, order search or plain list), keeps those flags in fields, and loads the
 * linked city and group. The radio and category selections are copied onto the record as they
 * change. Salvar first validates and checks for duplicate CPF or CNPJ. It then runs the permission
 * checks, inserts or updates, and uses the stored mode flags to pick the next screen; the back
 * button uses the same flags.
 */
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmValidation;
using GardaRen.Core.Database;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace GardaRen.Core.ViewModels
{
    public class PessoaViewModel : BaseViewModel<Models.Pessoa>
    {
        /// <summary>
        /// Alert callbacks in this class receive one object argument, and that argument is
        /// forwarded as-is to SalvarPessoa or VoltarParaLista.
        /// </summary>
        IDialogService _dialogService;
        private IUserDialogs _userDialogs;
        private readonly IDataService<Models.Pessoa> _dataService;
        private readonly IDataService<Models.Cidade> _dataServiceCidade;
        private readonly IDataService<Models.GrupoPessoa> _dataServiceGrupoPessoa;
        private readonly IDataService<Models.Configuracao> _dataServiceConfiguracao;

        /// <summary>
        /// Set by Prepare from the incoming record. Together with the three flags below it decides
        /// where SalvarPessoa and VoltarParaLista navigate.
        /// </summary>
        private bool _modoPesquisa;
        private bool _modoPesquisaVisita;
        private bool _modoPesquisaNfe;
        private bool _modoPesquisaVeiculo;
        /// <summary>
        /// Taken from pessoa.Pedido in Prepare and null when Prepare gets no record. The vehicle
        /// and order-search branches of SalvarPessoa dereference it.
        /// </summary>
        private Models.Pedido _pedido;
        /// <summary>
        /// Handed back to the person list as CdCidadePesquisaPessoa whenever this screen returns
        /// there.
        /// </summary>
        private int _cdCidadePesquisa = 0;

        /// <summary>
        /// The three categories the picker offers. Prepare maps the record's CategoriaEmpresa onto
        /// one of these by Valor, so the stored value is expected to be 1, 2 or 3.
        /// </summary>
        private List<CategoriaEmpresa> _itemsCatEmp = new List<CategoriaEmpresa>
        {
            new CategoriaEmpresa(1,"1 - Empresa do Simples Nacional"),
            new CategoriaEmpresa(2,"2 - Empresa do Geral"),
            new CategoriaEmpresa(3,"3 - Consumidor Final")
        };

        /// <summary>
        /// Copies the visit and NFe flags onto the record before opening the city list, so they
        /// travel with the object; Prepare reads them back when the record returns here.
        /// </summary>
        public void ExibeAdicaoCidade()
        {
            Pessoa.ModoPesquisaVisitaCidade = _modoPesquisaVisita;
            Pessoa.ModoPesquisaNfe = _modoPesquisaNfe;
            NavigationService.Navigate<CidadeListViewModel, Models.Pessoa>(Pessoa);
        }
        public void ExibeAdicaoGrupoPessoa()
        {
            NavigationService.Navigate<GrupoPessoaListViewModel, Models.Pessoa>(Pessoa);
        }

        private CategoriaEmpresa _selectedItemCatEmpresa;
        public CategoriaEmpresa SelectedItemCatEmpresa
        {
            // With nothing selected yet, the getter reports category 1. SalvarPessoa reads Valor
            // from this getter, so a save before any selection stores 1.
            get { return _selectedItemCatEmpresa ?? _itemsCatEmp.FirstOrDefault(f => f.Valor == 1); }
            set
            {
                _selectedItemCatEmpresa = value;
                RaisePropertyChanged(() => SelectedItemCatEmpresa);
                // Requires a non-null value, because Valor is read straight away. A null here
                // throws after the change notification has been raised.
                Pessoa.CategoriaEmpresa = _selectedItemCatEmpresa.Valor;
            }
        }

        private bool _exibirGrupoPessoa;
        public bool ExibirGrupoPessoa
        {
            get { return _exibirGrupoPessoa; }
            set { this.RaiseAndSetIfChanged(ref _exibirGrupoPessoa, value); }
        }

        public List<CategoriaEmpresa> ItemsCatEmp
        {
            get { return _itemsCatEmp; }
            set
            {
                _itemsCatEmp = value;
                RaisePropertyChanged(() => ItemsCatEmp);
            }
        }

        /// <summary>
        /// Radio options whose Value is stored in Pessoa.TipoPessoa: 0 Física, 1 Jurídica, 2
        /// Estrangeira. The CPF and CNPJ rules in Validate and DoSalvar only cover 0 and 1.
        /// </summary>
        private ObservableCollection<Helpers.ItemRadio> _items = new ObservableCollection<Helpers.ItemRadio>
        {
            new Helpers.ItemRadio(0, "Física"),
            new Helpers.ItemRadio(1, "Jurídica"),
            new Helpers.ItemRadio(2, "Estrangeira")
        };
        public ObservableCollection<Helpers.ItemRadio> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }
        private Helpers.ItemRadio _selectedItem;
        public Helpers.ItemRadio SelectedItem
        {
            // Falls back to a fresh Física item, so readers such as SalvarPessoa never see null.
            get { return _selectedItem ?? new Helpers.ItemRadio(0, "Física"); }
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
                // A null value is stored as TipoPessoa 0 because of the same fallback.
                Pessoa.TipoPessoa = (int)(_selectedItem ?? new Helpers.ItemRadio(0, "Física")).Value;
            }
        }

        /// <summary>
        /// Each data service is created once here through the factory, one per model type used by
        /// this screen.
        /// </summary>
        public PessoaViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService,
            IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dialogService = dialogService;
            _dataService = dataServiceFactory.CreateFactory<Models.Pessoa>();
            _dataServiceCidade = dataServiceFactory.CreateFactory<Models.Cidade>();
            _dataServiceGrupoPessoa = dataServiceFactory.CreateFactory<Models.GrupoPessoa>();
            _dataServiceConfiguracao = dataServiceFactory.CreateFactory<Models.Configuracao>();
            _userDialogs = userDialogs;
        }

        public string DescricaoCidade
        {
            get { return _descricaoCidade; }
            set
            {
                _descricaoCidade = value;
                RaisePropertyChanged(() => DescricaoCidade);
            }
        }

        public string DescricaoGrupoPessoa
        {
            get { return _descricaoGrupoPessoa; }
            set
            {
                _descricaoGrupoPessoa = value;
                RaisePropertyChanged(() => DescricaoGrupoPessoa);
            }
        }

        /// <summary>
        /// Runs as async void, so the caller does not wait for the city, group and configuration
        /// loads. The early returns on an invalid seller leave the method before base.Prepare and
        /// the notifications at the end, and any exception in the try block is swallowed at the
        /// same point.
        /// </summary>
        public override async void Prepare(Models.Pessoa pessoa)
        {
            try
            {
                // Only an existing record can carry an order. A new person always starts with no
                // order and all mode flags false.
                _pedido = pessoa == null ? null : pessoa.Pedido;
                if (pessoa == null)
                {
                    Pessoa = new Models.Pessoa();

                    if (Global.CdVendedor == 0)
                    {
                        // Creating a person requires a logged-in seller code other than 0. The
                        // alert's callback sends the user back to the person list with an empty
                        // order.
                        _dialogService.Alert("É necessário estar logado com um usuário diferente de 0.", "Vendedor inválido", "OK", null
                                             , new Action<object>(async o => await NavigationService.Navigate<PessoaListViewModel, Models.Pedido>(new Models.Pedido())));

                        return;
                    }
                }
                else
                {
                    _cdCidadePesquisa = pessoa.CdCidadePesquisa;
                    _modoPesquisaNfe = pessoa.ModoPesquisaNfe;
                    _modoPesquisa = pessoa.ModoPesquisa;
                    // Either visit flag puts the screen in visit mode. ModoPesquisaVisitaCidade is
                    // the flag ExibeAdicaoCidade sets before the city list round trip.
                    _modoPesquisaVisita = pessoa.ModoPesquisaVisita || pessoa.ModoPesquisaVisitaCidade;
                    _modoPesquisaVeiculo = pessoa.ModoPesquisaVeiculo;
                    // Clears the visit flag on the incoming object after it has been captured in
                    // the field.
                    pessoa.ModoPesquisaVisita = false;
                    // Existing records may be opened with seller 0. Only a record not yet stored
                    // (CdPessoaInterno 0) is refused.
                    if (pessoa.CdPessoaInterno == 0 && Global.CdVendedor == 0)
                    {
                        _dialogService.Alert("É necessário estar logado com um usuário diferente de 0.", "Vendedor inválido", "OK", null
                                            , new Action<object>(async o => await NavigationService.Navigate<PessoaListViewModel, Models.Pedido>(new Models.Pedido())));
                        return;
                    }

                    Pessoa = pessoa;

                    // Codes of 0 or less mean no link, so the navigation objects are loaded only
                    // for positive codes.
                    if (pessoa.CdCidade > 0)
                    {
                        Pessoa.Cidade = await _dataServiceCidade.Get(pessoa.CdCidade);
                    }

                    if (pessoa.CdGrupoPessoa > 0)
                    {
                        Pessoa.GrupoPessoa = await _dataServiceGrupoPessoa.Get(pessoa.CdGrupoPessoa);
                    }
                }


                // Defaults for records not yet stored: today's date, the current seller and
                // TipoVenda 3. A category of 0 becomes 1, and any other value is kept.
                if (Pessoa.CdPessoaInterno == 0)
                {
                    Pessoa.DataCadastro = DateTime.Today;
                    Pessoa.CdVendedor = Global.CdVendedor;
                    Pessoa.TipoVenda = 3;
                    Pessoa.CategoriaEmpresa = (Pessoa.CategoriaEmpresa == 0 ? 1 : Pessoa.CategoriaEmpresa);
                }

                // Rebuilds the radio selection from the stored TipoPessoa, and the setter writes
                // that value straight back. The empty description does not affect the stored
                // value.
                SelectedItem = new ItemRadio(Pessoa.TipoPessoa, "");
                // Matches by Valor, the int code, not through CategoriaEmpresa.Equals. A stored
                // value outside 1–3 yields null here, which the setter cannot accept.
                SelectedItemCatEmpresa = ItemsCatEmp.FirstOrDefault(f => f.Valor.Equals(Pessoa.CategoriaEmpresa));

                // The group field is shown only when at least one GrupoPessoa row has a non-zero
                // external code. For example, if all rows have CdGrupoPessoaExterno 0, the list is
                // empty and ExibirGrupoPessoa is false.
                var groupList = (await _dataService.Query<Models.GrupoPessoa>("SELECT DISTINCT CdGrupoPessoaExterno FROM GrupoPessoa WHERE CdGrupoPessoaExterno <> 0")).ToList();
                ExibirGrupoPessoa = groupList.Count > 0;
            }
            catch (Exception)
            {
                //ignora ex
            }
            // Re-raised after the async loads so bindings read the selections set above, even when
            // the try block exited early on an exception.
            RaisePropertyChanged(() => Items);
            RaisePropertyChanged(() => SelectedItem);
            RaisePropertyChanged(() => ItemsCatEmp);
            RaisePropertyChanged(() => SelectedItemCatEmpresa);
            base.Prepare(pessoa);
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

        private Models.Pessoa _pessoa;
        public Models.Pessoa Pessoa
        {
            get { return _pessoa; }
            set { this.RaiseAndSetIfChanged(ref _pessoa, value); }
        }

        /// <summary>
        /// Filled by Validate with the validation result turned into a dictionary; replacing the
        /// whole dictionary raises one notification for the binding.
        /// </summary>
        private ObservableDictionary<string, string> _errors;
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
        /// Each read builds a new command around DoSalvar.
        /// </summary>
        public MvxCommand Salvar
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    await this.DoSalvar();
                });
            }
        }

        /// <summary>
        /// Order of checks: field validation, then the block on the record with CdPessoaExterno 1,
        /// then the duplicate-document check for the active person type, then SalvarPessoa.
        /// </summary>
        private async Task DoSalvar()
        {
            if (!await Validate())
                return;

            if (Pessoa.CdPessoaExterno == 1)
            {
                _dialogService.Alert("Não é permitido alterar o cadastro de 'Consumidor'.", "Não permitido", "OK");
                return;
            }

            if (Pessoa.TipoPessoa == 1 && (!String.IsNullOrWhiteSpace(Pessoa.Cnpj)))
            {
                // Looks for other records (different CdPessoaInterno) with the same CNPJ. On a
                // match the saved record's names are listed and SalvarPessoa is passed as the
                // alert's callback instead of being called directly.
                var pessoaExists = await _dataService.Get<Models.Pessoa>(g => g.Cnpj == Pessoa.Cnpj && g.CdPessoaInterno != Pessoa.CdPessoaInterno, useLike: true);

                if (pessoaExists != null && pessoaExists.Count > 0)
                {
                    string names = String.Join("\n", pessoaExists.Select(s => s.Nome));
                    _dialogService.Alert($"Já existe(m) outro(s) registro(s) com esse CNPJ.\n{names}", "CNPJ repetido, deseja salvar assim mesmo?", "Sim", "Não"
                        , new Action<object>(async obj => { await SalvarPessoa(obj); }));
                }
                else
                {
                    await SalvarPessoa(null);
                }
            }
            else if (Pessoa.TipoPessoa == 0 && (!String.IsNullOrWhiteSpace(Pessoa.Cpf)))
            {
                var pessoaExists = await _dataService.Get<Models.Pessoa>(g => g.Cpf == Pessoa.Cpf && g.CdPessoaInterno != Pessoa.CdPessoaInterno, useLike: true);

                if (pessoaExists != null && pessoaExists.Count > 0)
                {
                    string names = String.Join("\n", pessoaExists.Select(s => s.Nome));
                    _dialogService.Alert($"Já existe(m) outro(s) registro(s) com esse CPF.\n{names}", "CPF repetido, deseja salvar assim mesmo?", "Sim", "Não"
                        , new Action<object>(async obj => { await SalvarPessoa(obj); }));
                }
                else
                {
                    await SalvarPessoa(null);
                }
            }
            else
            {
                await SalvarPessoa(null);
            }
        }

        /// <summary>
        /// Rechecks the seller here too, because this method is also reached from the
        /// duplicate-document alert.
        /// </summary>
        private async Task SalvarPessoa(object obj)
        {
            if (Global.CdVendedor == 0)
            {
                _dialogService.Alert("É necessário estar logado com um usuário diferente de 0.", "Vendedor inválido", "OK");
                return;
            }

            // The edit lock applies only to stored records. When the seller may still create
            // records, the message appends the hint that a new person can be created.
            if (_pessoa.CdPessoaInterno != 0 && Global.Vendedor.BloqueiaEdicaoPessoa)
            {
                var confCddastro = !Global.Vendedor.BloqueiaCadastroPessoa ? ", você pode criar uma pessoa nova se desejar" : "";
                _dialogService.Alert($"Você não tem permissao de editar cadastros existentes{confCddastro}.", "Vendedor sem permissão", "OK");
                return;
            }

            // Copies the current selections onto the record and marks it as changed locally:
            // unsynchronized, flagged as a client, with the seller's region or 0 when there is no
            // seller.
            _pessoa.TipoPessoa = SelectedItem != null ? (int)SelectedItem.Value : 0;
            _pessoa.CategoriaEmpresa = SelectedItemCatEmpresa.Valor;
            _pessoa.DhAlteracaoInterna = DateTime.Now;
            _pessoa.Sincronizado = false;
            _pessoa.Cliente = true;
            _pessoa.CdRegiao = Global.Vendedor?.CdRegiao ?? 0;

            if (Global.ExibeOrdemCompra)
            {
                _pessoa.Fornecedor = true;
            }

            // Insert or update is chosen by CdPessoaInterno: 0 means not yet stored.
            if (_pessoa.CdPessoaInterno == 0)
            {
                await _dataService.Insert(_pessoa);
            }
            else
            {
                await _dataService.Update(_pessoa);
            }

            // Loads a person-list view model through the loader before navigating; the returned
            // instance is not kept.
            Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(MvxViewModelRequest<PessoaListViewModel>.GetDefaultRequest(), null);
            // Precedence is visit, then vehicle, then order search, then the person list. For
            // example, with both _modoPesquisaVisita and _modoPesquisa true, the user goes to the
            // visit. CdPessoaInterno is read after the Insert or Update above.
            if (_modoPesquisaVisita)
            {
                _pessoa.Visita.CdPessoa = _pessoa.CdPessoaInterno;
                await NavigationService.Navigate<VisitaViewModel, Models.Visita>(_pessoa.Visita);
            }
            else if (_modoPesquisaVeiculo)
            {
                _pedido.Veiculo.CdPessoaInterno = _pessoa.CdPessoaInterno;
                _pedido.Veiculo.Usuario = _pessoa.Nome;
                await NavigationService.Navigate<VeiculoViewModel, Models.Veiculo>(_pedido.Veiculo);
            }
            else if (_modoPesquisa)
            {
                _pedido.Pessoa = _pessoa;
                _pedido.CdPessoa = _pessoa.CdPessoaInterno;

                // Web orders pick the pager by the order's NFe flag; every other order type uses
                // the general pager.
                if (Global.TipoPedido == TipoPedido.Web)
                {
                    if (_pedido.ModoPesquisaNfe)
                        await NavigationService.Navigate<PedidoPagerNfeViewModel, Models.Pedido>(_pedido);
                    else
                        await NavigationService.Navigate<PedidoPagerPdvViewModel, Models.Pedido>(_pedido);
                }
                else
                {
                    await NavigationService.Navigate<PedidoPagerViewModel, Models.Pedido>(_pedido);
                }

            }
            else
            {
                await NavigationService.Navigate<PessoaListViewModel, Models.Pedido>(new Models.Pedido() { CdCidadePesquisaPessoa = _cdCidadePesquisa });
            }
        }

        /// <summary>
        /// Rules are registered first and run together by ValidateAll. Queries whose results a rule
        /// needs, such as the duplicate-name lookup, are awaited before the rule that captures
        /// them.
        /// </summary>
        private async Task<bool> Validate()
        {
            var validator = new ValidationHelper();

            validator.AddRequiredRule(() => Pessoa.Nome, "Nome é obrigatório.");
            validator.AddRule(() => Pessoa.Nome, () => RuleResult.Assert((Pessoa.Nome ?? String.Empty).Length <= 100, "Nome não pode ultrapassar 100 caracteres."));

            var pessoaListAux = await _dataService.Get<Models.Pessoa>(g => g.Nome == Pessoa.Nome && g.CdPessoaInterno != Pessoa.CdPessoaInterno, useLike: true);
            // Other records with the same name (different CdPessoaInterno) make the name invalid.
            // Unlike a repeated CPF or CNPJ, there is no confirmation here to save anyway.
            validator.AddRule(() => Pessoa.Nome, () => RuleResult.Assert((pessoaListAux == null || pessoaListAux.Count == 0), "Não é permitido cadastrar clientes com nome repetido."));

            validator.AddRule(() => Pessoa.Cidade, () => RuleResult.Assert(Pessoa.Cidade != null, "Cidade é obrigatória."));


            // Only the first configuration row is read. With no rows, the stricter address and
            // document rules below are skipped.
            var configList = await _dataServiceConfiguracao.Get();
            if (configList.Count > 0 && configList.FirstOrDefault().ControlaDadosPessoa)
            {
                if (Pessoa.TipoPessoa == 1)
                {
                    validator.AddRequiredRule(() => Pessoa.Cnpj, "CNPJ é obrigatório.");
                    // The length check counts characters as entered. For example,
                    // "12.345.678/0001-90" has 18 characters and fails, while the 14-digit form
                    // passes.
                    validator.AddRule(() => Pessoa.Cnpj, () => RuleResult.Assert((Pessoa.Cnpj ?? String.Empty).Length == 14, "CNPJ deve conter 14 caracteres."));
                }

                if (Pessoa.TipoPessoa == 0)
                {
                    validator.AddRequiredRule(() => Pessoa.Cpf, "CPF é obrigatório.");
                    validator.AddRule(() => Pessoa.Cpf, () => RuleResult.Assert((Pessoa.Cpf ?? String.Empty).Length == 11, "CPF deve conter 11 caracteres."));
                }

                validator.AddRequiredRule(() => Pessoa.Telefone, "Telefone é obrigatório.");
                validator.AddRequiredRule(() => Pessoa.Logradouro, "Logradouro é obrigatório.");
                validator.AddRequiredRule(() => Pessoa.Bairro, "Bairro é obrigatório.");
                validator.AddRequiredRule(() => Pessoa.Cep, "CEP é obrigatório.");
            }

            // The check-digit rules apply whenever a document is filled in for the matching type,
            // whether or not the configuration requires the document.
            if (Pessoa.TipoPessoa == 1 && !string.IsNullOrWhiteSpace(Pessoa.Cnpj))
            {
                await _dataService.Get<Models.Pessoa>(g => g.Cnpj == Pessoa.Cnpj && g.CdPessoaInterno != Pessoa.CdPessoaInterno, useLike: true);
                validator.AddRule(() => Pessoa.Cnpj, () => RuleResult.Assert(Validacao.IsValidCnpj(Pessoa.Cnpj ?? string.Empty), "CNPJ inválido."));
            }

            if (Pessoa.TipoPessoa == 0 && !string.IsNullOrWhiteSpace(Pessoa.Cpf))
            {
                await _dataService.Get<Models.Pessoa>(g => g.Cpf == Pessoa.Cpf && g.CdPessoaInterno != Pessoa.CdPessoaInterno, useLike: true);
                validator.AddRule(() => Pessoa.Cpf, () => RuleResult.Assert(Validacao.IsValidCpf(Pessoa.Cpf ?? string.Empty), "CPF inválido."));
            }

            // Errors is replaced on every run, so messages from an earlier attempt do not remain
            // once the fields pass.
            var result = validator.ValidateAll();
            Errors = result.AsObservableDictionary();
            return result.IsValid;
        }


        /// <summary>
        /// In order-search mode the question depends on the order. A trade asks about the quote
        /// when Global.ExibeOrcamento is set and about the trade otherwise, an active purchase
        /// order overrides both, and anything else asks about the order.
        /// </summary>
        public override void VoltarPressionado()
        {
            if (_modoPesquisa)
            {
                bool trocaAtiva = _pedido != null ? _pedido.TrocaAtiva : false;
                bool ordemCompraAtiva = _pedido != null ? _pedido.OrdemCompraAtiva : false;
                string msg;
                msg = trocaAtiva && Global.ExibeOrcamento ? "Deseja voltar para o orçamento?" : "Deseja voltar para o pedido?";
                if (trocaAtiva && !Global.ExibeOrcamento) { msg = "Deseja voltar para a troca?"; }
                if (ordemCompraAtiva) { msg = "Deseja voltar para a ordem de compra?"; }
                _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", msg, "Sim", "Não", VoltarParaLista);
            }
            else
                _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", "Deseja voltar para a lista de pessoas?", "Sim", "Não", VoltarParaLista);
        }

        /// <summary>
        /// Resolves to true only when the user confirms with Sim.
        /// </summary>
        public override async Task<bool> PermiteSair()
        {
            return await _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                CancelText = "Não",
                OkText = "Sim",
                Message = "Quaisquer alterações não salvas serão perdidas.",
                Title = "Deseja cancelar a inclusão de pessoa?"
            });
        }

        /// <summary>
        /// Search mode returns to the general order pager with the kept order. Every other mode,
        /// including visit and vehicle, goes to the person list with the saved city filter.
        /// </summary>
        private void VoltarParaLista(object obj)
        {
            if (_modoPesquisa)
                NavigationService.Navigate<PedidoPagerViewModel, Models.Pedido>(_pedido);
            else
                NavigationService.Navigate<PessoaListViewModel, Models.Pedido>(new Models.Pedido() { CdCidadePesquisaPessoa = _cdCidadePesquisa });
        }

        private string _descricaoCidade;
        private string _descricaoGrupoPessoa;

        /// <summary>
        /// Builds a new command on each read, bound to DoGrupoPessoa.
        /// </summary>
        public IMvxCommand LimpaGrupoPessoa
        {
            get
            {
                return new MvxCommand<EventArgs>(DoGrupoPessoa);
            }
        }

        /// <summary>
        /// Clears both the navigation object and its code, so a later save stores no group (code 0,
        /// the "no link" value Prepare skips). Does nothing before a record is loaded.
        /// </summary>
        public void DoGrupoPessoa(EventArgs e)
        {
            if (Pessoa == null)
                return;

            Pessoa.GrupoPessoa = null;
            Pessoa.CdGrupoPessoa = 0;
        }

        /// <summary>
        /// One category option. Display text comes from Descricao through ToString, and equality
        /// also goes by Descricao, while Valor is what gets stored on the record.
        /// </summary>
        public class CategoriaEmpresa
        {
            public CategoriaEmpresa(int valor, string descricao)
            {
                Descricao = descricao;
                Valor = valor;
            }

            public string Descricao { get; private set; }
            public int Valor { get; private set; }


            public override string ToString()
            {
                return Descricao;
            }

            /// <summary>
            /// Two options are equal when their descriptions match, whatever their Valor.
            /// </summary>
            public override bool Equals(object obj)
            {
                var config = obj as CategoriaEmpresa;

                if (config == null)
                {
                    return false;
                }
                else
                {
                    return config.Descricao == Descricao;
                }
            }

            /// <summary>
            /// Hashes the description, consistent with Equals; a null description hashes to 0.
            /// </summary>
            public override int GetHashCode()
            {
                return Descricao?.GetHashCode() ?? 0;
            }
        }
    }
}
