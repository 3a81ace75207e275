/*
 * Shows one product's price table entries in a dialog. Prepare loads the product by
 * CdProdutoExterno and every TabelaPrecoProduto with the same code, stamping each entry with the
 * product's current cost and sale price. Selecting an entry hands it to the caller's
 * CallbackTabelaPrecoProduto, then closes the dialog through FecharDialog; back only closes it.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using System.Collections.Generic;

namespace GardaRen.Core.ViewModels
{
    public class TabelaPrecoProdutoViewModel : BaseViewModel<TabelaPrecoProduto>
    {
        private IDataService<TabelaPrecoProduto> _dataService;
        private IDataService<Produto> _dataServiceProduto;
        private TabelaPrecoProduto _tabelaPrecoParametro;

        private List<TabelaPrecoProduto> _tabelaPrecoList;
        public List<TabelaPrecoProduto> TabelaPrecoList
        {
            get { return _tabelaPrecoList; }
            set { RaiseAndSetIfChanged(ref _tabelaPrecoList, value); }
        }

        /// <summary>
        /// Set by the view to close the dialog; when null, closing does nothing.
        /// </summary>
        public Action FecharDialog { get; set; }

        public TabelaPrecoProdutoViewModel(IDataServiceFactory dataServiceFactory, IMvxNavigationService navigationService)
             : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<TabelaPrecoProduto>();
            _dataServiceProduto = dataServiceFactory.CreateFactory<Produto>();
        }

        /// <summary>
        /// Being async void, base.Prepare runs only after both lookups; every entry gets the same
        /// PrCusto and PrVenda since all share one product.
        /// </summary>
        public override async void Prepare(TabelaPrecoProduto tabelaPreco)
        {
            _tabelaPrecoParametro = tabelaPreco;

            var produto = await _dataServiceProduto.Get(tabelaPreco.CdProdutoExterno);
            var listaTabelaPreco = await _dataService.Get<TabelaPrecoProduto>(t => t.CdProdutoExterno == _tabelaPrecoParametro.CdProdutoExterno);

            this.TabelaPrecoList = listaTabelaPreco;
            foreach (var elemento in this.TabelaPrecoList)
            {
                elemento.PrecoCustoAtual = produto.PrCusto;
                elemento.PrecoVendaAtual = produto.PrVenda;
            }

            base.Prepare(tabelaPreco);
        }

        private void Finalizar(TabelaPrecoProduto v)
        {
            // The callback runs before the dialog closes, and either may be null without error.
            _tabelaPrecoParametro?.CallbackTabelaPrecoProduto?.Invoke(v);
            FecharDialog?.Invoke();
        }

        public MvxCommand<TabelaPrecoProduto> SelecionaTabelaPreco
        {
            get
            {
                return new MvxCommand<TabelaPrecoProduto>(Finalizar);
            }
        }

        public override void VoltarPressionado()
        {
            FecharDialog?.Invoke();
        }
    }
}
