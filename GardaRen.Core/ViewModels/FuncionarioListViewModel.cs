/*
 * Lets the user pick an active employee as the salesperson of an order, then goes back to the
 * screen that asked for the choice. Prepare loads the employees and keeps two lists:
 * FuncionarioListOriginal holds the full load, and FuncionarioList holds what is shown.
 * FiltraPessoas rebuilds the shown list from the full one. Selecting an employee writes it onto
 * the order. Both selection and the back button send the user to the report screen or the internal
 * order pager, based on the order's ModoPesquisaRelProdutosPedido flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class FuncionarioListViewModel : BaseViewModel<Pedido>
    {
        private IDataService<Funcionario> _dataService;
        private IDialogService _dialogService;
        private Pedido _pedido;
        /// <summary>
        /// Shown subset; replaced with a new list on each filter.
        /// </summary>
        private List<Funcionario> _funcionarioList;
        /// <summary>
        /// Full loaded set that each filter starts from.
        /// </summary>
        private List<Funcionario> _funcionarioListOriginal;

        public List<Funcionario> FuncionarioList
        {
            get => _funcionarioList;
            set =>
                this.RaiseAndSetIfChanged(ref _funcionarioList, value);
        }
        public List<Funcionario> FuncionarioListOriginal
        {
            get => _funcionarioListOriginal;
            set =>
                this.RaiseAndSetIfChanged(ref _funcionarioListOriginal, value);
        }

        public FuncionarioListViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Funcionario>();
            _dialogService = dialogService;

        }

        public void FiltraPessoas(IEnumerable<char> text)
        {
            // Both sides are upper-cased, so the match ignores case: "ana" becomes "ANA" and
            // matches "MARIANA". A null Nome counts as empty, so empty text keeps every employee,
            // even unnamed ones.
            var clean = new string(text.ToArray());
            this.FuncionarioList = this.FuncionarioListOriginal.Where(p => (p.Nome ?? "").ToUpper().Contains((clean ?? "").ToUpper())).ToList();
        }

        public override async void Prepare(Pedido pedido)
        {
            _pedido = pedido;

            // Leaves out employees whose code is 0 and those marked inactive.
            var list = await _dataService.Get<Funcionario>(g => g.CdFuncionario != 0 && g.Inativo == false);

            this.FuncionarioList = list;
            // Both properties start as the same list instance. This holds up because filtering
            // assigns a new list to FuncionarioList and never changes the original.
            this.FuncionarioListOriginal = this.FuncionarioList;
            base.Prepare(pedido);
        }

        #region Commands

        public MvxCommand<Funcionario> SelecionaFuncionario => new MvxCommand<Funcionario>(DoSelecionaFuncionario);

        private void DoSelecionaFuncionario(Funcionario elemento)
        {
            // ModoPesquisa is set before navigating in both branches, so the receiving screen gets
            // the order in search mode.
            _pedido.ModoPesquisa = true;
            _pedido.Vendedor = elemento;
            _pedido.CdVendedor = elemento.CdFuncionario;

            // The report model is built from the filter values stored on the order. The chosen
            // employee's code goes in as CdFuncionario.
            if (_pedido.ModoPesquisaRelProdutosPedido)
            {
                RelatorioProdutoPedido model = new RelatorioProdutoPedido()
                {
                    CdPessoa = _pedido.CdPessoaFiltro,
                    OrigemFiltro = true,
                    DataInicioString = _pedido.DataInicioString,
                    DataFimString = _pedido.DataFimString,
                    CdProduto = _pedido.CdProdutoFiltro,
                    CdFuncionario = elemento.CdFuncionario,
                    TipoAgrupamento = _pedido.TipoAgrupamentoFiltro
                };

                NavigationService.Navigate<RelatorioProdutoPedidoViewModel, RelatorioProdutoPedido>(model);
            }
            else
            {
                NavigationService.Navigate<PedidoInternoPagerViewModel, Pedido>(_pedido);
            }
        }

        public override void VoltarPressionado()
        {
            // Going back also sets search mode, but it leaves the order's salesperson unchanged.
            _pedido.ModoPesquisa = true;
            if (_pedido.ModoPesquisaRelProdutosPedido)
            {
                RelatorioProdutoPedido model = new RelatorioProdutoPedido()
                {
                    CdPessoa = _pedido.CdPessoaFiltro,
                    OrigemFiltro = true,
                    DataInicioString = _pedido.DataInicioString,
                    DataFimString = _pedido.DataFimString,
                    CdProduto = _pedido.CdProdutoFiltro,
                    CdFuncionario = _pedido.CdFuncionarioFiltro,
                    TipoAgrupamento = _pedido.TipoAgrupamentoFiltro
                };
                NavigationService.Navigate<RelatorioProdutoPedidoViewModel, RelatorioProdutoPedido>(model);
            }
            else
            {
                NavigationService.Navigate<PedidoInternoPagerViewModel, Pedido>(_pedido);
            }
        }

        #endregion
    }
}
