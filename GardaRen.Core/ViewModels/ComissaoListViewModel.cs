/*
 * Commission report for a date range, optionally limited to one person. Prepare reads the period
 * and any person filter from the incoming MovComissao and then loads the list. BuscarDados queries
 * MovComissao, replaces the list and recomputes both totals. Choosing a person goes through
 * PessoaListViewModel with the current dates in a Pedido flagged ModoPesquisaComissao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class ComissaoListViewModel : ListaPeriodoViewModel<MovComissao>
    {
        private readonly IDataService<MovComissao> _dataService;
        private readonly IDataService<Pessoa> _dataServicePessoa;
        private Pessoa _pessoaFiltro;
        private MvxObservableCollection<MovComissao> _comissaoList;
        private decimal _totalDocumentos;
        private decimal _totalComissao;

        public Pessoa PessoaFiltro
        {
            get => _pessoaFiltro;
            set => RaiseAndSetIfChanged(ref _pessoaFiltro, value);
        }

        public MvxObservableCollection<MovComissao> ComissaoList
        {
            get => _comissaoList;
            set => RaiseAndSetIfChanged(ref _comissaoList, value);
        }

        public decimal TotalDocumentos
        {
            get => _totalDocumentos;
            set => RaiseAndSetIfChanged(ref _totalDocumentos, value);
        }

        public decimal TotalComissao
        {
            get => _totalComissao;
            set => RaiseAndSetIfChanged(ref _totalComissao, value);
        }

        public ComissaoListViewModel(IDataServiceFactory dataServiceFactory, IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(userDialogs, navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<MovComissao>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
        }

        public override async void Prepare(MovComissao movComissao)
        {
            // The defaults handed to LerData are the first day of the current month for the start
            // and today for the end.
            _dataInicio = LerData(movComissao.DataInicioString, new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1));
            _dataFim = LerData(movComissao.DataFimString, DateTime.Today);
            // The filter is loaded only when the incoming item is flagged as coming from the
            // filter and carries a positive code.
            if (movComissao.OrigemFiltro && movComissao.CdPessoa > 0)
            {
                PessoaFiltro = await _dataServicePessoa.Get(movComissao.CdPessoa);
            }

            await BuscarDados();
            base.Prepare(movComissao);
        }

        private async Task BuscarDados()
        {
            // The LEFT JOIN keeps movements that have no local person when unfiltered. The filter
            // compares the local key through the external code join.
            var sql = "SELECT m.* FROM MovComissao m LEFT JOIN Pessoa p ON p.CdPessoaExterno = m.CdPessoa WHERE m.DtMovto >= ? AND m.DtMovto < ?";
            // The end bound is the day after, exclusive: a period from the 1st to the 15th takes
            // DtMovto >= the 1st 00:00 and < the 16th 00:00, so the whole 15th is included.
            var parametros = new List<object> { _dataInicio.Date, _dataFim.Date.AddDays(1) };
            if (PessoaFiltro != null)
            {
                sql += " AND p.CdPessoaInterno = ?";
                parametros.Add(PessoaFiltro.CdPessoaInterno);
            }

            var lista = await _dataService.Query<MovComissao>(sql + " ORDER BY m.DtMovto DESC", parametros.ToArray());
            ComissaoList = new MvxObservableCollection<MovComissao>(lista);
            TotalDocumentos = lista.Sum(m => m.VlDocumento);
            // Each row is rounded before summing, using decimal.Round's default to-even rule:
            // 100.05 at 10% gives 10.005, which rounds to 10.00.
            TotalComissao = lista.Sum(m => decimal.Round(m.VlDocumento * m.PercComissao / 100m, 2));
        }

        /// <summary>
        /// A period change re-runs the same query with the current filter.
        /// </summary>
        protected override Task AtualizarPeriodo() => BuscarDados();

        /// <summary>
        /// Passing the dates lets the chosen period survive the round trip through the person list.
        /// </summary>
        public IMvxCommand BuscaPessoa => new MvxCommand(() => NavigationService.Navigate<PessoaListViewModel, Pedido>(new Pedido
        {
            ModoPesquisaComissao = true,
            DataInicioString = DataInicioString,
            DataFimString = DataFimString
        }));

        public IMvxCommand LimpaPessoa => new MvxCommand(async () =>
        {
            PessoaFiltro = null;
            await BuscarDados();
        });

        /// <summary>
        /// Back goes to HomeViewModel instead of closing this view.
        /// </summary>
        public override void VoltarPressionado()
        {
            NavigationService.Navigate<HomeViewModel>();
        }
    }
}
