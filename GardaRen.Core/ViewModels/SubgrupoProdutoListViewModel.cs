/*
 * Lists product subgroups, taken as distinct subgroup codes and descriptions from listed products,
 * optionally limited to the group set in the Pedido. In search mode, a choice opens
 * ProdutoListViewModel filtered by that subgroup and group. Otherwise the subgroup is written into
 * the Pedido and the product-adding screen for Global.TipoPedido is reopened. Text filtering
 * always works from the full list kept in SubgrupoProdutoListOriginal.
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
    public class SubgrupoProdutoListViewModel : BaseViewModel<Pedido>
    {
        private readonly IDataService<Produto> _dataService;
        private Pedido _pedido;
        private bool _modoPesquisa;
        private List<SubgrupoProduto> _subgrupoProdutoList;
        private List<SubgrupoProduto> _subgrupoProdutoListOriginal;

        public List<SubgrupoProduto> SubgrupoProdutoList
        {
            get => _subgrupoProdutoList;
            set => RaiseAndSetIfChanged(ref _subgrupoProdutoList, value);
        }

        public List<SubgrupoProduto> SubgrupoProdutoListOriginal
        {
            get => _subgrupoProdutoListOriginal;
            set => RaiseAndSetIfChanged(ref _subgrupoProdutoListOriginal, value);
        }

        public SubgrupoProdutoListViewModel(IDataServiceFactory dataServiceFactory, IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Produto>();
        }

        /// <summary>
        /// The match is a case-insensitive substring test using ToUpper. Empty text matches
        /// everything, and a null Descricao counts as empty.
        /// </summary>
        public void FiltraSubgrupoProdutos(IEnumerable<char> text)
        {
            var clean = new string(text.ToArray());
            SubgrupoProdutoList = SubgrupoProdutoListOriginal.Where(s => (s.Descricao ?? "").ToUpper().Contains((clean ?? "").ToUpper())).ToList();
        }

        public override async void Prepare(Pedido pedido)
        {
            _pedido = pedido;
            _modoPesquisa = pedido.ModoPesquisa;

            // Products with NaoListado set to anything but 0 or NULL are skipped, as are subgroup
            // codes of zero or less. A code stored with two descriptions appears twice.
            var sql = "SELECT DISTINCT CdSubGrupo AS CdSubgrupoProduto, DescricaoSubGrupo AS Descricao FROM Produto WHERE (NaoListado = 0 OR NaoListado IS NULL) AND CdSubGrupo > 0";
            if (pedido.CdGrupoProdutoFiltro > 0)
            {
                // The group condition is added only when a group filter above zero is set.
                sql += " AND CdGrupo = " + pedido.CdGrupoProdutoFiltro;
            }

            SubgrupoProdutoList = await _dataService.Query<SubgrupoProduto>(sql + " ORDER BY DescricaoSubGrupo");
            // Both properties hold the same list. Filtering assigns new lists to
            // SubgrupoProdutoList only, so the original stays complete.
            SubgrupoProdutoListOriginal = SubgrupoProdutoList;
            base.Prepare(pedido);
        }

        public MvxCommand<SubgrupoProduto> SelecionaSubgrupoProduto => new MvxCommand<SubgrupoProduto>(DoSelecionaSubgrupoProduto);

        private void DoSelecionaSubgrupoProduto(SubgrupoProduto elemento)
        {
            if (_modoPesquisa)
            {
                // The group filter is passed on as well, so the product list is narrowed by both
                // group and subgroup.
                NavigationService.Navigate<ProdutoListViewModel, Produto>(new Produto { CdSubgrupoProdutoFiltro = elemento.CdSubgrupoProduto, CdGrupoProdutoFiltro = _pedido.CdGrupoProdutoFiltro });
            }
            else
            {
                _pedido.CdSubgrupoProdutoFiltro = elemento.CdSubgrupoProduto;
                VoltarParaAdicao();
            }
        }

        public override void VoltarPressionado()
        {
            if (_modoPesquisa)
            {
                // Going back in search mode keeps only the group filter and drops any subgroup.
                NavigationService.Navigate<ProdutoListViewModel, Produto>(new Produto { CdGrupoProdutoFiltro = _pedido.CdGrupoProdutoFiltro });
            }
            else
            {
                VoltarParaAdicao();
            }
        }

        private void VoltarParaAdicao()
        {
            // Internal orders have their own adding screen. Every other order type uses
            // ProdutoListaAdicaoViewModel.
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
}
