/*
 * Tests of the app shell: which home actions and side-menu entries a given configuration, seller
 * and company allow, and whether each menu entry and menu command opens its screen. They also
 * check that the info, device-name and settings screens save to the local database, and that
 * first-time setup from the login screen is followed by automatic sync with a local back-office
 * server. Cadastro builds the seeding delegate passed to Aplicativo.Entrar, and Menu finds the
 * navigation view the tests click through.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.Support.Design.Widget;
using Android.Widget;
using GardaRen.Core;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using GardaRen.Droid;
using GardaRen.Core.Services;
using GardaRen.Droid.Fragments;
using MvvmCross;
using SQLite;
using Xunit;
using AMenuItem = Android.Views.MenuItem;

namespace GardaRen.Tests
{
    public class ShellTests
    {
        // Empresa, configuração (ajustada por quem chama) e a vendedora Ana (senha ABC1).
        public static Func<SQLiteAsyncConnection, Task> Cadastro(Action<Configuracao> ajuste = null, Action<Funcionario> vendedor = null,
            Action<Empresa> empresa = null)
        {
            // A delegate is returned instead of seeding directly, so Entrar runs it against the
            // app's own database; each adjustment is applied before the inserts, so it reaches the
            // stored rows.
            return async db =>
            {
                var e = new Empresa { CdEmpresa = 1, Nome = "Garda Distribuidora", Cnpj = "11222333000181" };
                empresa?.Invoke(e);
                var c = new Configuracao { CdConfiguracao = 1, CdEmpresa = 1, TipoPedido = TipoPedido.PedidoExterno };
                ajuste?.Invoke(c);
                var f = new Funcionario { CdFuncionario = 1, Nome = "Ana", Senha = "ABC1" };
                vendedor?.Invoke(f);
                await db.InsertAsync(e);
                await db.InsertAsync(c);
                await db.InsertAsync(f);
            };
        }

        public static NavigationView Menu(Aplicativo app)
        {
            // First throws if the menu fragment is not yet on the presenter stack.
            var fragmento = (MenuFragment)app.Presenter.Pilha.First(t => t.View is MenuFragment).View;
            return fragmento.View.FindViewById<NavigationView>(Resource.Id.navigation_view);
        }

        /// <summary>
        /// Casting to the concrete Android menu item gives access to IsVisible.
        /// </summary>
        private static bool Visivel(Aplicativo app, int id) => ((AMenuItem)Menu(app).Menu.FindItem(id)).IsVisible;

        [Fact]
        public async Task InicioExibeSoAsAcoesQueAConfiguracaoPermite()
        {
            // Budgets and stock counting are on, and the seller is blocked from registering
            // people, so new-person is hidden.
            var app = await Aplicativo.Entrar(Cadastro(c =>
            {
                c.OrcamentoTablet = true;
                c.ContEstoqueTablet = true;
            }, f => f.BloqueiaCadastroPessoa = true));
            var home = app.Tela<HomeViewModel>();
            Assert.True(home.ExibeNovoPedido && home.ExibeNovoOrcamento && !home.ExibeNovaOrdemCompra && !home.ExibeNovaPessoa);
            Assert.True(home.ExibeContagemEstoque && !home.ExibeNovaOs && !home.ExibeNovoVeiculo && !home.ExibeNfe && !home.IsWeb);

            // Service-order mode swaps new order for service order and vehicle; the seller's
            // OcultaContagemEstoque hides counting even though the configuration enables it.
            app = await Aplicativo.Entrar(Cadastro(c =>
            {
                c.TipoPedido = TipoPedido.OrdemServico;
                c.OrdemCompraTablet = true;
                c.ContEstoqueTablet = true;
            }, f => f.OcultaContagemEstoque = true));
            home = app.Tela<HomeViewModel>();
            Assert.True(!home.ExibeNovoPedido && home.ExibeNovaOrdemCompra && home.ExibeNovaPessoa && home.ExibeNovaOs && home.ExibeNovoVeiculo);
            Assert.False(home.ExibeContagemEstoque);
            // The side menu follows the same rules as the home buttons.
            Assert.True(Visivel(app, Resource.Id.nav_ordem_servico) && Visivel(app, Resource.Id.nav_veiculo) && !Visivel(app, Resource.Id.nav_pedido));

            // ModuloConsulta hides every create action, even with budget and purchase-order flags
            // on.
            app = await Aplicativo.Entrar(Cadastro(c =>
            {
                c.ModuloConsulta = true;
                c.OrcamentoTablet = true;
                c.OrdemCompraTablet = true;
            }));
            home = app.Tela<HomeViewModel>();
            Assert.False(home.ExibeNovoPedido || home.ExibeNovoOrcamento || home.ExibeNovaOrdemCompra || home.ExibeNovaPessoa || home.ExibeNovaOs);
        }

        [Fact]
        public async Task MenuLateralAbreCadaTelaEOcultaAsQueAConfiguracaoNaoPermite()
        {
            // These flags and ModuloPos enable every entry in the list below.
            var app = await Aplicativo.Entrar(Cadastro(c =>
            {
                c.TrocaTablet = true;
                c.OrdemCompraTablet = true;
                c.ContEstoqueTablet = true;
                c.HabilitarVisitasTablet = true;
                c.ExibeComissaoTablet = true;
                c.ConsultaMovCprTablet = true;
                c.HabilitarProdutosEmPedidoTablet = true;
            }, empresa: e => e.ModuloPos = true));
            var menu = Menu(app);
            var itens = new (int Id, Type Tela)[]
            {
                (Resource.Id.nav_pedido, typeof(PedidoListViewModel)),
                (Resource.Id.nav_troca, typeof(PedidoListViewModel)),
                (Resource.Id.nav_ordem_compra, typeof(PedidoListViewModel)),
                (Resource.Id.nav_deletar_pedido_pos, typeof(DeletarPedidoPosViewModel)),
                (Resource.Id.nav_pessoa, typeof(PessoaListViewModel)),
                (Resource.Id.nav_produto, typeof(ProdutoListViewModel)),
                (Resource.Id.nav_contagem_estoque, typeof(ContagemEstoqueViewModel)),
                (Resource.Id.nav_visita, typeof(VisitaListViewModel)),
                (Resource.Id.nav_comissao, typeof(ComissaoListViewModel)),
                (Resource.Id.nav_mov_contas, typeof(MovContasListViewModel)),
                (Resource.Id.nav_rel1, typeof(RelatorioProdutoPedidoViewModel)),
                (Resource.Id.nav_settings, typeof(SettingsViewModel)),
                (Resource.Id.nav_footer, typeof(FuncionarioViewModel)),
                (Resource.Id.nav_helpfeedback, typeof(InfoViewModel)),
                (Resource.Id.nav_home, typeof(HomeViewModel)),
            };
            // Each selection waits for the exact view-model type on top before the next one;
            // nav_home comes last and returns to the start screen.
            foreach (var item in itens)
            {
                menu.SelecionarItem(item.Id);
                await app.Esperar(() => app.Topo.ViewModel?.GetType() == item.Tela);
            }
            // Web-mode and service-order entries stay hidden under this configuration.
            Assert.All(new[] { Resource.Id.nav_movimento, Resource.Id.nav_nfe, Resource.Id.nav_inutilizar_faixa, Resource.Id.nav_ordem_servico,
                Resource.Id.nav_veiculo }, id => Assert.False(Visivel(app, id)));

            // Os do modo Web e O.S., ocultos aqui, pelos comandos do menu
            var comandos = app.Tela<MenuViewModel>();
            // Running the menu commands opens those screens even though their entries are hidden.
            foreach (var (comando, tela) in new (MvvmCross.Commands.IMvxCommand, Type)[]
            {
                (comandos.ShowMovimentoCommand, typeof(PedidoPdvListViewModel)),
                (comandos.ShowNfeCommand, typeof(PedidoNfeListViewModel)),
                (comandos.ShowInutilizarFaixaCommand, typeof(InutilizarFaixaViewModel)),
                (comandos.ShowOrdemServicoCommand, typeof(OrdemServicoListViewModel)),
                (comandos.ShowVeiculoCommand, typeof(VeiculoListViewModel)),
            })
            {
                comando.Execute(null);
                await app.Esperar(() => app.Topo.ViewModel?.GetType() == tela);
            }
        }

        [Fact]
        public async Task InformacoesDaEmpresaNomeDoDispositivoEConfiguracaoPorDentro()
        {
            var app = await Aplicativo.Entrar(Cadastro());
            app.Tela<HomeViewModel>().GoToInfoCommand.Execute();
            var info = await app.Esperar<InfoViewModel>();
            await app.Esperar(() => info.Empresa != null);
            Assert.Equal(("Garda Distribuidora", "11222333000181"), (info.Empresa.Nome, info.Empresa.Cnpj));

            Menu(app).SelecionarItem(Resource.Id.nav_footer);
            var funcionario = await app.Esperar<FuncionarioViewModel>();
            await app.Esperar(() => Aplicativo.Campo(funcionario, "_config") != null);
            funcionario.NomeDispositivo = "Tablet da Ana";
            funcionario.Salvar.Execute();
            // Checked right after Execute without waiting, so the message must be shown
            // synchronously; the database write is awaited next.
            Assert.Contains(UserDialogs.Mostrados, m => m.Mensagem == "O nome do dispositivo foi salvo");
            await app.Esperar(() => app.Banco.GetAsync<Configuracao>(1).Result.NomeDispositivo == "Tablet da Ana");

            Menu(app).SelecionarItem(Resource.Id.nav_settings);
            var settings = await app.Esperar<SettingsViewModel>();
            // The settings screen shows "Não sincronizado" while no sync has happened.
            await app.Esperar(() => settings.DhUltimaSincronizacao == "Não sincronizado");
            settings.CaminhoBase = "http://127.0.0.1";
            settings.PortaBase = 3100;
            settings.SelectedItemImpressao = new ItemRadio(1, "80mm");
            settings.Save.Execute();
            await app.Esperar(() => UserDialogs.Mostrados.Any(m => m.Mensagem == "A configuração foi salva com sucesso."));
            var config = await app.Banco.GetAsync<Configuracao>(1);
            // Saving the settings keeps the device name saved earlier; radio item 1 is stored as
            // TamanhoImpressao 1.
            Assert.Equal(("http://127.0.0.1", 3100, 1, "Tablet da Ana"), (config.CaminhoBase, config.PortaBase, config.TamanhoImpressao, config.NomeDispositivo));
        }

        [Fact]
        public async Task ConfiguraPeloLoginESincronizaSozinhoNoIntervalo()
        {
            // seed fills the server's data, so the first sync brings sellers.
            var servidor = await GardaRen.Stubs.Server.ServidorRetaguarda.Iniciar(Directory.CreateTempSubdirectory("servidor").FullName, 0, seed: true);
            Aplicativo app = null;
            try
            {
                app = await Aplicativo.Iniciar();
                ((Android.App.Activity)app.Topo.View).FindViewById<Button>(Resource.Id.BtnConfiguracao).Clicar();
                var tela = await app.Esperar<SettingsInicialViewModel>();
                await app.Esperar(() => tela.PortaBase == 3000);
                Assert.Equal(("http://", 120), (tela.CaminhoBase, tela.TimeoutSincronizacao));
                tela.CaminhoBase = "http://127.0.0.1";
                // The port is taken from the server's bound URL.
                tela.PortaBase = new Uri(servidor.Urls.First()).Port;
                // A one-second interval makes the automatic sync run soon after saving.
                tela.SegundosSincronizacao = 1;
                tela.SelectedItemTipoImpressao = new ItemRadio(1, "Aplicativo");
                tela.Save.Execute();

                await app.Esperar(() => UserDialogs.Mostrados.Any(m => m.Titulo == "Configuração salva"));
                var config = await app.Banco.GetAsync<Configuracao>(1);
                Assert.Equal((1, 1, false), (config.SegundosSincronizacao, config.TipoImpressao, config.IsWeb));
                Assert.Equal(TipoPedido.PedidoExterno, Global.TipoPedido);

                // Funcionario rows appear only after a sync the app runs by itself, since no sync
                // command is executed.
                await app.Esperar(() => app.Banco.Table<Funcionario>().CountAsync().Result > 0, 20);
                var tablets = await new HttpClient().GetStringAsync(servidor.Urls.First() + "/tablet_autorizado");
                // The tablet's serial must appear in the server's authorized list, compared
                // case-insensitively.
                Assert.Contains((await app.Banco.GetAsync<Configuracao>(1)).SerialTablet, tablets, StringComparison.OrdinalIgnoreCase);
            }
            finally
            {
                Mvx.Resolve<ITaskService>().StartTask(0, null, null, null, null, true);
                // The server is stopped only after both sync flags read false.
                await app.Esperar(() => !Global.Sincronizando && !Mvx.Resolve<IFetchDataService>().Sincronizando);
                await servidor.StopAsync();
            }
        }
    }
}
