/*
 * Shows the vehicles linked to the Pessoa on a given OrdemServico and closes with the tapped
 * vehicle as the navigation result. Prepare stores the order, enables querying and loads the first
 * 50 rows. BuscarDados restricts rows to the person's external or internal code when either is
 * above zero, otherwise it lists all vehicles. The same 600 ms cancel-and-restart delay as the
 * main vehicle list reloads page 0 when a property named TextoPesquisa or TextoPesquisaPlaca
 * changes.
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
using System.Threading;
using System.Threading.Tasks;

namespace GardaRen.Core.ViewModels
{
    public class VeiculoPessoaListViewModel : MvxViewModel<OrdemServico, Veiculo>, IBuscaLista
    {
        #region Variáveis de Escopo
        private IDataService<Veiculo> _dataService;

        private int _cdPessoaExterno;
        private int _cdPessoaInterno;

        private IDialogService _dialogService;
        private IAbreUrlService _abreUrlService;
        /// <summary>
        /// Kept as its own property because this class derives from MvxViewModel directly rather
        /// than the app's base view model.
        /// </summary>
        private IMvxNavigationService NavigationService { get; }

        private CancellationTokenSource _taskCancellationToken;
        private Task _taskPesquisa;
        private OrdemServico _ordemServico;

        private MvxObservableCollection<Veiculo> _veiculoList;
        /// <summary>
        /// BuscarDados returns false without querying until Prepare sets this to true.
        /// </summary>
        private bool _iniciado = false;
        #endregion

        #region Propriedades

        public MvxObservableCollection<Veiculo> VeiculoList
        {
            get => _veiculoList;
            set => this.RaiseAndSetIfChanged(ref _veiculoList, value);
        }
        #endregion
        #region Construtor
        public VeiculoPessoaListViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IMvxNavigationService navigationService, IAbreUrlService abreUrlService)
        {
            _dataService = dataServiceFactory.CreateFactory<Veiculo>();
            _dialogService = dialogService;
            _abreUrlService = abreUrlService;
            NavigationService = navigationService;

            PropertyChanged += VeiculoListViewModel_PropertyChanged;
        }

        private void VeiculoListViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TextoPesquisa" || e.PropertyName == "TextoPesquisaPlaca")
            {
                FiltraVeiculos();
            }
        }

        public void FiltraVeiculos()
        {
            // A running delay is cancelled, so its continuation is skipped and only the latest
            // call reloads the list.
            if (_taskPesquisa != null && _taskPesquisa.Status == TaskStatus.Running)
            {
                _taskCancellationToken.Cancel();
            }
            CancellationTokenSource taskCancellationToken = new CancellationTokenSource();
            _taskCancellationToken = taskCancellationToken;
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
                Task.Run(async () => { await BuscarDados(0); });
            }, System.Threading.Tasks.TaskContinuationOptions.NotOnCanceled);

            _taskPesquisa.Start();
        }
        #endregion


        /// <summary>
        /// _ordemServico and its Pessoa must be set before the first query, so the flag is raised
        /// only after the order is stored.
        /// </summary>
        public override async void Prepare(OrdemServico ordemServico)
        {
            _ordemServico = ordemServico;

            _iniciado = true;
            await BuscarDados(0);
        }

        #region Comandos
        public MvxCommand<Veiculo> AbreInclusaoVeiculoSelecionado
        {
            get => new MvxCommand<Veiculo>(DoAbreInclusaoVeiculoSelecionado);
        }

        private async void DoAbreInclusaoVeiculoSelecionado(Veiculo elemento)
        {
            // Closing returns the tapped vehicle to whichever screen opened this one and awaits
            // this view model's result.
            await this.NavigationService.Close(this, elemento);
        }
        #endregion

        public async Task<bool> BuscarDados(int offset, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!_iniciado)
                    return false;

                string strQuery = @"SELECT v.* FROM Veiculo v
                                WHERE 1 = 1 ";

                // Reads the order's Pessoa directly. If it is null, the exception is caught below
                // and the method returns false with no rows loaded.
                if (_ordemServico.Pessoa.CdPessoaExterno > 0 || _ordemServico.Pessoa.CdPessoaInterno > 0)
                {
                    // For example, external code 12 and internal code 7 give "AND
                    // (v.CdPessoaExterno = 12 OR v.CdPessoaInterno = 7)", which matches a vehicle
                    // linked by either code.
                    strQuery += $"AND (v.CdPessoaExterno = {_ordemServico.Pessoa.CdPessoaExterno} OR v.CdPessoaInterno = {_ordemServico.Pessoa.CdPessoaInterno})";
                }
                
                // Pages of 50 rows sorted by model. Offset 0 returns the first page, offset 50 the
                // second.
                strQuery += $" ORDER BY UPPER(v.Modelo) LIMIT 50 OFFSET {offset} ";
                var listaVeiculo1 = await _dataService.Query<Veiculo>(strQuery);

                // Offset 0 replaces the collection, and later pages append to it, so page 0 must
                // be loaded first.
                if (offset == 0)
                {
                    VeiculoList = new MvxObservableCollection<Veiculo>(listaVeiculo1);
                }
                else
                {
                    VeiculoList.AddRange(listaVeiculo1);
                }
                return true;
            }
            catch
            {
                // Any failure is reported only as false and leaves VeiculoList unchanged.
                return false;
            }
        }
    }
}
