/*
 * Drives the drawer menu in navigation_frame. OnCreateView inflates the bound navigation layout,
 * routes item selection to Seleciona and registers the fragment on MainActivity so HomeFragment
 * can ask for a refresh. AtualizaItens sets each optional item's visibility from Global settings,
 * both on every resume and on request, and does nothing without a view. Seleciona closes the
 * drawer and runs the MenuViewModel command for the item id.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.Helpers;
using GardaRen.Core;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Activities;

namespace GardaRen.Droid.Fragments
{
    // Menu lateral do MainActivity: cada item executa o comando do MenuViewModel
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.navigation_frame, false)]
    [Register("gardaren.droid.fragments.MenuFragment")]
    public class MenuFragment : MvxFragment<MenuViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.fragment_navigation, null);

            // Selection is wired in code, so a menu item id needs a case in Seleciona to do
            // anything.
            view.FindViewById<NavigationView>(Resource.Id.navigation_view).NavigationItemSelected += (s, e) => Seleciona(e.MenuItem);

            ((MainActivity)Activity).MenuFragment = this;

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Reapplies visibility each time the fragment resumes, so Global changes made
            // elsewhere show up when the menu is back.
            AtualizaItens();
        }

        // Exibe só os itens que o modo e as opções da configuração permitem
        public void AtualizaItens()
        {
            // View is null before creation or after destruction; the menu is then null and nothing
            // is changed.
            var menu = View?.FindViewById<NavigationView>(Resource.Id.navigation_view).Menu;
            if (menu == null)
            {
                return;
            }
            // Items not set below, such as home, product, settings, help, footer and exit, keep
            // the visibility they already have.
            var web = Global.IsWeb;
            var tipo = Global.TipoPedido;
            // Example: with OrdemServico, nav_pedido is hidden and nav_ordem_servico is shown,
            // plus nav_veiculo unless SemVeiculoOs; with Nenhum, neither order item shows.
            var os = tipo == TipoPedido.OrdemServico;
            // Fiscal items need web mode; with web and only ModuloNfe on, nav_nfe and
            // nav_inutilizar_faixa show but nav_movimento does not.
            menu.FindItem(Resource.Id.nav_movimento).SetVisible(web && Global.ModuloNfce);
            menu.FindItem(Resource.Id.nav_nfe).SetVisible(web && Global.ModuloNfe);
            menu.FindItem(Resource.Id.nav_inutilizar_faixa).SetVisible(web && (Global.ModuloNfe || Global.ModuloNfce));
            menu.FindItem(Resource.Id.nav_deletar_pedido_pos).SetVisible(Global.ModuloPos);
            menu.FindItem(Resource.Id.nav_pedido).SetVisible(!os && tipo != TipoPedido.Nenhum);
            menu.FindItem(Resource.Id.nav_troca).SetVisible(Global.ExibeTroca);
            menu.FindItem(Resource.Id.nav_ordem_compra).SetVisible(Global.ExibeOrdemCompra);
            menu.FindItem(Resource.Id.nav_ordem_servico).SetVisible(os);
            menu.FindItem(Resource.Id.nav_veiculo).SetVisible(os && !Global.SemVeiculoOs);
            // Only PedidoInterno mode hides nav_pessoa.
            menu.FindItem(Resource.Id.nav_pessoa).SetVisible(tipo != TipoPedido.PedidoInterno);
            // With the module on, a null Vendedor does not hide stock counting; only
            // OcultaContagemEstoque equal to true does.
            menu.FindItem(Resource.Id.nav_contagem_estoque).SetVisible(Global.ModuloContagemEstoque && Global.Vendedor?.OcultaContagemEstoque != true);
            menu.FindItem(Resource.Id.nav_visita).SetVisible(Global.HabilitarVisitasTablet);
            menu.FindItem(Resource.Id.nav_comissao).SetVisible(Global.ExibeComissaoTablet);
            menu.FindItem(Resource.Id.nav_mov_contas).SetVisible(Global.ConsultaMovCprTablet);
            menu.FindItem(Resource.Id.nav_rel1).SetVisible(Global.HabilitarProdutosEmPedidoTablet);
        }

        /// <summary>
        /// Closes the drawer first, then runs the command for the item id; an id with no case only
        /// closes the drawer.
        /// </summary>
        private void Seleciona(IMenuItem item)
        {
            ((MainActivity)Activity).DrawerLayout.CloseDrawers();

            switch (item.ItemId)
            {
                case Resource.Id.nav_home: ViewModel.ShowHomeCommand.Execute(); break;
                case Resource.Id.nav_movimento: ViewModel.ShowMovimentoCommand.Execute(); break;
                case Resource.Id.nav_nfe: ViewModel.ShowNfeCommand.Execute(); break;
                case Resource.Id.nav_inutilizar_faixa: ViewModel.ShowInutilizarFaixaCommand.Execute(); break;
                case Resource.Id.nav_deletar_pedido_pos: ViewModel.ShowDeletarPedidoPosCommand.Execute(); break;
                case Resource.Id.nav_pedido: ViewModel.ShowPedidoCommand.Execute(); break;
                case Resource.Id.nav_troca: ViewModel.ShowTrocaCommand.Execute(); break;
                case Resource.Id.nav_ordem_compra: ViewModel.ShowOrdemCompraCommand.Execute(); break;
                case Resource.Id.nav_ordem_servico: ViewModel.ShowOrdemServicoCommand.Execute(); break;
                case Resource.Id.nav_pessoa: ViewModel.ShowPessoaCommand.Execute(); break;
                case Resource.Id.nav_veiculo: ViewModel.ShowVeiculoCommand.Execute(); break;
                case Resource.Id.nav_produto: ViewModel.ShowProdutoCommand.Execute(); break;
                case Resource.Id.nav_contagem_estoque: ViewModel.ShowContagemEstoqueCommand.Execute(); break;
                case Resource.Id.nav_visita: ViewModel.ShowVisitaCommand.Execute(); break;
                case Resource.Id.nav_comissao: ViewModel.ShowComissaoCommand.Execute(); break;
                case Resource.Id.nav_mov_contas: ViewModel.ShowMovContasCommand.Execute(); break;
                case Resource.Id.nav_rel1: ViewModel.ShowRelatorioProdutosPedidoCommand.Execute(); break;
                case Resource.Id.nav_settings: ViewModel.ShowSettingCommand.Execute(); break;
                case Resource.Id.nav_helpfeedback: ViewModel.ShowHelpCommand.Execute(); break;
                case Resource.Id.nav_footer: ViewModel.ShowFuncionarioCommand.Execute(); break;
                // Exit is the one item that also acts on the activity: MainActivity is finished
                // right after SairCommand is executed.
                case Resource.Id.nav_sair:
                    ViewModel.SairCommand.Execute();
                    Activity.Finish();
                    break;
            }
        }
    }
}
