/*
 * Lists open internal orders, leaving out finalized, cancelled and invoiced ones, optionally
 * narrowed to one comanda and table, 50 per page sorted by comanda number with each order's seller
 * attached. Loads start on background tasks from Initialize and from FiltraPedidosInterno.
 */
using System;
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
    public class PedidoInternoListViewModel : BaseViewModel, IBuscaLista
    {
        private readonly IDataService<Pedido> _dataService;
        private readonly IDataService<Funcionario> _dataServiceFuncionario;
        private int _comanda;
        private int _mesa;
        private bool _iniciado;
        private MvxObservableCollection<Pedido> _pedidoList;

        public MvxObservableCollection<Pedido> PedidoList
        {
            get => _pedidoList;
            set => RaiseAndSetIfChanged(ref _pedidoList, value);
        }

        public PedidoInternoListViewModel(IDataServiceFactory dataServiceFactory, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Pedido>();
            _dataServiceFuncionario = dataServiceFactory.CreateFactory<Funcionario>();
        }

        // A lista carrega sem prender a navegação: quem salva a comanda espera a navegação até aqui (Navigate().Wait()).
        public override Task Initialize()
        {
            // Set before the load starts, because BuscarDados returns false until it is true.
            _iniciado = true;
            Task.Run(async () => await BuscarDados(0));
            return base.Initialize();
        }

        /// <summary>
        /// A value of 0 for comanda or mesa means no filter on that field; results replace the list
        /// from the first page.
        /// </summary>
        public void FiltraPedidosInterno(int comanda, int mesa)
        {
            _comanda = comanda;
            _mesa = mesa;
            Task.Run(async () => await BuscarDados(0));
        }

        public async Task<bool> BuscarDados(int offset = 0, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!_iniciado)
                {
                    return false;
                }

                // Copied into locals so the predicate uses the filter values read at the start,
                // even if FiltraPedidosInterno changes them while the query runs.
                var comanda = _comanda;
                var mesa = _mesa;
                // The excluded situations as int values, compared against p.Situacao.
                var finalizado = (int)SituacaoPedido.Finalizado;
                var cancelado = (int)SituacaoPedido.Cancelado;
                var faturado = (int)SituacaoPedido.Faturado;

                var lista = await _dataService.Get<int>(p => !p.Excluir
                                                            && p.Situacao != finalizado && p.Situacao != cancelado && p.Situacao != faturado
                                                            && (comanda == 0 || p.NumeroComanda == comanda)
                                                            && (mesa == 0 || p.Mesa == mesa),
                                                        p => p.NumeroComanda, 50, offset);

                foreach (var pedido in lista)
                {
                    // One seller lookup per order with a seller code above 0, awaited in turn.
                    if (pedido.CdVendedor > 0)
                    {
                        pedido.Vendedor = await _dataServiceFuncionario.Get(pedido.CdVendedor);
                    }
                }

                PedidoList = PedidoList.ComPagina(lista, offset);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public MvxCommand<Pedido> SelecionaPedido => new MvxCommand<Pedido>(pedido => NavigationService.Navigate<PedidoInternoPagerViewModel, Pedido>(pedido));

        public IMvxCommand NovoPedido => new MvxCommand(DoNovoPedido);

        private void DoNovoPedido()
        {
            // Cleared so the blank order does not start with items held there from a previous
            // order.
            Global.ItensPedido = null;
            NavigationService.Navigate<PedidoInternoPagerViewModel, Pedido>(new Pedido());
        }

        public override void VoltarPressionado()
        {
            NavigationService.Navigate<HomeViewModel>();
        }
    }
}
