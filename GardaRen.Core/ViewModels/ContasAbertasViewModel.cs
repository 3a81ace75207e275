/*
 * Shows the open receivables (MovCpr) of one person, 50 rows per page, together with the total
 * value of all matching rows. Prepare stores the person code, marks the view as started and loads
 * the first page. BuscarDados serves as the paging callback (IBuscaLista): offset 0 rebuilds the
 * list and the total, and any other offset appends rows. The cut-off date depends on
 * Global.ExibirTodosMovCprTablet.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class ContasAbertasViewModel : BaseViewModel<MovCpr>, IBuscaLista
    {
        private readonly IDataService<MovCpr> _dataService;
        private int _cdPessoa;
        private bool _iniciado;
        private MvxObservableCollection<MovCpr> _movCprList;
        private decimal _valorTotal;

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

        public ContasAbertasViewModel(IDataServiceFactory dataServiceFactory, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<MovCpr>();
        }

        /// <summary>
        /// The person code must be stored and _iniciado set before BuscarDados runs, because the
        /// guard there returns false until then. base.Prepare runs only after the first load
        /// finishes.
        /// </summary>
        public override async void Prepare(MovCpr movCpr)
        {
            _cdPessoa = movCpr.CdPessoa;
            _iniciado = true;
            await BuscarDados(0);
            base.Prepare(movCpr);
        }

        /// <summary>
        /// By default only entries due before today (overdue) are listed. With the global flag on,
        /// the limit moves 100 years ahead, which in practice includes future due dates as well.
        /// </summary>
        private DateTime Limite => Global.ExibirTodosMovCprTablet ? DateTime.Today.AddYears(100) : DateTime.Today;

        public async Task<bool> BuscarDados(int offset = 0, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!_iniciado)
                {
                    return false;
                }

                // The argument is matched against Pessoa.CdPessoaInterno, and the join maps it to
                // the external code stored in MovCpr.CdPessoa. Ordering by due date, installment
                // and document keeps the pages stable between offsets: offset 50 returns rows 51
                // to 100.
                var lista = await _dataService.Query<MovCpr>(@"SELECT m.* FROM MovCpr m
                                INNER JOIN Pessoa p ON p.CdPessoaExterno = m.CdPessoa
                                WHERE p.CdPessoaInterno = ? AND m.DtVcto < ?
                                ORDER BY m.DtVcto, m.NrParcela, m.NrDocto
                                LIMIT 50 OFFSET ?", _cdPessoa, Limite, offset);

                // The total is recalculated only when the list is rebuilt. It sums every matching
                // row, not just the visible page, so appended pages leave it unchanged.
                if (offset == 0 || MovCprList == null)
                {
                    MovCprList = new MvxObservableCollection<MovCpr>(lista);
                    var total = await _dataService.Query<MovCpr>(@"SELECT SUM(m.Valor) AS Valor FROM MovCpr m
                                INNER JOIN Pessoa p ON p.CdPessoaExterno = m.CdPessoa
                                WHERE p.CdPessoaInterno = ? AND m.DtVcto < ?", _cdPessoa, Limite);
                    // If the sum query returns no row, the total falls back to 0.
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
                // Any query failure is swallowed, and the list keeps its previous contents.
                return false;
            }
        }

        public IMvxCommand Fechar => new MvxCommand(() => NavigationService.Close(this));

        public override void VoltarPressionado()
        {
            NavigationService.Close(this);
        }
    }
}
