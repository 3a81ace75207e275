/*
 * Picks a price table for an order from tables that are not inactive and whose internal code is
 * not 0, sorted by description. Text filtering narrows the list, always starting from
 * TabelaPrecoListOriginal. A selection stores the table and its internal code in the Pedido. Both
 * selecting and going back return to the order pager that matches Global.TipoPedido, with
 * ModoPesquisa set true.
 */
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class TabelaPrecoListViewModel : BaseViewModel<Pedido>
    {
        private readonly IDataService<TabelaPreco> _dataService;
        private Pedido _pedido;
        private List<TabelaPreco> _tabelaPrecoList;
        private List<TabelaPreco> _tabelaPrecoListOriginal;

        public List<TabelaPreco> TabelaPrecoList
        {
            get => _tabelaPrecoList;
            set => RaiseAndSetIfChanged(ref _tabelaPrecoList, value);
        }

        public List<TabelaPreco> TabelaPrecoListOriginal
        {
            get => _tabelaPrecoListOriginal;
            set => RaiseAndSetIfChanged(ref _tabelaPrecoListOriginal, value);
        }

        public TabelaPrecoListViewModel(IDataServiceFactory dataServiceFactory, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<TabelaPreco>();
        }

        public void FiltraTabelaPreco(IEnumerable<char> text)
        {
            var clean = new string(text.ToArray());
            // The match is a case-insensitive substring test. Empty text shows all tables, and a
            // null Descricao counts as empty.
            TabelaPrecoList = TabelaPrecoListOriginal.Where(t => (t.Descricao ?? "").ToUpper().Contains((clean ?? "").ToUpper())).ToList();
        }

        public override async void Prepare(Pedido pedido)
        {
            _pedido = pedido;
            // Inativo counts as active when it is 0 or NULL. Tables with CdTabelaPrecoInterno 0
            // are left out.
            var lista = await _dataService.Query<TabelaPreco>("SELECT * FROM TabelaPreco WHERE (Inativo = 0 OR Inativo IS NULL) AND CdTabelaPrecoInterno <> 0 ORDER BY Descricao");
            TabelaPrecoList = lista;
            TabelaPrecoListOriginal = lista;
            base.Prepare(pedido);
        }

        public MvxCommand<TabelaPreco> SelecionaTabelaPreco => new MvxCommand<TabelaPreco>(DoSelecionaTabelaPreco);

        private void DoSelecionaTabelaPreco(TabelaPreco tabelaPreco)
        {
            _pedido.TabelaPreco = tabelaPreco;
            // The order stores the internal code, CdTabelaPrecoInterno, as its CdTabelaPreco.
            _pedido.CdTabelaPreco = tabelaPreco.CdTabelaPrecoInterno;
            VoltarParaPedido();
        }

        public override void VoltarPressionado()
        {
            VoltarParaPedido();
        }

        private void VoltarParaPedido()
        {
            // Set on every return, whether a table was chosen or back was pressed.
            _pedido.ModoPesquisa = true;

            // Web orders go to the NFe or PDV pager according to ModoPesquisaNfe. All other order
            // types use PedidoPagerViewModel.
            if (Global.TipoPedido == TipoPedido.Web)
            {
                if (_pedido.ModoPesquisaNfe)
                {
                    NavigationService.Navigate<PedidoPagerNfeViewModel, Pedido>(_pedido);
                }
                else
                {
                    NavigationService.Navigate<PedidoPagerPdvViewModel, Pedido>(_pedido);
                }
            }
            else
            {
                NavigationService.Navigate<PedidoPagerViewModel, Pedido>(_pedido);
            }
        }
    }
}
