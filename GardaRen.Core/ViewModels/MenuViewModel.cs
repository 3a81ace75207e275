/*
 * Backs the app's navigation menu: each Show*Command wraps a method that opens one screen through
 * NavigationService. Several screens get a fresh model object as their navigation parameter. Flags
 * set on it select a mode, so the same PedidoListViewModel serves orders, exchanges and purchase
 * orders. Each command property builds a new MvxCommand on every read. The Navigate calls are not
 * awaited, so each handler returns while navigation may still be in progress. SairCommand clears
 * the stored user before returning to login.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;

namespace GardaRen.Core.ViewModels
{
    public class MenuViewModel : BaseViewModel
    {

        public MenuViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {

        }

        #region HOME
        public IMvxCommand ShowHomeCommand => new MvxCommand(ShowHomeExecuted);

        private void ShowHomeExecuted()
        {
            NavigationService.Navigate<HomeViewModel>();
        }
        #endregion

        #region MOVIMENTO
        public IMvxCommand ShowMovimentoCommand => new MvxCommand(ShowMovimentoExecuted);

        private void ShowMovimentoExecuted()
        {
            // The empty Pedido only fills the parameter that PedidoPdvListViewModel requires; none
            // of its fields is set here, and ShowNfeExecuted does the same for the NF-e list.
            NavigationService.Navigate<PedidoPdvListViewModel, Pedido>(new Pedido());
        }

        public IMvxCommand ShowNfeCommand => new MvxCommand(ShowNfeExecuted);

        private void ShowNfeExecuted()
        {
            NavigationService.Navigate<PedidoNfeListViewModel, Pedido>(new Pedido());
        }

        public IMvxCommand ShowInutilizarFaixaCommand => new MvxCommand(ShowInutilizarFaixaExecuted);

        private void ShowInutilizarFaixaExecuted()
        {
            NavigationService.Navigate<InutilizarFaixaViewModel>();
        }

        public IMvxCommand ShowDeletarPedidoPosCommand => new MvxCommand(ShowDeletarPedidoPosExecuted);

        private void ShowDeletarPedidoPosExecuted()
        {
            NavigationService.Navigate<DeletarPedidoPosViewModel>();
        }
        
        public IMvxCommand ShowPedidoCommand => new MvxCommand(ShowPedidoExecuted);

        private void ShowPedidoExecuted()
        {
            // Global.TipoPedido picks the order list. PedidoInterno opens
            // PedidoInternoListViewModel, which takes no parameter; every other value opens
            // PedidoListViewModel with a plain Pedido.
            if (Global.TipoPedido == TipoPedido.PedidoInterno)
                NavigationService.Navigate<PedidoInternoListViewModel>();
            else
                NavigationService.Navigate<PedidoListViewModel, Pedido>(new Pedido());
        }

        public IMvxCommand ShowTrocaCommand => new MvxCommand(ShowTrocaExecuted);

        private void ShowTrocaExecuted()
        {
            // Opens the same list as the default branch of ShowPedidoExecuted, but with TrocaAtiva
            // set to true on the parameter; that flag is the only difference.
            NavigationService.Navigate<PedidoListViewModel, Pedido>(new Pedido
                {TrocaAtiva = true});
        }

        public IMvxCommand ShowOrdemCompraCommand => new MvxCommand(ShowOrdemCompraExecuted);

        private void ShowOrdemCompraExecuted()
        {

            // Same list again, this time with OrdemCompraAtiva set to true on the parameter
            // instead of TrocaAtiva.
            NavigationService.Navigate<PedidoListViewModel, Pedido>(new Pedido
            {OrdemCompraAtiva = true});
        }

        public IMvxCommand ShowOrdemServicoCommand => new MvxCommand(ShowOrdemServicoExecuted);

        private void ShowOrdemServicoExecuted()
        {
            NavigationService.Navigate<OrdemServicoListViewModel, OrdemServico>(new OrdemServico());
        }
        #endregion

        #region CADASTRO
        public IMvxCommand ShowPessoaCommand => new MvxCommand(ShowPessoaExecuted);

        private void ShowPessoaExecuted()
        {
            // PessoaListViewModel is typed to take a Pedido parameter, so an empty Pedido is sent
            // rather than a person object.
            NavigationService.Navigate<PessoaListViewModel, Pedido>(new Pedido());
        }

        public IMvxCommand ShowVeiculoCommand => new MvxCommand(ShowVeiculoExecuted);

        private void ShowVeiculoExecuted()
        {
            // VeiculoListViewModel takes an OrdemServico parameter, the same type the
            // service-order list receives.
            NavigationService.Navigate<VeiculoListViewModel, OrdemServico> (new OrdemServico());
        }

        public IMvxCommand ShowProdutoCommand => new MvxCommand(ShowProdutoExecuted);

        private void ShowProdutoExecuted()
        {
            NavigationService.Navigate<ProdutoListViewModel, Produto>(new Produto());
        }

        public IMvxCommand ShowContagemEstoqueCommand => new MvxCommand(ShowContagemEstoqueExecuted);

        private void ShowContagemEstoqueExecuted()
        {
            // ContagemEstoqueViewModel takes a Produto parameter, like ProdutoListViewModel above,
            // and gets an empty one.
            NavigationService.Navigate<ContagemEstoqueViewModel, Produto>(new Produto());
        }

        public IMvxCommand ShowVisitaCommand => new MvxCommand(ShowVisitaExecuted);

        private void ShowVisitaExecuted()
        {
            NavigationService.Navigate<VisitaListViewModel, Visita>(new Visita());
        }
        #endregion

        #region FINANCEIRO
        public IMvxCommand ShowComissaoCommand => new MvxCommand(ShowComissaoExecuted);

        private void ShowComissaoExecuted()
        {
            NavigationService.Navigate<ComissaoListViewModel, MovComissao>(new MovComissao());
        }

        public IMvxCommand ShowMovContasCommand => new MvxCommand(ShowMovContasExecuted);

        private void ShowMovContasExecuted()
        {
            NavigationService.Navigate<MovContasListViewModel, MovCpr>(new MovCpr());
        }

        #endregion

        #region CONFIGURAÇÕES

        public IMvxCommand ShowSettingCommand => new MvxCommand(ShowSettingsExecuted);

        private void ShowSettingsExecuted()
        {
            NavigationService.Navigate<SettingsViewModel>();
        }

        public IMvxCommand ShowHelpCommand => new MvxCommand(ShowHelpExecuted);

        private void ShowHelpExecuted()
        {
            NavigationService.Navigate<InfoViewModel>();
        }
        #endregion

        #region RELATORIOS
        public IMvxCommand ShowRelatorioProdutosPedidoCommand => new MvxCommand(ShowRelatorioProdutosPedidoExecuted);

        private void ShowRelatorioProdutosPedidoExecuted()
        {
            NavigationService.Navigate<RelatorioProdutoPedidoViewModel, RelatorioProdutoPedido>(new RelatorioProdutoPedido());
        }
        #endregion

        public IMvxCommand SairCommand => new MvxCommand(SairExecuted);

        private void SairExecuted()
        {
            // The saved user code, name and password in Settings are cleared first, and only then
            // is the login screen opened.
            Settings.CodigoUsuario = null;
            Settings.NomeUsuario = null;
            Settings.SenhaUsuario = null;
            NavigationService.Navigate<LoginViewModel>();
        }
        public IMvxCommand ShowFuncionarioCommand => new MvxCommand(ShowFuncionarioExecuted);

        private void ShowFuncionarioExecuted()
        {
            NavigationService.Navigate<FuncionarioViewModel>();
        }
        public IMvxCommand ShowRecyclerCommand => new MvxCommand(ShowRecyclerExecuted);

        private void ShowRecyclerExecuted()
        {
        }
        public IMvxCommand ShowViewPagerCommand => new MvxCommand(ShowViewPagerExecuted);

        private void ShowViewPagerExecuted()
        {
        }
    }
}
