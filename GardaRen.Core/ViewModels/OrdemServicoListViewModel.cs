/*
 * Lists service orders dated in the chosen period, 50 at a time, filling each with its person,
 * vehicle and situation before showing them, and opens the pager screen for an existing or a new
 * order. Prepare always starts the period on the first of the month.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class OrdemServicoListViewModel : ListaPeriodoViewModel<OrdemServico>, IBuscaLista
    {
        private readonly IDataService<OrdemServico> _dataService;
        private readonly IDataService<Pessoa> _dataServicePessoa;
        private readonly IDataService<Veiculo> _dataServiceVeiculo;
        private readonly IDataService<SituacaoOrdemServico> _dataServiceSituacao;
        private bool _iniciado;
        private MvxObservableCollection<OrdemServico> _ordemServicoList;

        public MvxObservableCollection<OrdemServico> OrdemServicoList
        {
            get => _ordemServicoList;
            set => RaiseAndSetIfChanged(ref _ordemServicoList, value);
        }

        public OrdemServicoListViewModel(IDataServiceFactory dataServiceFactory, IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(userDialogs, navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<OrdemServico>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
            _dataServiceVeiculo = dataServiceFactory.CreateFactory<Veiculo>();
            _dataServiceSituacao = dataServiceFactory.CreateFactory<SituacaoOrdemServico>();
        }

        public override async void Prepare(OrdemServico ordemServico)
        {
            // Whatever OrdemServico is passed in, the period runs from the first day of the
            // current month through today.
            _dataInicio = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            _dataFim = DateTime.Today;
            _iniciado = true;
            await BuscarDados(0);
            base.Prepare(ordemServico);
        }

        public async Task<bool> BuscarDados(int offset = 0, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!_iniciado)
                {
                    return false;
                }

                // Copied to locals so the predicate uses fixed values; fim is the midnight after
                // _dataFim, and the < keeps the whole last day.
                var inicio = _dataInicio.Date;
                var fim = _dataFim.Date.AddDays(1);
                // Orders marked Excluir are left out; pages of 50 start at offset and are ordered
                // by DtOrdemServico.
                var lista = await _dataService.Get<DateTime>(o => !o.Excluir && o.DtOrdemServico >= inicio && o.DtOrdemServico < fim,
                                                             o => o.DtOrdemServico, 50, offset, false);

                // A code of 0 or less leaves its related object unset; lookups run one after
                // another, up to three per order.
                foreach (var ordemServico in lista)
                {
                    if (ordemServico.CdPessoa > 0)
                    {
                        ordemServico.Pessoa = await _dataServicePessoa.Get(ordemServico.CdPessoa);
                    }

                    if (ordemServico.CdVeiculo > 0)
                    {
                        ordemServico.Veiculo = await _dataServiceVeiculo.Get(ordemServico.CdVeiculo);
                    }

                    if (ordemServico.CdSituacaoOrdemServico > 0)
                    {
                        ordemServico.SituacaoOrdemServico = await _dataServiceSituacao.Get(ordemServico.CdSituacaoOrdemServico);
                    }
                }

                // ComPagina gets the page and its offset to build the collection that replaces the
                // bound list.
                OrdemServicoList = OrdemServicoList.ComPagina(lista, offset);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected override Task AtualizarPeriodo() => BuscarDados(0);

        public MvxCommand<OrdemServico> SelecionaOrdemServico => new MvxCommand<OrdemServico>(DoSelecionaOrdemServico);

        private void DoSelecionaOrdemServico(OrdemServico ordemServico)
        {
            // Clearing ModoPesquisa makes the pager reload the order and its collections from
            // storage instead of using what the object carries.
            ordemServico.ModoPesquisa = false;
            NavigationService.Navigate<OrdemServicoPagerViewModel, OrdemServico>(ordemServico);
        }

        public IMvxCommand NovaOrdemServico => new MvxCommand(async () => await DoNovaOrdemServico());

        private async Task DoNovaOrdemServico()
        {
            var ordemNova = new OrdemServico();
            // The default situation is preset only when exactly one situation is marked Padrao;
            // with none or several the new order starts without one.
            var situacoes = await _dataServiceSituacao.Get<int>(s => s.Padrao);
            if (situacoes.Count == 1)
            {
                ordemNova.CdSituacaoOrdemServico = situacoes.First().CdSituacaoOrdemServico;
                ordemNova.SituacaoOrdemServico = situacoes.First();
            }

            await NavigationService.Navigate<OrdemServicoPagerViewModel, OrdemServico>(ordemNova);
        }

        public override void VoltarPressionado()
        {
            NavigationService.Navigate<HomeViewModel>();
        }
    }
}
