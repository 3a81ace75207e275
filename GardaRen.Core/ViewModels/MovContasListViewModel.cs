/*
 * Lists account movements (MovCpr) whose due date falls in the chosen period, optionally limited
 * to one person, together with the total value of the whole filtered set. Prepare reads the period
 * and person from the MovCpr it receives, BuscarDados runs raw SQL in pages of 50, and BuscaPessoa
 * opens the person list in contas search mode with the current period.
 */
using System;
using System.Collections.Generic;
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
    public class MovContasListViewModel : ListaPeriodoViewModel<MovCpr>, IBuscaLista
    {
        private readonly IDataService<MovCpr> _dataService;
        private readonly IDataService<Pessoa> _dataServicePessoa;
        /// <summary>
        /// False until Prepare has set the dates, so earlier BuscarDados calls return false without
        /// querying.
        /// </summary>
        private bool _iniciado;
        private Pessoa _pessoaFiltro;
        private MvxObservableCollection<MovCpr> _movCprList;
        private decimal _valorTotal;

        public Pessoa PessoaFiltro
        {
            get => _pessoaFiltro;
            set => RaiseAndSetIfChanged(ref _pessoaFiltro, value);
        }

        public MvxObservableCollection<MovCpr> MovCprList
        {
            get => _movCprList;
            set => RaiseAndSetIfChanged(ref _movCprList, value);
        }

        public decimal ValorTotal
        {
            get => _valorTotal;
            set => RaiseAndSetIfChanged(ref _valorTotal, value);
        }

        public MovContasListViewModel(IDataServiceFactory dataServiceFactory, IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(userDialogs, navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<MovCpr>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
        }

        public override async void Prepare(MovCpr movCpr)
        {
            // Without valid date text the period is the current month: the first day here, and on
            // the next line the first day plus one month minus one day, which is the month's last
            // day (a 30-day month gives day 30).
            _dataInicio = LerData(movCpr.DataInicioString, new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1));
            _dataFim = LerData(movCpr.DataFimString, new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(-1));
            // A person filter is restored only when the MovCpr is marked as coming from a filter
            // and carries a person code.
            if (movCpr.OrigemFiltro && movCpr.CdPessoa > 0)
            {
                PessoaFiltro = await _dataServicePessoa.Get(movCpr.CdPessoa);
            }

            _iniciado = true;
            await BuscarDados(0);
            base.Prepare(movCpr);
        }

        public async Task<bool> BuscarDados(int offset = 0, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!_iniciado)
                {
                    return false;
                }

                // Movements are joined to Pessoa by the external code, while the person filter
                // compares the internal code; the end bound is the midnight after _dataFim and
                // exclusive, so the whole last day counts.
                var filtro = " FROM MovCpr m LEFT JOIN Pessoa p ON p.CdPessoaExterno = m.CdPessoa WHERE m.DtVcto >= ? AND m.DtVcto < ?";
                // The order of values must match the order of the ? marks, with the person code
                // appended last.
                var parametros = new List<object> { _dataInicio.Date, _dataFim.Date.AddDays(1) };
                if (PessoaFiltro != null)
                {
                    filtro += " AND p.CdPessoaInterno = ?";
                    parametros.Add(PessoaFiltro.CdPessoaInterno);
                }

                var lista = await _dataService.Query<MovCpr>("SELECT m.*" + filtro + $" ORDER BY m.DtVcto, m.NrParcela, m.NrDocto LIMIT 50 OFFSET {offset}", parametros.ToArray());

                // The total is recomputed only with the first page, by SUM over the same filter,
                // so it covers every matching row and not just the 50 shown; no rows gives 0.
                if (offset == 0 || MovCprList == null)
                {
                    MovCprList = new MvxObservableCollection<MovCpr>(lista);
                    var total = await _dataService.Query<MovCpr>("SELECT SUM(m.Valor) AS Valor" + filtro, parametros.ToArray());
                    ValorTotal = total.FirstOrDefault()?.Valor ?? 0;
                }
                else
                {
                    MovCprList.AddRange(lista);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected override Task AtualizarPeriodo() => BuscarDados(0);

        public IMvxCommand BuscaPessoa => new MvxCommand(() => NavigationService.Navigate<PessoaListViewModel, Pedido>(new Pedido
        {
            ModoPesquisaContas = true,
            DataInicioString = DataInicioString,
            DataFimString = DataFimString
        }));

        public IMvxCommand LimpaPessoa => new MvxCommand(async () =>
        {
            // Clearing the person reloads from the first page.
            PessoaFiltro = null;
            await BuscarDados(0);
        });

        public override void VoltarPressionado()
        {
            NavigationService.Navigate<HomeViewModel>();
        }
    }
}
