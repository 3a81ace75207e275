/*
 * Lists orders for the Web mode by period and situation, 50 per page, and opens each order in the
 * pager type TPager. The constructor flag picks which orders (Nfe true or false) are listed.
 * Prepare reads the period from the order's date strings, marks the view as started and loads the
 * first page. Changing the situation or the period reloads from offset 0, and the retrieved page
 * is merged with PedidoList through PaginaDePedidos from the base class.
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
    // Lista de movimentos do modo Web (NF-e ou NFC-e) por período e situação; abre o pager do movimento
    public abstract class ListaMovimentoViewModel<TPager> : ListaPeriodoViewModel<Pedido>, IBuscaLista
        where TPager : IMvxViewModel<Pedido>
    {
        private readonly IDataService<Pedido> _dataService;
        private readonly IDataService<Pessoa> _dataServicePessoa;
        private readonly bool _nfe;
        private int _situacao;
        private bool _iniciado;
        private Pedido _pedido;
        private MvxObservableCollection<Pedido> _pedidoList;

        public MvxObservableCollection<Pedido> PedidoList
        {
            get => _pedidoList;
            set => RaiseAndSetIfChanged(ref _pedidoList, value);
        }

        protected ListaMovimentoViewModel(bool nfe, IDataServiceFactory dataServiceFactory, IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(userDialogs, navigationService)
        {
            _nfe = nfe;
            _dataService = dataServiceFactory.CreateFactory<Pedido>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
        }

        public override async void Prepare(Pedido pedido)
        {
            _pedido = pedido;
            // A date string that cannot be read falls back to today, so a fresh screen shows the
            // current day.
            _dataInicio = LerData(pedido.DataInicioString, DateTime.Today);
            _dataFim = LerData(pedido.DataFimString, DateTime.Today);
            _iniciado = true;
            await BuscarDados(0);
            base.Prepare(pedido);
        }

        public async Task DoSituacaoSelectionChanged(string situacao)
        {
            // Only the leading digits of the label are used, so "2 - Emitida" gives 2. A label
            // with no leading digits fails to parse, which leaves 0, and 0 means all situations.
            int.TryParse(new string((situacao ?? "").TakeWhile(char.IsDigit).ToArray()), out _situacao);
            await BuscarDados(0);
        }

        public async Task<bool> BuscarDados(int offset = 0, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!_iniciado)
                {
                    return false;
                }

                var inicio = _dataInicio.Date;
                // The end is moved to midnight of the next day and compared with <, so the whole
                // last day is included. For example, a period from the 1st to the 3rd keeps orders
                // from the 1st at 00:00 up to, but not including, the 4th at 00:00.
                var fim = _dataFim.Date.AddDays(1);
                var situacao = _situacao;
                var nfe = _nfe;

                // Situation 0 omits the situation filter. Both queries take 50 rows starting at
                // the offset, keyed by CdPedidoInterno.
                var lista = situacao == 0
                    ? await _dataService.Get<int>(p => p.Nfe == nfe && p.DtPedido >= inicio && p.DtPedido < fim, p => p.CdPedidoInterno, 50, offset, false)
                    : await _dataService.Get<int>(p => p.Nfe == nfe && p.DtPedido >= inicio && p.DtPedido < fim && p.Situacao == situacao, p => p.CdPedidoInterno, 50, offset, false);

                // The current list, the new page and the offset are passed to PaginaDePedidos
                // together with the Pessoa data service, and its result replaces PedidoList.
                PedidoList = await PaginaDePedidos(PedidoList, lista, offset, _dataServicePessoa);

                return true;
            }
            catch (Exception)
            {
                // Errors are swallowed and reported only through the false result used by the
                // paging caller.
                return false;
            }
        }

        /// <summary>
        /// Any change of period restarts the list at its first page.
        /// </summary>
        protected override Task AtualizarPeriodo() => BuscarDados(0);

        public MvxCommand<Pedido> SelecionaPedido => new MvxCommand<Pedido>(DoSelecionaPedido);

        private void DoSelecionaPedido(Pedido pedido)
        {
            // Passes a new Pedido rather than the selected one. It carries the key, the context
            // flags, the search text and the current period, so the pager can load the order and
            // later return to the same filter.
            NavigationService.Navigate<TPager, Pedido>(new Pedido
            {
                CdPedidoInterno = pedido.CdPedidoInterno,
                TrocaAtiva = _pedido.TrocaAtiva,
                OrdemCompraAtiva = _pedido.OrdemCompraAtiva,
                DataInicioString = DataInicioString,
                DataFimString = DataFimString,
                DescricaoPesquisaPessoa = _pedido.DescricaoPesquisaPessoa
            });
        }

        public IMvxCommand NovoPedido => new MvxCommand(DoNovoPedido);

        private void DoNovoPedido()
        {
            // The global item buffer is cleared so the new order does not start with items left
            // over from a previous one.
            Global.ItensPedido = null;
            NavigationService.Navigate<TPager, Pedido>(new Pedido
            {
                DataInicioString = DataInicioString,
                DataFimString = DataFimString
            });
        }

        public override void VoltarPressionado()
        {
            NavigationService.Navigate<HomeViewModel>();
        }
    }
}
