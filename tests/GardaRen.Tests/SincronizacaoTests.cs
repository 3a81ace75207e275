/*
 * Drives the app end to end against a seeded back-office stub server. Each test starts the server
 * on a fresh temporary directory, starts the app, points it at the server and syncs. It then
 * checks both the tablet database and the server's rows. The helpers share the static
 * UserDialogs.Mostrados list of shown dialogs: they note its count before an action and then wait
 * only for dialogs added after that count with a success or error title. Office-side edits are
 * made through PATCH and POST calls, and server state is read back through GET queries that return
 * JSON arrays. Tests that start the background sync reset the task service in their finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Acr.UserDialogs;
using Android.Widget;
using GardaRen.Droid;
using Android.App;
using GardaRen.Core;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using GardaRen.Core.Services;
using Microsoft.AspNetCore.Builder;
using MvvmCross;
using Xunit;

namespace GardaRen.Tests
{
    /// <summary>
    /// Holds no instance state: every helper is static, and each test starts its own server with
    /// its own temporary directory.
    /// </summary>
    public class SincronizacaoTests
    {
        /// <summary>
        /// Starts a seeded server whose data lives in a new temporary subdirectory on every call,
        /// passing 0 as the port. The port actually bound is read back later through Porta, because
        /// the app's settings need it.
        /// </summary>
        private static async Task<WebApplication> Servidor()
        {
            return await GardaRen.Stubs.Server.ServidorRetaguarda.Iniciar(Directory.CreateTempSubdirectory("servidor").FullName, 0, seed: true);
        }

        /// <summary>
        /// Takes the port from the first listening URL, so a URL ending in :5123 gives 5123.
        /// Configurar types this into the port field, and the secondary-address test expects it
        /// inside the saved address.
        /// </summary>
        private static int Porta(WebApplication servidor) => new Uri(servidor.Urls.First()).Port;

        /// <summary>
        /// Flattens every dialog shown so far into one string such as "Title: Message | Title:
        /// Message". Tests assert on it with Contains or DoesNotContain and also print it as the
        /// failure text.
        /// </summary>
        private static string Alertas() => string.Join(" | ", UserDialogs.Mostrados.Select(m => m.Titulo + ": " + m.Mensagem));

        // Configura o endereço na tela de configurações (a partir do login) e sincroniza por ela.
        private static async Task<SettingsInicialViewModel> Configurar(Aplicativo app, WebApplication servidor, bool completo)
        {
            // Starts from the login screen, so the app must be showing it when this helper is
            // called.
            app.Tela<LoginViewModel>().ExibeConfiguracao.Execute(null);
            var tela = await app.Esperar<SettingsInicialViewModel>();
            // Waits until the settings screen has set its last-sync timestamp, which the test
            // takes as the sign that the screen finished loading. Only after that are the address
            // fields set.
            await app.Esperar(() => tela.DhUltimaSincronizacao != null);
            tela.CaminhoBase = "http://127.0.0.1";
            tela.PortaBase = Porta(servidor);
            // Dialog count before the sync. Only dialogs past this index are matched, so a success
            // or error left over from an earlier sync cannot end the wait.
            var antes = UserDialogs.Mostrados.Count;
            if (completo)
            {
                // The yes answer is queued before the command runs, so it is already in place for
                // the confirmation prompt the full sync opens.
                UserDialogs.Responder(true);
                tela.SincronizarCompleto.Execute();
            }
            else
            {
                tela.Sincronizar.Execute();
            }
            // The wait ends on either outcome. Callers decide whether success was required, by
            // checking Alertas or the saved data.
            await app.Esperar(() => UserDialogs.Mostrados.Skip(antes).Any(m => m.Titulo == "Sincronizado com sucesso" || m.Titulo == "Erro ao sincronizar"));
            // The settings screen is returned so callers can change its fields and sync again from
            // the same screen.
            return tela;
        }

        // Sincroniza pelo botão da tela inicial e devolve a mensagem mostrada.
        private static async Task<string> SincronizarPelaHome(Aplicativo app)
        {
            // Uses the same index technique as Configurar. The result is the first success or
            // error dialog shown after the tap, formatted as "Title: Message", and tests compare
            // it as a whole.
            var antes = UserDialogs.Mostrados.Count;
            app.Tela<HomeViewModel>().SincronizarCommand.Execute();
            await app.Esperar(() => UserDialogs.Mostrados.Skip(antes).Any(m => m.Titulo == "Sincronizado com sucesso" || m.Titulo == "Erro ao sincronizar"));
            var m = UserDialogs.Mostrados.Skip(antes).First(m => m.Titulo == "Sincronizado com sucesso" || m.Titulo == "Erro ao sincronizar");
            return m.Titulo + ": " + m.Mensagem;
        }

        private static async Task<JsonArray> Consultar(WebApplication servidor, string consulta)
        {
            using (var http = new HttpClient())
            {
                // Reads a server resource with a plain GET. The text after the resource name is
                // sent exactly as written, including filters like cd_pedido=eq.N and embedded
                // child lists like select=*,itens_pedido(*). The reply must be a JSON array,
                // otherwise AsArray throws.
                return JsonNode.Parse(await http.GetStringAsync(servidor.Urls.First() + "/" + consulta).ConfigureAwait(false)).AsArray();
            }
        }

        /// <summary>
        /// Partial update through the stub. The filter in the resource picks the rows: for example,
        /// produto?CdProdutoExterno=eq.2 with the body {"PrVenda":5.49} changes only the price of
        /// product 2.
        /// </summary>
        private static Task Alterar(WebApplication servidor, string recurso, string corpo) => Retaguarda.Enviar(servidor, "PATCH", "/" + recurso, corpo);

        /// <summary>
        /// Creates rows. The body may be a single object or an array; the tablet_autorizado inserts
        /// send two rows at once.
        /// </summary>
        private static Task Inserir(WebApplication servidor, string recurso, string corpo) => Retaguarda.Enviar(servidor, "POST", "/" + recurso, corpo);

        /// <summary>
        /// Full round trip in order-taking mode. A new customer, a visit, an order, an exchange and
        /// a purchase order go up in one sync, while a new product and a price change come down. A
        /// second sync then brings an office status change back to the tablet.
        /// </summary>
        [Fact]
        public async Task SincronizacaoIncrementalEnviaClienteVisitaEPedidoERecebeSituacao()
        {
            var servidor = await Servidor();
            try
            {
                var app = await EntrarNoModo(servidor, TipoPedido.PedidoExterno);
                var db = app.Banco;

                // O que o vendedor deixou no tablet: um cliente novo, uma visita a ele e um pedido finalizado com dois itens.
                var pessoa = new Pessoa { Cliente = true, Nome = "Padaria Nova", NomeFantasia = "Nova", TipoPessoa = 1, TipoVenda = 3, Cnpj = "11444777000161", CdCidade = 2, CdVendedor = 1, DataCadastro = DateTime.Today, DhAlteracaoInterna = DateTime.Now };
                // The insert assigns CdPessoaInterno, which the visit and order below use as their
                // person link before any server code exists.
                await db.InsertAsync(pessoa);
                await db.InsertAsync(new Visita { CdPessoa = pessoa.CdPessoaInterno, CdFuncionario = 1, Logradouro = "Rua C", Numero = 7, Observacao = "Apresentar catálogo", DataHoraProgramada = DateTime.Today.AddHours(10), Situacao = 1 });
                // The order totals follow the items: 2 x 18.90 = 37.80, and 0.223 x 42.50 =
                // 9.4775, which is stored as 9.47. That gives 37.80 + 9.47 = 47.27.
                var pedido = new Pedido { CdPessoa = pessoa.CdPessoaInterno, CdVendedor = 1, CdCondicaoPagamento = 2, CdFormaPagamento = 2, DtPedido = DateTime.Now, Situacao = (int)SituacaoPedido.Aberto, ValorProdutos = 47.27m, ValorPedido = 47.27m, IdPedidoExterno = "A1B2C3D4E5F6G7H8I9J0" };
                await db.InsertAsync(pedido);
                await db.InsertAllAsync(new[]
                {
                    new ItemPedido { CdPedido = pedido.CdPedidoInterno, CdProduto = 1, Quantidade = 2, PrUnitario = 18.90m, ValorTotal = 37.80m, CdFuncionario = 1 },
                    new ItemPedido { CdPedido = pedido.CdPedidoInterno, CdProduto = 3, Quantidade = 0.223m, PrUnitario = 42.50m, ValorTotal = 9.47m, CdFuncionario = 1 }
                });
                // Uma troca para o cliente 2 e uma ordem de compra ao fornecedor 3, finalizadas.
                var cliente = await db.Table<Pessoa>().FirstAsync(p => p.CdPessoaExterno == 2);
                // The seeded people with server codes 2 and 3 serve as the exchange customer and
                // the supplier.
                var fornecedor = await db.Table<Pessoa>().FirstAsync(p => p.CdPessoaExterno == 3);
                // Troca marks this order as an exchange, and OrdemCompra marks the next one as a
                // purchase order. Both start at Situacao 6 and are expected at 2 after the sync.
                var troca = new Pedido { CdPessoa = cliente.CdPessoaInterno, CdVendedor = 1, CdCondicaoPagamento = 1, DtPedido = DateTime.Now, Situacao = 6, Troca = true, ValorProdutos = 9.98m, ValorPedido = 9.98m };
                var compra = new Pedido { CdPessoa = fornecedor.CdPessoaInterno, CdVendedor = 1, CdCondicaoPagamento = 2, DtPedido = DateTime.Now, DtEntrega = DateTime.Today.AddDays(7), Situacao = 6, OrdemCompra = true, ValorProdutos = 262.50m, ValorPedido = 262.50m };
                await db.InsertAllAsync(new[] { troca, compra });
                // The device name is set on local configuration row 1. Later it is checked on the
                // server's tablet row and must still be kept locally.
                var config = await db.GetAsync<Configuracao>(1);
                config.NomeDispositivo = "Tablet da Ana";
                await db.UpdateAsync(config);
                await db.InsertAllAsync(new[]
                {
                    new ItemPedido { CdPedido = troca.CdPedidoInterno, CdProduto = 2, Quantidade = 2, PrUnitario = 4.99m, ValorTotal = 9.98m },
                    new ItemPedido { CdPedido = compra.CdPedidoInterno, CdProduto = 1, Quantidade = 25, PrUnitario = 10.50m, ValorTotal = 262.50m }
                });
                // No escritório: um produto novo e um preço alterado.
                await Inserir(servidor, "produto", "{\"CdProdutoExterno\":5,\"Codigo\":\"1003\",\"Descricao\":\"Feijão 1kg\",\"Situacao\":1,\"CdEmpresa\":1,\"PrVenda\":8.75}");
                // These office-side changes are made before the sync, so the same run both uploads
                // and downloads data.
                await Alterar(servidor, "produto?CdProdutoExterno=eq.2", "{\"PrVenda\":5.49}");

                // One sync from the home button must report plain success before any data is
                // checked.
                Assert.Equal("Sincronizado com sucesso: Os dados foram sincronizados", await SincronizarPelaHome(app));

                Assert.Equal(8.75m, (await db.Table<Produto>().FirstAsync(p => p.CdProdutoExterno == 5)).PrVenda);
                Assert.Equal(5.49m, (await db.Table<Produto>().FirstAsync(p => p.CdProdutoExterno == 2)).PrVenda);
                pessoa = await db.GetAsync<Pessoa>(pessoa.CdPessoaInterno);
                // A person created on the tablet gets a new server code above the seeded ones. The
                // server row is then found by that code.
                Assert.True(pessoa.CdPessoaExterno > 3);
                Assert.Equal("Padaria Nova", (string)(await Consultar(servidor, "pessoa?cd_pessoa=eq." + pessoa.CdPessoaExterno))[0]["nome"]);
                var visita = await db.Table<Visita>().FirstAsync();
                Assert.True(visita.Sincronizado);
                // The server's visit row shows the new customer's name, so the visit was linked to
                // the person sent in the same sync.
                var visitaServidor = (await Consultar(servidor, "visita_tablet?CdVisitaExterno=eq." + visita.CdVisitaExterno))[0];
                Assert.Equal("Padaria Nova", (string)visitaServidor["NomePessoa"]);
                pedido = await db.GetAsync<Pedido>(pedido.CdPedidoInterno);
                Assert.True(pedido.CdPedidoExterno > 0 && pedido.NumeroPedido > 0);
                // The order is read back with its items embedded. Its cd_pessoa must equal the
                // person's new server code, not the tablet's internal id.
                var pedidoServidor = (await Consultar(servidor, "pedido?cd_pedido=eq." + pedido.CdPedidoExterno + "&select=*,itens_pedido(*)"))[0];
                Assert.Equal(pessoa.CdPessoaExterno, (int)pedidoServidor["cd_pessoa"]);
                Assert.Equal(47.27m, (decimal)pedidoServidor["vl_pedido"]);
                // The fractional quantity 0.223 must survive the round trip exactly, and the items
                // keep their insertion order.
                Assert.Equal(new[] { 2m, 0.223m }, pedidoServidor["itens_pedido"].AsArray().Select(i => (decimal)i["quantidade"]));
                Assert.Equal(pedido.Situacao, (int)pedidoServidor["situacao"]);
                // Single fails if the exchange was sent twice or not at all. Exchanges land in the
                // orcamento table, not in pedido.
                var orcamento = (await Consultar(servidor, "orcamento?select=*,itens_orc(*)")).Single();
                Assert.Equal(2, (int)orcamento["cd_pessoa"]);
                Assert.Equal(4.99m, (decimal)orcamento["itens_orc"][0]["pr_unitario"]);
                // Purchase orders land in ordem_de_compra, with cd_fornecedor taken from the
                // supplier's server code 3.
                var ordem = (await Consultar(servidor, "ordem_de_compra?select=*,itens_oc(*)")).Single();
                Assert.Equal(3, (int)ordem["cd_fornecedor"]);
                Assert.Equal(25m, (decimal)ordem["itens_oc"][0]["quantidade"]);
                Assert.Equal(2, (await db.GetAsync<Pedido>(troca.CdPedidoInterno)).Situacao);
                compra = await db.GetAsync<Pedido>(compra.CdPedidoInterno);
                Assert.Equal(2, compra.Situacao);
                // The tablet stores the server's purchase-order number as its local NumeroPedido.
                Assert.Equal((int)ordem["nr_ordem_de_compra"], compra.NumeroPedido);
                // Os dados do relatório de produtos em pedidos descem do servidor (os dois itens do pedido enviado).
                Assert.Equal(new[] { 1, 3 }, (await db.Table<RelatorioProdutoPedido>().ToListAsync()).Select(r => r.CdProduto).OrderBy(c => c));

                // O escritório fatura o pedido: a situação volta ao tablet na próxima sincronização.
                await Alterar(servidor, "pedido?cd_pedido=eq." + pedido.CdPedidoExterno, "{\"situacao\":11}");
                // The second sync must succeed again. The value 11 set on the server must arrive
                // on the tablet as the Faturado status.
                Assert.Equal("Sincronizado com sucesso: Os dados foram sincronizados", await SincronizarPelaHome(app));
                Assert.Equal((int)SituacaoPedido.Faturado, (await db.GetAsync<Pedido>(pedido.CdPedidoInterno)).Situacao);
                // O cliente cadastrado no tablet volta do servidor ainda como cliente, com a venda liberada como foi cadastrado.
                pessoa = await db.GetAsync<Pessoa>(pessoa.CdPessoaInterno);
                Assert.Equal((true, 3), (pessoa.Cliente, pessoa.TipoVenda));
                // O nome dado ao aparelho chega ao servidor e fica no tablet.
                Assert.Equal("Tablet da Ana", (string)(await Consultar(servidor, "tablet_autorizado"))[0]["nome_interno"]);
                Assert.Equal("Tablet da Ana", (await db.GetAsync<Configuracao>(1)).NomeDispositivo);
                // Exactly one row in pedido after two syncs. The order was not sent again, and the
                // exchange and the purchase order went to their own tables.
                Assert.Single(await Consultar(servidor, "pedido"));
            }
            finally
            {
                // The server is stopped in finally so that a failed assertion does not leave it
                // running.
                await servidor.StopAsync();
            }
        }

        // Inativado no escritório, o vendedor sai após a sincronização pela Home, ou pela automática em segundo plano
        // (a Home olha a cada 10 s).
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task VendedorInativadoNoEscritorioSaiAposSincronizar(bool emSegundoPlano)
        {
            var servidor = await Servidor();
            try
            {
                // Logs in as employee 1, the one inactivated next.
                var app = await EntrarNoModo(servidor, TipoPedido.PedidoExterno);

                // Employee 1 is made inactive only on the server; the tablet learns of it through
                // the next sync.
                await Alterar(servidor, "funcionario?CdFuncionario=eq.1", "{\"Inativo\":true}");
                if (emSegundoPlano)
                {
                    // Starts the background sync with the value 1 and the app's own resolved
                    // services. It runs while the test waits for the login screen.
                    Mvx.Resolve<ITaskService>().StartTask(1, Mvx.Resolve<IFetchDataService>(), Mvx.Resolve<IDataServiceFactory>(), Mvx.Resolve<IDialogService>(), Mvx.Resolve<IFileService>(), true);
                }
                else
                {
                    await SincronizarPelaHome(app);
                }

                // Either path must end on the login screen. The limit of 20 leaves room for the
                // background sync to run and for the home screen to react.
                await app.Esperar(() => app.Topo?.ViewModel is LoginViewModel, 20);
                // The inactive flag must have been saved locally, not only used to log the user
                // out.
                Assert.True((await app.Banco.Table<Funcionario>().FirstAsync(f => f.CdFuncionario == 1)).Inativo);
                // After a restart the app must still open on the login screen, which shows that
                // the inactive state was persisted in the database.
                app = await app.Reiniciar();
                Assert.IsType<LoginViewModel>(app.Topo.ViewModel);
            }
            finally
            {
                // Runs in finally with 0 and null services, so the task state set here is reset
                // even when an assertion fails.
                Mvx.Resolve<ITaskService>().StartTask(0, null, null, null, null, true);
                await servidor.StopAsync();
            }
        }

        // A sincronização automática que falha (servidor fora do ar) avisa por uma notificação que o aparelho mostra.
        [Fact]
        public async Task SincronizacaoAutomaticaQueFalhaAvisaPorNotificacao()
        {
            var servidor = await Servidor();
            try
            {
                var app = await EntrarNoModo(servidor, TipoPedido.PedidoExterno);
                // The server is stopped before the background sync starts, so every request fails.
                // That is why finally does not stop it again.
                await servidor.StopAsync();

                Mvx.Resolve<ITaskService>().StartTask(1, Mvx.Resolve<IFetchDataService>(), Mvx.Resolve<IDataServiceFactory>(), Mvx.Resolve<IDialogService>(), Mvx.Resolve<IFileService>(), true);

                // The system notification service here exposes the notifications it has shown. The
                // test looks only at their titles.
                var notificacoes = (NotificationManager)Application.Context.GetSystemService(Android.Content.Context.NotificationService);
                await app.Esperar(() => notificacoes.Mostradas.Values.Any(n => n.Titulo == "Erro na sincronização"), 20);
            }
            finally
            {
                // Same reset as in the inactivation test, run even if the notification never
                // appears.
                Mvx.Resolve<ITaskService>().StartTask(0, null, null, null, null, true);
            }
        }

        // Com DeletarPedidoTablet, a sincronização apaga com os itens os pedidos enviados mais antigos que os meses
        // do tablet, e guarda o rascunho nunca enviado.
        [Fact]
        public async Task ApagaPedidosEnviadosAntigosComItensEGuardaORascunho()
        {
            var servidor = await Servidor();
            try
            {
                // The callback seeds the database before the app runs. It adds a draft with no
                // Situacao and no server code, and a sent order with Situacao 3 and server code
                // 900, both dated three months back.
                var app = await Aplicativo.Iniciar(async db =>
                {
                    var rascunho = new Pedido { CdVendedor = 1, DtPedido = DateTime.Today.AddMonths(-3) };
                    var enviado = new Pedido { CdVendedor = 1, DtPedido = DateTime.Today.AddMonths(-3), Situacao = 3, CdPedidoExterno = 900 };
                    await db.InsertAllAsync(new[] { rascunho, enviado });
                    // Each order gets one item, product 1 on the draft and product 2 on the sent
                    // order. The item that remains shows whose items were kept.
                    await db.InsertAllAsync(new[] { new ItemPedido { CdPedido = rascunho.CdPedidoInterno, CdProduto = 1, Quantidade = 1 }, new ItemPedido { CdPedido = enviado.CdPedidoInterno, CdProduto = 2, Quantidade = 1 } });
                });
                // Deleting old orders is switched on in the server configuration before the first
                // sync downloads it.
                await Alterar(servidor, "configuracao?CdConfiguracao=eq.1", "{\"DeletarPedidoTablet\":true}");
                var tela = await Configurar(app, servidor, false);
                // The keep period is cut to one month only after the first sync, which is what
                // creates this tablet's authorized row. The gt.0 filter updates every row present.
                await Alterar(servidor, "tablet_autorizado?cd_tablet_autorizado=gt.0", "{\"meses_manter_pedido\":1}");
                var antes = UserDialogs.Mostrados.Count;
                tela.Sincronizar.Execute();
                await app.Esperar(() => UserDialogs.Mostrados.Skip(antes).Any(m => m.Titulo == "Sincronizado com sucesso"));

                // Only the draft is left, and it comes out of the sync with Situacao 5.
                Assert.Equal(5, (await app.Banco.Table<Pedido>().ToListAsync()).Single().Situacao);
                // The sent order's item, product 2, was deleted along with its order.
                Assert.Equal(1, (await app.Banco.Table<ItemPedido>().ToListAsync()).Single().CdProduto);
            }
            finally
            {
                await servidor.StopAsync();
            }
        }

        /// <summary>
        /// Runs on one settings screen: a version that is too low, then the tablet limit reached,
        /// then recovery through the secondary address, and finally both addresses down.
        /// </summary>
        [Fact]
        public async Task RecusaVersaoAbaixoDaMinimaTabletAlemDoLimiteEServidorForaDoAr()
        {
            var servidor = await Servidor();
            try
            {
                var app = await Aplicativo.Iniciar();
                // A minimum version far above the app's makes the first sync fail before the
                // tablet is registered, which the empty tablet_autorizado list confirms.
                await Alterar(servidor, "configuracao?CdConfiguracao=eq.1", "{\"VersaoMinimaTablet\":\"99.0.0\"}");
                var tela = await Configurar(app, servidor, false);
                Assert.Contains("Erro ao sincronizar: Foi identificado que o sistema do tablet não está na versão mínima requerida.", Alertas());
                Assert.Empty(await Consultar(servidor, "tablet_autorizado"));

                // Dois outros tablets já ocupam o contrato (LimiteTablets 2): este é recusado e não entra.
                await Alterar(servidor, "configuracao?CdConfiguracao=eq.1", "{\"VersaoMinimaTablet\":\"1.0.0\"}");
                // With the seeded limit of 2, two other active tablets fill the contract.
                await Inserir(servidor, "tablet_autorizado", "[{\"cd_empresa\":1,\"serial_tablet\":\"OUTRO-1\",\"inativo\":false},{\"cd_empresa\":1,\"serial_tablet\":\"OUTRO-2\",\"inativo\":false}]");
                var antes = UserDialogs.Mostrados.Count;
                tela.Sincronizar.Execute();
                await app.Esperar(() => UserDialogs.Mostrados.Skip(antes).Any(m => m.Titulo == "Erro ao sincronizar"));
                // Last picks the error from this attempt, since the version error is still in the
                // list.
                Assert.Equal("Limite de tablets permitidos atingido. Atualmente seu contrato prevê 2 tablet(s).", UserDialogs.Mostrados.Last(m => m.Titulo == "Erro ao sincronizar").Mensagem);
                // The refused tablet adds no row.
                Assert.Equal(2, (await Consultar(servidor, "tablet_autorizado")).Count);

                // Um tablet liberado no escritório: o endereço principal errado dá lugar ao secundário.
                await Alterar(servidor, "tablet_autorizado?serial_tablet=eq.OUTRO-2", "{\"inativo\":true}");
                // An address with no host makes the primary attempt fail, so success can only come
                // from the secondary address. The port set earlier applies to the secondary
                // address too.
                tela.CaminhoBase = "http://";
                tela.CaminhoBaseSecundario = "http://127.0.0.1";
                antes = UserDialogs.Mostrados.Count;
                tela.Sincronizar.Execute();
                await app.Esperar(() => UserDialogs.Mostrados.Skip(antes).Any(m => m.Titulo == "Sincronizado com sucesso" || m.Titulo == "Erro ao sincronizar"));
                // The latest final dialog must carry the success title.
                Assert.Equal("Sincronizado com sucesso", UserDialogs.Mostrados.Last(m => m.Titulo.StartsWith("Sincronizado") || m.Titulo == "Erro ao sincronizar").Titulo);
                var config = await app.Banco.Table<Configuracao>().FirstAsync();
                // The address that worked is saved with its port and a trailing slash.
                Assert.Equal("http://127.0.0.1:" + Porta(servidor) + "/", config.UltimoEnderecoSincSucesso);
                // There are three rows now: the two other tablets, one of them inactive, plus this
                // tablet.
                Assert.Equal(3, (await Consultar(servidor, "tablet_autorizado")).Count);

                // Servidor fora do ar: os dois endereços falham e aparece o texto de erro.
                await servidor.StopAsync();
                antes = UserDialogs.Mostrados.Count;
                tela.Sincronizar.Execute();
                await app.Esperar(() => UserDialogs.Mostrados.Skip(antes).Any(m => m.Titulo == "Erro ao sincronizar"));
                // Mostrados.Last is the newest dialog overall, and it must be the error text
                // listing possible causes.
                Assert.StartsWith("Possíveis Causas:\n • Endereço (URL) do servidor incorreto", UserDialogs.Mostrados.Last().Mensagem);
            }
            finally
            {
                // Stopping again in finally covers an assertion that fails before the stop above.
                await servidor.StopAsync();
            }
        }

        // Servidor no modo dado, app configurado, sincronizado e com o vendedor 1 na tela inicial.
        private static async Task<Aplicativo> EntrarNoModo(WebApplication servidor, TipoPedido tipo)
        {
            // The mode is set on the server before the app starts, so the first sync downloads it.
            await Alterar(servidor, "configuracao?CdConfiguracao=eq.1", "{\"TipoPedido\":" + (int)tipo + "}");
            var app = await Aplicativo.Iniciar();
            await Configurar(app, servidor, false);
            // Any "Erro" in any dialog so far fails the setup here, rather than somewhere inside
            // the test.
            Assert.DoesNotContain("Erro", Alertas());
            // Goes back from the settings screen to login, where the helper signs in as user 1.
            AndroidHost.Voltar();
            await app.Esperar<LoginViewModel>();
            await app.Entrar("1", "1234");
            return app;
        }

        /// <summary>
        /// Internal-order mode: a ticket saved on the tablet is sent without a manual sync, and
        /// deleting it removes it from both sides.
        /// </summary>
        [Fact]
        public async Task ComandaEnviadaAoSalvarEExcluidaNoServidor()
        {
            var servidor = await Servidor();
            try
            {
                var app = await EntrarNoModo(servidor, TipoPedido.PedidoInterno);
                // The cup sizes come down with the mode's data, in this order.
                Assert.Equal(new[] { "Copo 300 ml", "Caneca 500 ml" }, (await app.Banco.Table<Copos>().ToListAsync()).Select(c => c.Descricao));
                app.Tela<HomeViewModel>().NovoPedidoCommand.Execute(null);
                // The pager's First page holds the order being edited.
                var tela = (await app.Esperar<PedidoInternoPagerViewModel>()).First;
                await app.Esperar(() => tela.Pedido?.ItemPedidoList != null);
                tela.Pedido.NumeroComanda = 12;
                // Codes 1001 and 2001 are the products that the server later shows as 1 and 3. The
                // 0.5 quantity checks a fractional amount.
                foreach (var (codigo, quantidade) in new[] { ("1001", 2m), ("2001", 0.5m) })
                {
                    tela.CodigoProduto = codigo;
                    tela.Pedido.QuantidadeProduto = quantidade;
                    await tela.DoExibeAdicaoProduto();
                }
                Assert.Equal(2, tela.Pedido.ItemPedidoList.Count);
                tela.Save.Execute();
                await app.Esperar<PedidoInternoListViewModel>();

                var local = await app.Banco.Table<Pedido>().FirstAsync();
                // Polls until the saved order gets a server code, which shows it was sent after
                // saving.
                await app.Esperar(() => app.Banco.GetAsync<Pedido>(local.CdPedidoInterno).Result.CdPedidoExterno > 0);
                local = await app.Banco.GetAsync<Pedido>(local.CdPedidoInterno);
                var noServidor = (await Consultar(servidor, "pedido?cd_pedido=eq." + local.CdPedidoExterno + "&select=*,itens_pedido(*)")).Single();
                Assert.Equal(12, (int)noServidor["nr_comanda"]);
                Assert.Equal(new[] { 1, 3 }, noServidor["itens_pedido"].AsArray().Select(i => (int)i["cd_produto"]));

                // Excluída no tablet: marcada para exclusão e enviada; some do servidor e do tablet.
                app.Tela<PedidoInternoListViewModel>().SelecionaPedido.Execute(local);
                tela = (await app.Esperar<PedidoInternoPagerViewModel>()).First;
                await app.Esperar(() => tela.Pedido?.CdPedidoInterno > 0);
                // The yes answer is queued before Delete so that its confirmation is accepted.
                UserDialogs.Responder(true);
                tela.Delete.Execute();
                // Finishes when the list is back on top and no dialog is still open.
                await app.Esperar(() => app.Topo?.ViewModel is PedidoInternoListViewModel && UserDialogs.Aberto == null, 20);
                Assert.Empty(await Consultar(servidor, "pedido"));
                Assert.Empty(await app.Banco.Table<Pedido>().ToListAsync());
            }
            finally
            {
                await servidor.StopAsync();
            }
        }

        /// <summary>
        /// Service-order mode. A vehicle created through its screen, plus a service order with
        /// items, a detail line and an image, go up in one sync. Deleting the order then removes it
        /// on both sides.
        /// </summary>
        [Fact]
        public async Task OrdemDeServicoComVeiculoItensDetalhesEImagemEnviadaEExcluida()
        {
            var servidor = await Servidor();
            try
            {
                var app = await EntrarNoModo(servidor, TipoPedido.OrdemServico);
                var db = app.Banco;
                var cliente = await db.Table<Pessoa>().FirstAsync(p => p.CdPessoaExterno == 3);
                // O veículo do cliente, cadastrado pela tela inicial (o dono vem da busca de pessoa).
                app.Tela<HomeViewModel>().NovoVeiculoCommand.Execute(null);
                var telaVeiculo = await app.Esperar<VeiculoViewModel>();
                await app.Esperar(() => telaVeiculo.Veiculo != null);
                telaVeiculo.Veiculo.Placa = "ABC1D23";
                telaVeiculo.Salvar.Execute();
                // The first save has no model, so it must fail with the model error.
                Assert.Contains("O modelo é obrigatório.", telaVeiculo.Errors.Select(e => e.Value));
                telaVeiculo.Veiculo.Modelo = "Gol 1.0";
                telaVeiculo.Veiculo.AnoFabricacao = "2015";
                telaVeiculo.Veiculo.Cor = "Prata";
                // The owner is set by internal person id. The saved vehicle must carry that
                // person's server code 3.
                telaVeiculo.Veiculo.CdPessoaInterno = cliente.CdPessoaInterno;
                telaVeiculo.Salvar.Execute();
                await app.Esperar(() => app.Topo?.ViewModel is VeiculoListViewModel);
                var veiculo = await db.Table<Veiculo>().FirstAsync();
                Assert.Equal(3, veiculo.CdPessoaExterno);
                app.Tela<MenuViewModel>().ShowHomeCommand.Execute(null);
                await app.Esperar(() => app.Topo?.ViewModel is HomeViewModel);
                // The order carries both the internal and the server code of the customer, plus
                // the vehicle's internal id.
                var os = new OrdemServico { CdPessoa = cliente.CdPessoaInterno, CdPessoaExterno = 3, CdVeiculo = veiculo.CdVeiculoInterno, CdVendedor = 1, CdCondicaoPagamento = 1, CdSituacaoOrdemServico = 1, DtOrdemServico = DateTime.Now, Km = "85000", IdOrdemServicoExterno = "OS0000000000000000A1" };
                await db.InsertAsync(os);
                // Item totals: 1 x 80 = 80 and 1.5 x 18.90 = 28.35.
                await db.InsertAllAsync(new object[]
                {
                    new ItemOrdemServico { CdOrdemServico = os.CdOrdemServicoInterno, CdProduto = 4, Quantidade = 1, PrUnitario = 80m, ValorTotal = 80m, CdFuncionario = 1 },
                    new ItemOrdemServico { CdOrdemServico = os.CdOrdemServicoInterno, CdProduto = 1, Quantidade = 1.5m, PrUnitario = 18.90m, ValorTotal = 28.35m, CdFuncionario = 1 },
                    new ItemDetalheOrdemServico { CdOrdemServico = os.CdOrdemServicoInterno, Descricao = "Barulho na suspensão dianteira" },
                    new ImagemOrdemServico { CdOrdemServico = os.CdOrdemServicoInterno, NomeArquivo = "os1.jpg", DescricaoImagem = "Painel" }
                });
                // A small file with the same name as the image record is written in the directory
                // of Global.CaminhoBase.
                File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(Global.CaminhoBase), "os1.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });

                Assert.Equal("Sincronizado com sucesso: Os dados foram sincronizados", await SincronizarPelaHome(app));

                veiculo = await db.GetAsync<Veiculo>(veiculo.CdVeiculoInterno);
                Assert.True(veiculo.CdVeiculoExterno > 0);
                Assert.Equal("ABC1D23", (string)(await Consultar(servidor, "veiculo_tablet?CdVeiculoExterno=eq." + veiculo.CdVeiculoExterno))[0]["Placa"]);
                os = await db.GetAsync<OrdemServico>(os.CdOrdemServicoInterno);
                // The order gets both a server code and an order number from the sync.
                Assert.True(os.CdOrdemServicoExterno > 0 && os.NumeroOrdemServico > 0);
                // One query embeds the order's items, service details and images.
                var noServidor = (await Consultar(servidor, "os?cd_os=eq." + os.CdOrdemServicoExterno + "&select=*,itens_os(*),itens_os_servicos(*),imagem_os(*)")).Single();
                // cd_veiculo must be the vehicle's new server code, so the vehicle went up before
                // the order in the same sync.
                Assert.Equal(veiculo.CdVeiculoExterno, (int)noServidor["cd_veiculo"]);
                Assert.Equal(new[] { 80m, 18.90m }, noServidor["itens_os"].AsArray().Select(i => (decimal)i["vl_unitario"]));
                Assert.Equal("Barulho na suspensão dianteira", (string)noServidor["itens_os_servicos"][0]["descricao"]);
                Assert.Equal("Painel", (string)noServidor["imagem_os"][0]["descricao_imagem"]);

                // Excluída na tela da O.S. (aberta pela lista): marcada, sincronizada, some do servidor e do tablet.
                app.Tela<MenuViewModel>().ShowOrdemServicoCommand.Execute(null);
                var lista = await app.Esperar<OrdemServicoListViewModel>();
                lista.SelecionaOrdemServico.Execute(os);
                var telaOs = (await app.Esperar<OrdemServicoPagerViewModel>()).First;
                await app.Esperar(() => telaOs.OrdemServico?.SituacaoOrdemServico != null);
                UserDialogs.Responder(true);
                telaOs.Delete.Execute();
                // Polls the server until no service orders are left, then waits for the list
                // screen.
                await app.Esperar(() => Consultar(servidor, "os").Result.Count == 0);
                await app.Esperar(() => app.Topo?.ViewModel is OrdemServicoListViewModel);
                Assert.Empty(await Consultar(servidor, "os"));
                Assert.Empty(await db.Table<OrdemServico>().ToListAsync());
            }
            finally
            {
                await servidor.StopAsync();
            }
        }

        /// <summary>
        /// Stock counts go up from their own screen and are cleared locally on success. When the
        /// tablet is refused, its counts stay on the tablet.
        /// </summary>
        [Fact]
        public async Task ContagemDeEstoqueEnviadaELimpaETabletRecusado()
        {
            var servidor = await Servidor();
            try
            {
                var app = await EntrarNoModo(servidor, TipoPedido.PedidoExterno);
                app.Tela<MenuViewModel>().ShowContagemEstoqueCommand.Execute(null);
                var tela = await app.Esperar<ContagemEstoqueViewModel>();
                // Adds one counted line by product code and quantity.
                async Task Contar(string codigo, decimal quantidade)
                {
                    tela.CodigoProduto = codigo;
                    tela.Quantidade = quantidade;
                    await tela.DoAdicionarProduto();
                }
                // Syncs from the count screen with yes answered in advance and returns the newest
                // dialog that has either final title.
                async Task<Mostrado> Sincronizar()
                {
                    var antes = UserDialogs.Mostrados.Count;
                    UserDialogs.Responder(true);
                    tela.Sincroniza.Execute();
                    await app.Esperar(() => UserDialogs.Mostrados.Skip(antes).Any(m => m.Titulo == "Sincronização finalizada" || m.Titulo == "Problemas na sincronização"));
                    return UserDialogs.Mostrados.Last(m => m.Titulo == "Sincronização finalizada" || m.Titulo == "Problemas na sincronização");
                }
                await Contar("1001", 118);
                await Contar("2001", 15.25m);
                Assert.Equal(2, tela.ContagemEstoqueList.Count);

                Assert.Equal("Todos os produtos foram sincronizados", (await Sincronizar()).Mensagem);
                var contagens = await Consultar(servidor, "contagem_estoque");
                // Both quantities arrive in the order they were counted, including the fractional
                // 15.25.
                Assert.Equal(new[] { 118m, 15.25m }, contagens.Select(c => (decimal)c["quantidade"]));
                Assert.Empty(await app.Banco.Table<ItemContagemEstoque>().ToListAsync());
                await app.Esperar(() => tela.ContagemEstoqueList.Count == 0);

                // O escritório inativa este tablet e libera as duas vagas a outros: a contagem é recusada e fica no tablet.
                var serial = (await app.Banco.Table<Configuracao>().FirstAsync()).SerialTablet;
                // This tablet is made inactive and two active others fill the limit of 2, so its
                // next sync is refused.
                await Alterar(servidor, "tablet_autorizado?serial_tablet=eq." + serial, "{\"inativo\":true}");
                await Inserir(servidor, "tablet_autorizado", "[{\"cd_empresa\":1,\"serial_tablet\":\"OUTRO-1\",\"inativo\":false},{\"cd_empresa\":1,\"serial_tablet\":\"OUTRO-2\",\"inativo\":false}]");
                await Contar("1002", 300);
                // The list reference is kept so the test can detect that the screen reloaded its
                // list after the refused sync.
                var listaAntes = tela.ContagemEstoqueList;
                Assert.Equal("Limite de tablets permitidos atingido. Atualmente seu contrato prevê 2 tablet(s).", (await Sincronizar()).Mensagem);
                // A new list with one line means the unsent count stays on screen.
                await app.Esperar(() => tela.ContagemEstoqueList != listaAntes && tela.ContagemEstoqueList.Count == 1);
                // The server still holds only the first two counts.
                Assert.Equal(2, (await Consultar(servidor, "contagem_estoque")).Count);
                Assert.Single(await app.Banco.Table<ItemContagemEstoque>().ToListAsync());
            }
            finally
            {
                await servidor.StopAsync();
            }
        }

        /// <summary>
        /// A full sync from the settings screen on a fresh app downloads the seeded register data.
        /// </summary>
        [Fact]
        public async Task SincronizacaoCompletaPelaConfiguracaoBaixaOCadastro()
        {
            var servidor = await Servidor();
            try
            {
                var app = await Aplicativo.Iniciar();
                // Passing true runs the full-sync command with its confirmation answered yes.
                await Configurar(app, servidor, true);
                // Alertas is passed as the failure message, so a failure shows every dialog text.
                Assert.True(Alertas().Contains("Sincronizado com sucesso"), Alertas());
                var db = app.Banco;
                Assert.Equal("Garda Distribuidora Ltda", (await db.Table<Empresa>().FirstAsync()).Nome);
                // The counts match the seed: 4 products, 3 people, 3 employees, and so on down the
                // list.
                Assert.Equal(4, await db.Table<Produto>().CountAsync());
                Assert.Equal(3, await db.Table<Pessoa>().CountAsync());
                Assert.Equal(3, await db.Table<Funcionario>().CountAsync());
                Assert.Equal(2, await db.Table<TabelaPreco>().CountAsync());
                Assert.Equal(3, await db.Table<CondicaoPagamento>().CountAsync());
                Assert.Equal(2, await db.Table<FormaPagamento>().CountAsync());
                Assert.Equal(2, await db.Table<Cidade>().CountAsync());
                var config = await db.Table<Configuracao>().FirstAsync();
                // The contract limit of 2 that the refusal tests depend on comes down here, and
                // the tablet receives a server id.
                Assert.Equal(2, config.LimiteTablets);
                Assert.True(config.CdTablet > 0);
            }
            finally
            {
                await servidor.StopAsync();
            }
        }
    }
}
