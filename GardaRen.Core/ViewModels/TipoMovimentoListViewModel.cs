/*
 * Picks an operation type for an order, limited to types whose CdModelo equals
 * TipoMovimento.ModeloNfe and sorted by Descricao. Text filtering narrows the list from
 * TipoMovimentoListOriginal. A selection writes the type and its code into the Pedido. Both
 * selecting and going back return to PedidoPagerNfeViewModel with ModoPesquisa set true.
 */
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class TipoMovimentoListViewModel : BaseViewModel<Pedido>
    {
        private readonly IDataService<TipoMovimento> _dataService;
        private Pedido _pedido;
        private List<TipoMovimento> _tipoMovimentoList;
        private List<TipoMovimento> _tipoMovimentoListOriginal;

        public List<TipoMovimento> TipoMovimentoList
        {
            get => _tipoMovimentoList;
            set => RaiseAndSetIfChanged(ref _tipoMovimentoList, value);
        }

        public List<TipoMovimento> TipoMovimentoListOriginal
        {
            get => _tipoMovimentoListOriginal;
            set => RaiseAndSetIfChanged(ref _tipoMovimentoListOriginal, value);
        }

        public TipoMovimentoListViewModel(IDataServiceFactory dataServiceFactory, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<TipoMovimento>();
        }

        public void FiltraTipoMovimento(IEnumerable<char> text)
        {
            var clean = new string(text.ToArray());
            // The match is a case-insensitive substring test. Empty text restores the full list,
            // and a null Descricao counts as empty.
            TipoMovimentoList = TipoMovimentoListOriginal.Where(t => (t.Descricao ?? "").ToUpper().Contains((clean ?? "").ToUpper())).ToList();
        }

        public override async void Prepare(Pedido pedido)
        {
            _pedido = pedido;
            // Both properties point to the same list, and filtering replaces only
            // TipoMovimentoList.
            TipoMovimentoList = await _dataService.Get<string>(t => t.CdModelo == TipoMovimento.ModeloNfe, t => t.Descricao);
            TipoMovimentoListOriginal = TipoMovimentoList;
            base.Prepare(pedido);
        }

        public MvxCommand<TipoMovimento> SelecionaTipoMovimento => new MvxCommand<TipoMovimento>(DoSelecionaTipoMovimento);

        private void DoSelecionaTipoMovimento(TipoMovimento tipoMovimento)
        {
            _pedido.TipoMovimento = tipoMovimento;
            _pedido.CdTipoMovimento = tipoMovimento.CdTipoMovimento;
            // Selection reuses the back path, so it ends on the NFe pager with ModoPesquisa set,
            // just like pressing back.
            VoltarPressionado();
        }

        public override void VoltarPressionado()
        {
            _pedido.ModoPesquisa = true;
            NavigationService.Navigate<PedidoPagerNfeViewModel, Pedido>(_pedido);
        }
    }
}
