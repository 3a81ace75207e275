/*
 * Lists stored vehicles, filtered by model text and plate text, 50 rows per page. Editing either
 * search text raises PropertyChanged, which FiltraVeiculos turns into a 600 ms delay that is
 * cancelled and replaced on each new change, so only the last change of a burst reloads the first
 * page through BuscarDados. Prepare must run first: it stores the OrdemServico, copies its
 * ModoPesquisa and enables querying. In ModoPesquisa a tapped vehicle, and a matching Pessoa when
 * one is found, is put on the order before returning to OrdemServicoPagerViewModel; otherwise the
 * tap opens VeiculoViewModel to edit it.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GardaRen.Core.ViewModels
{
    public class VeiculoListViewModel : BaseViewModel<OrdemServico>, IBuscaLista
    {
        #region Variáveis de Escopo
        private IDataService<Veiculo> _dataService;
        private IDataService<Pessoa> _dataServicePessoa;
        private IDataService<Configuracao> _dataServiceConfiguracao;

        private string _textoPesquisa;
        private string _textoPesquisaPlaca;


        private IDialogService _dialogService;
        private IAbreUrlService _abreUrlService;

        /// <summary>
        /// Together with _taskPesquisa, holds the delay currently pending; FiltraVeiculos replaces
        /// both on every call, so only the newest delay can be cancelled.
        /// </summary>
        private CancellationTokenSource _taskCancellationToken;
        private Task _taskPesquisa;
        private OrdemServico _ordemServico;
        private Configuracao _config;

        private MvxObservableCollection<Veiculo> _veiculoList;
        /// <summary>
        /// Stays false until Prepare has run, so BuscarDados calls triggered before then return
        /// false without touching the database or VeiculoList.
        /// </summary>
        private bool _iniciado = false;
        #endregion

        #region Propriedades

        public string TextoPesquisa
        {
            get => _textoPesquisa;
            set => this.RaiseAndSetIfChanged(ref _textoPesquisa, value);
        }

        public string TextoPesquisaPlaca
        {
            get => _textoPesquisaPlaca;
            set => this.RaiseAndSetIfChanged(ref _textoPesquisaPlaca, value);
        }

        /// <summary>
        /// Set from the order in Prepare; decides whether a tap or the back button leads to the
        /// order or to plain vehicle editing and the home screen.
        /// </summary>
        public bool ModoPesquisa { get; set; }

        public MvxObservableCollection<Veiculo> VeiculoList
        {
            get => _veiculoList;
            set => this.RaiseAndSetIfChanged(ref _veiculoList, value);
        }
        #endregion
        #region Construtor
        public VeiculoListViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IMvxNavigationService navigationService, IAbreUrlService abreUrlService) : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Veiculo>();
            _dataServiceConfiguracao = dataServiceFactory.CreateFactory<Configuracao>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
            _dialogService = dialogService;
            _abreUrlService = abreUrlService;

            // The view model listens to its own notifications, so any binding or command that
            // changes TextoPesquisa or TextoPesquisaPlaca starts a new filtered search.
            PropertyChanged += VeiculoListViewModel_PropertyChanged;
        }

        private void VeiculoListViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other properties, VeiculoList included, also raise PropertyChanged; only the two
            // search texts trigger a reload.
            if (e.PropertyName == nameof(TextoPesquisa) || e.PropertyName == nameof(TextoPesquisaPlaca))
            {
                FiltraVeiculos();
            }
        }

        public void FiltraVeiculos()
        {
            // A still-running delay is cancelled. Its loop then throws with its own token, so it
            // ends Canceled and its continuation, which is marked NotOnCanceled, never queries.
            if (_taskPesquisa != null && _taskPesquisa.Status == TaskStatus.Running)
            {
                _taskCancellationToken.Cancel();
            }
            // Kept in a local so the lambda keeps watching its own source even after a later call
            // replaces _taskCancellationToken.
            CancellationTokenSource taskCancellationToken = new CancellationTokenSource();
            _taskCancellationToken = taskCancellationToken;
            // Waits about 600 ms from the moment it starts, checking for cancellation on each
            // pass. For example, typing "g" then "o" 200 ms apart cancels the first wait, and only
            // one query runs, about 600 ms after the "o".
            _taskPesquisa = new Task(() =>
            {
                DateTime t = DateTime.Now;
                while (t.AddMilliseconds(600) > DateTime.Now)
                {
                    taskCancellationToken.Token.ThrowIfCancellationRequested();
                }
            }, taskCancellationToken.Token, TaskCreationOptions.PreferFairness);

            _taskPesquisa.ContinueWith(t =>
            {
                // The reload runs on the thread pool and is not awaited. BuscarDados reports
                // failures only through its bool result, which is dropped here.
                Task.Run(async () => { await BuscarDados(0); });
            }, System.Threading.Tasks.TaskContinuationOptions.NotOnCanceled);

            _taskPesquisa.Start();
        }
        #endregion


        /// <summary>
        /// The order has to be read before querying because BuscarDados is blocked until _iniciado
        /// becomes true; the first page is loaded before the base Prepare runs.
        /// </summary>
        public override async void Prepare(OrdemServico ordemServico)
        {
            _ordemServico = ordemServico;
            ModoPesquisa = _ordemServico.ModoPesquisa;

            List<Configuracao> lconfig = await _dataServiceConfiguracao.Get<Configuracao>();
            // If no Configuracao row comes back, _config stays null.
            if (lconfig != null && lconfig.Count > 0)
                _config = lconfig.First();

            _iniciado = true;
            await BuscarDados(0);
            base.Prepare(ordemServico);
        }

        #region Comandos
        public MvxCommand AbreInclusaoVeiculo
        {
            get => new MvxCommand(DoAbreInclusaoVeiculo);
        }

        private void DoAbreInclusaoVeiculo()
        {
            // The new vehicle carries the mode and the order so the editing screen can return to
            // the same order after saving.
            var v = new Veiculo();
            v.ModoPesquisa = ModoPesquisa;
            v.OrdemServico = _ordemServico;
            NavigationService.Navigate<VeiculoViewModel, Veiculo>(v);
        }

        public MvxCommand<Veiculo> AbreInclusaoVeiculoSelecionado
        {
            get => new MvxCommand<Veiculo>(DoAbreInclusaoVeiculoSelecionado);
        }

        private async void DoAbreInclusaoVeiculoSelecionado(Veiculo elemento)
        {
            if (ModoPesquisa)
            {
                _ordemServico.Veiculo = elemento;
                _ordemServico.CdVeiculo = elemento.CdVeiculoInterno;

                // A person lookup is tried only when the order has no Pessoa yet and the vehicle
                // has an internal or external person code above zero or a non-empty Usuario.
                if (_ordemServico.Pessoa == null && ((elemento.CdPessoaInterno > 0 || elemento.CdPessoaExterno > 0) || !string.IsNullOrEmpty(elemento.Usuario)))
                {
                    List<Pessoa> lPessoa = new List<Pessoa>();
                    if (elemento.CdPessoaInterno > 0)
                    {
                        // Matches on the internal code, or on a Pessoa whose Nome equals the
                        // vehicle's Usuario.
                        lPessoa = await _dataServicePessoa.Get<Pessoa>(g => (g.CdPessoaInterno == elemento.CdPessoaInterno || g.Nome == elemento.Usuario));
                    }
                    else
                    {
                        // The external code counts only when it is above zero. Otherwise only a
                        // match on Nome can find the person.
                        lPessoa = await _dataServicePessoa.Get<Pessoa>(g => ((elemento.CdPessoaExterno > 0 && g.CdPessoaExterno == elemento.CdPessoaExterno) || g.Nome == elemento.Usuario));
                    }
                    // Only a single unambiguous match is used. With zero or several matches the
                    // order keeps a null Pessoa, so CdPessoa becomes 0.
                    if (lPessoa != null && lPessoa.Count == 1)
                    {
                        _ordemServico.Pessoa = lPessoa.First();
                    }
                    _ordemServico.CdPessoa = _ordemServico.Pessoa?.CdPessoaInterno ?? 0;
                }

                await NavigationService.Navigate<OrdemServicoPagerViewModel, OrdemServico>(_ordemServico);
            }
            else
                await NavigationService.Navigate<VeiculoViewModel, Veiculo>(elemento);
        }
        #endregion

        public async Task<bool> BuscarDados(int offset, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!_iniciado)
                    return false;

                // "WHERE 1 = 1" lets each optional filter be added as an "AND (...)" clause
                // without tracking whether it is the first one.
                string strQuery = @"SELECT v.* FROM Veiculo v
                                WHERE 1 = 1 ";
                List<object> parametros = new List<object>();

                if (!string.IsNullOrEmpty(TextoPesquisa))
                {
                    strQuery += @" AND (UPPER(v.Modelo) LIKE UPPER(?) 
                            OR LOWER(v.Modelo) LIKE LOWER(?))";
                    // Each filter adds two "?" placeholders, so two values are added in the same
                    // order. For example, TextoPesquisa "Gol" adds "%GOL%" and "%gol%", which
                    // gives a match on any model that contains those letters.
                    parametros.Add($"%{_textoPesquisa.ToUpper()}%");
                    parametros.Add($"%{_textoPesquisa.ToLower()}%");
                }
                if (!string.IsNullOrEmpty(TextoPesquisaPlaca))
                {
                    strQuery += @" AND (UPPER(v.Placa) LIKE UPPER(?)
                                  OR LOWER(v.Placa) LIKE LOWER(?))";
                    parametros.Add($"%{_textoPesquisaPlaca.ToUpper()}%");
                    parametros.Add($"%{_textoPesquisaPlaca.ToLower()}%");
                }
                // Pages are 50 rows sorted by model in upper case. Offset 0 returns rows 1–50,
                // offset 50 returns rows 51–100.
                strQuery += $" ORDER BY UPPER(v.Modelo) LIMIT 50 OFFSET {offset} ";
                var listaVeiculo = await _dataService.Query<Veiculo>(strQuery, parametros.ToArray());

                // Offset 0 replaces the whole collection, which is the case after every new
                // search. Any other offset appends to the existing VeiculoList, so a page-0 load
                // must have set it first.
                if (offset == 0)
                {
                    VeiculoList = new MvxObservableCollection<Veiculo>(listaVeiculo);
                }
                else
                {
                    VeiculoList.AddRange(listaVeiculo);
                }
                return true;
            }
            catch
            {
                // Any exception, whether from building the query, running it or updating the list,
                // is swallowed and reported only as false, and the current list stays as it was.
                return false;
            }
        }
        //Métodos responsáveis por limpar as descrições.
        public IMvxCommand LimpaDescricaoVeiculo { get => new MvxCommand<EventArgs>(DoLimpaDescricaoVeiculo); }
        /// <summary>
        /// Setting the text to empty raises PropertyChanged only when it was not already empty,
        /// which then triggers an unfiltered reload through the delay above.
        /// </summary>
        public void DoLimpaDescricaoVeiculo(EventArgs e)
        {
            TextoPesquisa = string.Empty;
        }

        public IMvxCommand LimpaDescricaoPlaca { get => new MvxCommand<EventArgs>(DoLimpaDescricaoPlaca); }
        public void DoLimpaDescricaoPlaca(EventArgs e)
        {
            TextoPesquisaPlaca = string.Empty;
        }
        
        #region Metodos da classe BaseViewModel
        /// <summary>
        /// In search mode the back button returns to the same order. Otherwise it goes to the home
        /// screen.
        /// </summary>
        public override async void VoltarPressionado()
        {
            if (ModoPesquisa)
            {
                await NavigationService.Navigate<OrdemServicoPagerViewModel, OrdemServico>(_ordemServico);
            }
            else
            {
                await NavigationService.Navigate<HomeViewModel>();
            }
        }
        #endregion
    }
}
