/*
 * Loads the active payment conditions for a picker screen, filters them by description text, and
 * sends the user back to the screen that opened it. Prepare takes the Pedido, reads its two
 * search-mode flags and fetches the list. FiltraPessoas narrows a copy of the loaded list.
 * DoSelecionaCondicao and VoltarPressionado use the same flags and Global.TipoPedido to choose
 * where to navigate.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class CondicaoListViewModel : BaseViewModel<Pedido>
    {
        IDataService<CondicaoPagamento> _dataService;
        private IDialogService _dialogService;
        private Pedido _pedido;
        private List<CondicaoPagamento> _condicaoList;
        /// <summary>
        /// Holds the full fetched list so that each filter starts from every item rather than from
        /// the previous result.
        /// </summary>
        private List<CondicaoPagamento> _condicaoListOriginal;
        private bool _modoPesquisa { get; set; }
        private bool _modoPesquisaOS { get; set; }



        public List<CondicaoPagamento> CondicaoList
        {
            get { return _condicaoList; }
            set { RaiseAndSetIfChanged(ref _condicaoList, value); }
        }

        public List<CondicaoPagamento> CondicaoListOriginal
        {
            get { return _condicaoListOriginal; }
            set { RaiseAndSetIfChanged(ref _condicaoListOriginal, value); }
        }

        public CondicaoListViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<CondicaoPagamento>();
            _dialogService = dialogService;
        }

        public void FiltraPessoas(IEnumerable<char> text)
        {
            string search = new string(text.ToArray());

            // Matching is a case-insensitive substring test on Descricao, and inactive items are
            // excluded again. A null description or search counts as empty, so an empty search
            // returns every active item; for example "vis" matches "A VISTA". This needs Prepare's
            // fetch to have completed first.
            CondicaoList = CondicaoListOriginal.Where(p => !p.Inativo && (p.Descricao ?? "").ToUpper().Contains((search ?? "").ToUpper())).ToList();
        }

        public override async void Prepare(Pedido pedido)
        {
            // With a null Pedido both flags stay false, so selecting does nothing and back goes to
            // Home.
            if (pedido != null)
            {
                _modoPesquisa = pedido.ModoPesquisa;

                _modoPesquisaOS = pedido.ModoPesquisaOrdemServico;
            }

            _pedido = pedido;

            var obj = await _dataService.Get<CondicaoPagamento>(w => w.Inativo == false);
            CondicaoList = obj;
            // Both properties now refer to the same list. Filtering assigns a new list to
            // CondicaoList, so the original stays complete.
            CondicaoListOriginal = CondicaoList;

            base.Prepare(pedido);
        }

        public MvxCommand<CondicaoPagamento> SelecionaCondicao => new MvxCommand<CondicaoPagamento>(DoSelecionaCondicao);

        /// <summary>
        /// The two flags are checked independently, so when both are set the Pedido and its
        /// OrdemServico are both updated and two navigations are requested.
        /// </summary>
        void DoSelecionaCondicao(CondicaoPagamento elemento)
        {
            if (_modoPesquisa)
            {
                _pedido.CondicaoPagamento = elemento;
                // Keeps the external code alongside the selected object.
                _pedido.CdCondicaoPagamento = elemento.CdCondicaoPagamentoExterno;

                if (Global.TipoPedido == TipoPedido.Web)
                {
                    if (_pedido.ModoPesquisaNfe)
                    {
                        //Caso Seja NFe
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


            if (_modoPesquisaOS)
            {
                _pedido.OrdemServico.CondicaoPagamento = elemento;
                _pedido.OrdemServico.CdCondicaoPagamento = elemento.CdCondicaoPagamentoExterno;

                NavigationService.Navigate<OrdemServicoPagerViewModel, OrdemServico>(_pedido.OrdemServico);
            }
        }

        /// <summary>
        /// Uses the same routing as selection but leaves the Pedido unchanged. The Pedido search
        /// mode takes precedence over the service-order mode, and with neither flag set the user
        /// returns to Home.
        /// </summary>
        public override void VoltarPressionado()
        {
            if (_modoPesquisa)
            {
                if (Global.TipoPedido == TipoPedido.Web)
                {
                    if (_pedido.ModoPesquisaNfe)
                        NavigationService.Navigate<PedidoPagerNfeViewModel, Pedido>(_pedido);
                    else
                        NavigationService.Navigate<PedidoPagerPdvViewModel, Pedido>(_pedido);
                }
                else
                {
                    NavigationService.Navigate<PedidoPagerViewModel, Pedido>(_pedido);
                }
            }
            else if (_modoPesquisaOS)
            {
                NavigationService.Navigate<OrdemServicoPagerViewModel, OrdemServico>(_pedido.OrdemServico);
            }
            else
            {
                NavigationService.Navigate<HomeViewModel>();
            }
        }
    }
}
