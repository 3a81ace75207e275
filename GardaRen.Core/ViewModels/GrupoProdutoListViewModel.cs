/*
 * Lists product groups built from the Produto table. It serves two flows: product search, and
 * adding products to an order. Prepare saves the order's search-mode flag and queries the distinct
 * group code and description pairs. Selection and the back button both branch on that saved flag.
 * In search mode they open the product list with a new filter object. Otherwise they go to the
 * internal or regular add-product screen, based on Global.TipoPedido.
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
    public class GrupoProdutoListViewModel : BaseViewModel<Pedido>
    {
        /// <summary>
        /// Typed to Produto because the groups are read from the Produto table.
        /// Query&lt;GrupoProduto&gt; maps the aliased columns onto GrupoProduto.
        /// </summary>
        private IDataService<Produto> _dataService;
        private IDialogService _dialogService;
        private Pedido _pedido;
        /// <summary>
        /// A snapshot taken in Prepare; later changes to the order's flag do not change the
        /// routing.
        /// </summary>
        private bool _modoPesquisa;
        private List<GrupoProduto> _grupoProdutoList;
        public List<GrupoProduto> GrupoProdutoList
        {
            get => _grupoProdutoList;
            set =>
                this.RaiseAndSetIfChanged(ref _grupoProdutoList, value);
        }

        private List<GrupoProduto> _grupoProdutoListOriginal;
        public List<GrupoProduto> GrupoProdutoListOriginal
        {
            get => _grupoProdutoListOriginal;
            set =>
                this.RaiseAndSetIfChanged(ref _grupoProdutoListOriginal, value);
        }

        public GrupoProdutoListViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Produto>();
            _dialogService = dialogService;
        }

        public void FiltraGrupoProdutos(IEnumerable<char> text)
        {
            var clean = new string(text.ToArray());
            // Upper-cases both sides, so matching ignores case; a null Descricao counts as empty.
            this.GrupoProdutoList = this.GrupoProdutoListOriginal.Where(p => (p.Descricao ?? "").ToUpper().Contains((clean ?? "").ToUpper())).ToList();
        }
        public override async void Prepare(Pedido pedido)
        {
            _pedido = pedido;
            _modoPesquisa = _pedido.ModoPesquisa;
            // Only products with NaoListado 0 or NULL and a group code above 0 count. DISTINCT
            // applies to the code and description pair, so one code with two descriptions appears
            // twice.
            GrupoProdutoList = await _dataService.Query<GrupoProduto>("SELECT DISTINCT CdGrupo AS CdGrupoProduto, DescricaoGrupo AS Descricao FROM Produto WHERE (NaoListado = 0 OR NaoListado IS NULL) AND CdGrupo > 0");
            // Both properties share one list until a filter assigns a new one.
            GrupoProdutoListOriginal = GrupoProdutoList;
            base.Prepare(pedido);
        }

        #region Commands

        public MvxCommand<GrupoProduto> SelecionaGrupoProduto => new MvxCommand<GrupoProduto>(DoSelecionaGrupoProduto);
        private void DoSelecionaGrupoProduto(GrupoProduto elemento)
        {
            if (_modoPesquisa)
            {
                // The subgroup filter comes from the order when there is one, and is 0 otherwise.
                NavigationService.Navigate<ProdutoListViewModel, Produto>(new Produto() { CdGrupoProdutoFiltro = elemento.CdGrupoProduto, CdSubgrupoProdutoFiltro = _pedido != null ? _pedido.CdSubgrupoProdutoFiltro : 0 });
            }
            else
            {
                // In order mode the chosen group is stored on the order itself, so the add-product
                // screen can read it.
                _pedido.CdGrupoProdutoFiltro = elemento.CdGrupoProduto;
                if (Global.TipoPedido == TipoPedido.PedidoInterno)
                {
                    NavigationService.Navigate<ProdutoListaAdicaoPedidoInternoViewModel, Pedido>(_pedido);
                }
                else
                {
                    NavigationService.Navigate<ProdutoListaAdicaoViewModel, Pedido>(_pedido);
                }
            }
        }

        public override void VoltarPressionado()
        {
            if (_modoPesquisa)
            {
                // Going back from search passes group filter 0, not the group last selected.
                NavigationService.Navigate<ProdutoListViewModel, Produto>(new Produto() { CdGrupoProdutoFiltro = 0 });
            }
            else
            {
                // Uses the same TipoPedido branching as selection, but leaves the order's group
                // filter unchanged.
                if (Global.TipoPedido == TipoPedido.PedidoInterno)
                {
                    NavigationService.Navigate<ProdutoListaAdicaoPedidoInternoViewModel, Pedido>(_pedido);
                }
                else
                {
                    NavigationService.Navigate<ProdutoListaAdicaoViewModel, Pedido>(_pedido);
                }
            }
        }

        #endregion
    }
}
