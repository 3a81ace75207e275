/*
 * End-to-end tests drive the Android app through its view models against a local back-office
 * server that is started in a fresh temporary folder. They cover backup and restore, update
 * download, POS terminal registration and order deletion, barcode camera input, e-mail of PDF and
 * fiscal documents over a local SMTP port, and NFC-e/NF-e flows in web mode. Servidor points the
 * static POS and AWS base URLs at that server, so every test that calls it shares those globals.
 * AbrirPedido and EntrarWeb build a logged-in app, and AbrirMenu and EmitirNoPos navigate from
 * there. Dialog answers are queued before each command that raises them runs.
 */
using System;
using System.IO;
using System.Net;
using System.Text.Json.Nodes;
using System.Net.Sockets;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using Android.App;
using Android.Gms.Vision;
using Android.Support.Design.Widget;
using Android.Widget;
using GardaRen.Droid;
using GardaRen.Droid.Fragments;
using Sender.ApiPos;
using Sender.ApiPos.Model;
using SQLite;
using System.Collections.Generic;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Services;
using GardaRen.Core.Services;
using GardaRen.Core.ViewModels.PagamentoPos;
using System.Net.Http;
using GardaRen.Stubs.Server;
using Microsoft.AspNetCore.Builder;
using Plugin.FilePicker;
using Xunit;

namespace GardaRen.Tests
{
    /// <summary>
    /// Tests change process-wide statics such as ConfigPos, Global, CrossFilePicker and
    /// UserDialogs. Some of them put values back before finishing, for example TokenPos and
    /// ArquivoEscolhido, which are reset to null.
    /// </summary>
    public class ServicosExternosTests
    {
        /// <summary>
        /// Each call gets its own temp folder, so files the server writes (s3 objects, e-mails, the
        /// update APK) can be checked by path without mixing with other tests; portaSmtp 0 leaves
        /// e-mail capture at the server's default.
        /// </summary>
        private static async Task<(WebApplication Servidor, string Pasta)> Servidor(int portaSmtp = 0)
        {
            var pasta = Directory.CreateTempSubdirectory("servidor").FullName;
            var servidor = await ServidorRetaguarda.Iniciar(pasta, 0, true, portaSmtp);
            // The app reads the POS API and AWS endpoints from these statics, so they must be set
            // before it makes any request; both come from the server's first bound URL.
            ConfigPos.UrlBase = servidor.Urls.First() + "/pos/";
            AwsService.UrlServico = servidor.Urls.First();
            return (servidor, pasta);
        }

        /// <summary>
        /// Mostrados keeps every message shown so far, so a message that appeared earlier satisfies
        /// this wait at once; this is why the second backup check counts occurrences instead.
        /// </summary>
        private static async Task Alerta(Aplicativo app, string mensagem)
        {
            await app.Esperar(() => UserDialogs.Mostrados.Any(m => m.Mensagem == mensagem));
        }

        /// <summary>
        /// The cast requires the login screen to be on top. The method returns only after
        /// DhUltimaSincronizacao is non-null, so callers work with the loaded settings.
        /// </summary>
        private static async Task<SettingsInicialViewModel> Configuracoes(Aplicativo app)
        {
            ((LoginViewModel)app.Topo.ViewModel).ExibeConfiguracao.Execute();
            var tela = await app.Esperar<SettingsInicialViewModel>();
            await app.Esperar(() => tela.DhUltimaSincronizacao != null);
            return tela;
        }

        [Fact]
        public async Task BackupOnlineELocalERestauraPorSerialEPorArquivo()
        {
            var (servidor, pastaServidor) = await Servidor();
            // await using disposes the server when the test ends, even after a failed assertion.
            await using var _ = servidor;
            var app = await Aplicativo.Iniciar(async db =>
            {
                await LoginTests.Cadastro(db);
                // The serial becomes the backup file name (ab12cd.db3) both on the server and in
                // local storage.
                await db.UpdateAsync(new Configuracao { CdConfiguracao = 1, CdEmpresa = 1, SerialTablet = "ab12cd" });
            });
            var tela = await Configuracoes(app);

            // With yes to both export prompts, the backup is uploaded to the server's
            // s3/gardaren/BackupTablet folder.
            UserDialogs.Responder(true);
            UserDialogs.Responder(true);
            tela.ExportarBase.Execute();
            await Alerta(app, "Backup realizado com sucesso.");
            Assert.True(File.Exists(Path.Combine(pastaServidor, "s3", "gardaren", "BackupTablet", "ab12cd.db3")));

            // A no to the second prompt saves the copy on the device instead, under the app
            // folder's storage/Download.
            UserDialogs.Responder(true);
            UserDialogs.Responder(false);
            tela.ExportarBase.Execute();
            // Success is detected by a second occurrence of the same message, because the first is
            // still in Mostrados.
            await app.Esperar(() => UserDialogs.Mostrados.Count(m => m.Mensagem == "Backup realizado com sucesso.") == 2);
            var local = Path.Combine(app.Pasta, "storage", "Download", "ab12cd.db3");
            Assert.True(File.Exists(local));

            // Renaming the company sets a marker: after each restore the seeded name must be back.
            await app.Banco.UpdateAsync(new Empresa { CdEmpresa = 1, Nome = "Outra" });
            // A no to the first import prompt makes the app ask for a serial; the uppercase text
            // still restores the file saved as ab12cd, as the assertion after restart shows.
            UserDialogs.Responder(false);
            UserDialogs.ResponderTexto("AB12CD");
            tela.ImportarBase.Execute();
            // The import empties the presenter stack, and the restarted app is then used to read
            // the restored database.
            await app.Esperar(() => app.Presenter.Pilha.Count == 0);
            app = await app.Reiniciar();
            Assert.Equal("Garda Distribuidora", (await app.Banco.GetAsync<Empresa>(1)).Nome);

            await app.Banco.UpdateAsync(new Empresa { CdEmpresa = 1, Nome = "Outra" });
            tela = await Configuracoes(app);
            // With a file already chosen in the picker and yes to the prompt, the import uses the
            // local backup instead of downloading one.
            CrossFilePicker.ArquivoEscolhido = local;
            UserDialogs.Responder(true);
            tela.ImportarBase.Execute();
            await app.Esperar(() => app.Presenter.Pilha.Count == 0);
            // Cleared so later restores in this process don't silently reuse this file.
            CrossFilePicker.ArquivoEscolhido = null;
            app = await app.Reiniciar();
            Assert.Equal("Garda Distribuidora", (await app.Banco.GetAsync<Empresa>(1)).Nome);

            // A serial with no backup on the server ends in the download-failure alert.
            UserDialogs.Responder(false);
            UserDialogs.ResponderTexto("nao-existe");
            (await Configuracoes(app)).ImportarBase.Execute();
            await Alerta(app, "Não foi possível fazer o download da base pelo serial");
        }

        [Fact]
        public async Task AtualizaBaixandoDoServidorOuRecusaQuandoBloqueada()
        {
            var (servidor, pastaServidor) = await Servidor();
            await using var _ = servidor;
            var app = await Aplicativo.Iniciar(LoginTests.Cadastro);
            // The update is fetched from the server's atualizacao folder, whose APK bytes are
            // compared below with the file the app saved.
            Global.UrlAtualizacao = servidor.Urls.First() + "/atualizacao/PedidoApp.apk";
            var tela = await Configuracoes(app);

            UserDialogs.Responder(true);
            tela.AtualizarSistema.Execute();
            // The install is detected by an intent carrying the Android package MIME type.
            await app.Esperar(() => Application.Atual.Intents.Any(i => i.Type == "application/vnd.android.package-archive"));
            var apk = Application.Atual.Intents.Last().Data.ToString().Substring("file://".Length);
            Assert.Equal(File.ReadAllBytes(Path.Combine(pastaServidor, "atualizacao", "PedidoApp.apk")), File.ReadAllBytes(apk));

            // With BloqueiaAtualizacaoMobile set, the same command must stop at the alert.
            await app.Banco.UpdateAsync(new Configuracao { CdConfiguracao = 1, CdEmpresa = 1, BloqueiaAtualizacaoMobile = true });
            UserDialogs.Responder(true);
            tela.AtualizarSistema.Execute();
            await Alerta(app, "A atualização foi bloqueada pelo administrador do sistema.");
            // Assert.Single proves the blocked attempt raised no second install intent.
            Assert.Single(Application.Atual.Intents, i => i.Type == "application/vnd.android.package-archive");
        }

        // Escolhe o item do menu lateral quando a tela inicial já o exibe
        private static async Task AbrirMenu(Aplicativo app, int item)
        {
            // First throws if no MenuFragment has been pushed yet.
            var menu = ((MenuFragment)app.Presenter.Pilha.First(t => t.View is MenuFragment).View).View.FindViewById<NavigationView>(Resource.Id.navigation_view);
            // Selection waits until the entry is visible, because visibility depends on the
            // configuration the menu reads.
            await app.Esperar(() => ((Android.Views.MenuItem)menu.Menu.FindItem(item)).IsVisible);
            menu.SelecionarItem(item);
        }

        private static async Task ComPos(SQLiteAsyncConnection db)
        {
            await LoginTests.Cadastro(db);
            // ModuloPos on the company enables the POS items used by the POS tests.
            await db.UpdateAsync(new Empresa { CdEmpresa = 1, Nome = "Garda Distribuidora", ModuloPos = true });
        }

        [Fact]
        public async Task CadastraPosComTokenEDeletaCobrancaPendente()
        {
            var (servidor, _) = await Servidor();
            await using var s = servidor;
            var app = await Aplicativo.Iniciar(ComPos);
            (await Configuracoes(app)).ConfigurarPos.Execute();
            (await app.Esperar<PosControleListViewModel>()).NovoPos.Execute();
            var pos = await app.Esperar<ConfigurarPosViewModel>();
            pos.Pos.Descricao = "Caixa 1";
            pos.Pos.SerialPos = "POS0001";
            pos.Pos.UsuarioPos = "pos";
            // The wrong password must fail token generation with an alert, and the corrected one
            // must produce the success toast.
            pos.Pos.SenhaPos = "errada";
            pos.Pos.ChaveAssinatura = "chave-pos";
            pos.GerarToken.Execute();
            await Alerta(app, "Não foi possível gerar o token. Verifique os dados do POS.");
            pos.Pos.SenhaPos = "pos123";
            pos.GerarToken.Execute();
            await app.Esperar(() => Application.Atual.Toasts.Contains("Token gerado com sucesso."));
            pos.Salvar.Execute();
            // Saving returns to the POS list, which is polled until it holds exactly the new
            // terminal.
            await app.Esperar(() => app.Tela<PosControleListViewModel>()?.PosControleList?.Count == 1);
            var salvo = app.Tela<PosControleListViewModel>().PosControleList[0];
            Assert.False(string.IsNullOrEmpty(salvo.TokenPos));

            // The token and serial are set directly so CreateRequest can be called without the UI.
            ConfigPos.TokenPos = salvo.TokenPos;
            ConfigPos.SerialPos = "POS0001";
            var item = new ItemRequest { ProductID = "1", Quantidade = "1", Preco = "10.00" };
            // Creates charge 123 on terminal POS0001, which is later deleted through the app.
            Assert.Equal("200", (await new CreateRequest().CriarPedido(new PosRequest { NumSerialPos = "POS0001", IDCobranca = 123, Itens = new List<ItemRequest> { item } })).responseCode);
            // O app guarda um só token, qualquer que seja o terminal da conta escolhido.
            Assert.Equal("200", (await new CreateRequest().CriarPedido(new PosRequest { NumSerialPos = "POS0002", IDCobranca = 123, Itens = new List<ItemRequest> { item } })).responseCode);
            // Cleared so the check after restart proves the app reloads the saved token by itself.
            ConfigPos.TokenPos = null;

            app = await app.Reiniciar();
            await app.Entrar();
            await AbrirMenu(app, Resource.Id.nav_deletar_pedido_pos);
            var deletar = await app.Esperar<DeletarPedidoPosViewModel>();
            // The deletion screen is used only once ConfigPos again holds the token that was
            // saved.
            await app.Esperar(() => ConfigPos.TokenPos == salvo.TokenPos);
            // Order 123 exists and is deleted; 999 was never created, so the server's not-found
            // reason is appended to the failure message.
            deletar.NrPedidoPos = "123";
            UserDialogs.Responder(true);
            deletar.DeletarPedido.Execute();
            await Alerta(app, "Pedido 123 deletado do POS.");
            deletar.NrPedidoPos = "999";
            UserDialogs.Responder(true);
            deletar.DeletarPedido.Execute();
            await Alerta(app, "Não foi possível deletar o pedido no POS.\nPedido 999 não encontrado ou não pendente no terminal.");
            ConfigPos.TokenPos = salvo.TokenPos;
            // After deletion, consulting charge 123 returns null.
            Assert.Null(await new CreateRequest().ConsultarPagamento("123"));
        }

        private static int PortaLivre()
        {
            // Port 0 makes the OS choose a free loopback port, which is read back and released for
            // the SMTP server to use.
            var ouvinte = new TcpListener(IPAddress.Loopback, 0);
            ouvinte.Start();
            var porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
            ouvinte.Stop();
            return porta;
        }

        // Pedido aberto nº 1 (cliente, condição, 2 x arroz), como salvo antes, aberto pela lista de pedidos.
        private static async Task<Aplicativo> AbrirPedido(Func<SQLiteAsyncConnection, Task> extra = null)
        {
            var app = await Aplicativo.Entrar(async db =>
            {
                await LoginTests.Cadastro(db);
                await db.InsertAsync(new Pessoa { CdPessoaInterno = 1, CdPessoaExterno = 10, Nome = "Mercado Bom Preço", Cliente = true, TipoVenda = 1, Email = "compras@bompreco.example" });
                await db.InsertAsync(new CondicaoPagamento { CdCondicaoPagamentoExterno = 1, Descricao = "A VISTA", Indice = 1 });
                await db.InsertAllAsync(new[]
                {
                    new Produto { CdProdutoExterno = 100, Situacao = 1, Codigo = "100", Descricao = "ARROZ TIPO 1 5KG", PrVenda = 25m, SimboloUnidade = "UN" },
                    new Produto { CdProdutoExterno = 101, Situacao = 1, Codigo = "101", Descricao = "FEIJAO CARIOCA 1KG", PrVenda = 8m, SimboloUnidade = "UN" }
                });
                // ValorProdutos 50 matches the single item below, 2 × 25.
                await db.InsertAsync(new Pedido { CdPedidoInterno = 1, CdEmpresa = 1, CdVendedor = 1, CdPessoa = 1, CdCondicaoPagamento = 1, DtPedido = DateTime.Now, Situacao = 5, ValorProdutos = 50m });
                await db.InsertAsync(new ItemPedido { CdItemPedidoInterno = 1, CdPedido = 1, CdProduto = 100, Quantidade = 2, PrUnitario = 25m });
                // extra runs in the same seeding delegate, so its rows exist before login.
                if (extra != null)
                {
                    await extra(db);
                }
            });
            await AbrirMenu(app, Resource.Id.nav_pedido);
            var lista = await app.Esperar<PedidoListViewModel>();
            // Only CdPedidoInterno is filled, which is enough for the list to open order 1.
            lista.SelecionaPedido.Execute(new Pedido { CdPedidoInterno = 1 });
            var pedido = (await app.Esperar<PedidoPagerViewModel>()).First;
            // Waiting for the selected condition ensures the order finished loading before callers
            // act on it.
            await app.Esperar(() => pedido.SelectedCondicao != null);
            return app;
        }

        [Fact]
        public async Task AdicionaProdutoLidoPelaCameraAoPedido()
        {
            var app = await AbrirPedido();
            var pedido = app.Tela<PedidoPagerViewModel>().First;

            // The code is queued for the camera before the reader opens, so the first frame yields
            // product 101.
            CameraSource.Mostrar("101");
            pedido.ExibeLeitorBarras.Execute();
            var leitor = await app.Esperar<LeitorBarrasViewModel>();
            await app.Esperar(() => leitor.Produto != null);
            Assert.Equal("FEIJAO CARIOCA 1KG", leitor.Produto.Descricao);
            // One SomaClick on a fresh read gives quantity 2, as asserted below.
            leitor.SomaClick.Execute();
            leitor.ConfirmaClick.Execute();
            await app.Esperar(() => app.Tela<LeitorBarrasViewModel>() == null);
            // Two rows: the seeded rice plus the scanned bean, both on order 1.
            await app.Esperar(() => app.Banco.Table<ItemPedido>().CountAsync().Result == 2);
            var item = await app.Banco.Table<ItemPedido>().Where(i => i.CdProduto == 101).FirstAsync();
            Assert.Equal(2, item.Quantidade);
            Assert.Equal(1, item.CdPedido);

            // An unknown code still fills Produto, with the "Não Encontrado" description;
            // cancelling closes the reader without adding anything.
            CameraSource.Mostrar("999");
            pedido.ExibeLeitorBarras.Execute();
            leitor = await app.Esperar<LeitorBarrasViewModel>();
            await app.Esperar(() => leitor.Produto != null);
            Assert.Equal("Não Encontrado", leitor.Produto.Descricao);
            leitor.CancelaClick.Execute();
            await app.Esperar(() => app.Tela<LeitorBarrasViewModel>() == null);
        }

        [Fact]
        public async Task EnviaPdfDoPedidoPorEmailOuRecusaEnderecoErrado()
        {
            // The same free port is given to the server and to the Email row, so the app's SMTP
            // send is captured in the server folder.
            var smtp = PortaLivre();
            var (servidor, pastaServidor) = await Servidor(smtp);
            await using var s = servidor;
            var app = await AbrirPedido(async db => await db.InsertAsync(new Email { CdEmail = 1, CdEmpresa = 1, EmailVal = "vendas@garda.example", Senha = "smtp", Smtp = "127.0.0.1", Porta = smtp }));
            var pedido = app.Tela<PedidoPagerViewModel>().First;

            // Yes to the prompt, then a null recipient keeps the customer's own e-mail (checked in
            // X-Envelope-To), followed by subject and body.
            UserDialogs.Responder(true);
            UserDialogs.ResponderTexto(null);
            UserDialogs.ResponderTexto("Pedido 1");
            UserDialogs.ResponderTexto("Segue o pedido.");
            pedido.GerarPdf.Execute();
            await Alerta(app, "E-mail enviado com sucesso");
            // Single requires exactly one captured message.
            var eml = File.ReadAllText(Directory.GetFiles(Path.Combine(pastaServidor, "emails")).Single());
            Assert.Contains("X-Envelope-To: compras@bompreco.example", eml);
            Assert.Contains("Pedido_1.pdf", eml);
            Assert.Contains("application/pdf", eml);

            UserDialogs.Responder(true);
            // A recipient without an @ ends in the "Não enviado" dialog, and the e-mail folder
            // still holds only the first file.
            UserDialogs.ResponderTexto("compras-bompreco");
            pedido.GerarPdf.Execute();
            await app.Esperar(() => UserDialogs.Mostrados.Any(m => m.Titulo == "Não enviado"));
            Assert.Single(Directory.GetFiles(Path.Combine(pastaServidor, "emails")));
        }

        // Modo Web: configura o usuário caixa pelo login, sincroniza e entra; o POS cadastrado como o cadastro de terminais o deixa; o
        // e-mail na porta dada.
        private static async Task<Aplicativo> EntrarWeb(WebApplication servidor, int portaSmtp = 0)
        {
            // Set before Iniciar so both login-time sync and later requests use this server's
            // /api/ path.
            FetchDataServiceWeb.UrlWeb = servidor.Urls.First() + "/api/";
            var app = await Aplicativo.Iniciar();
            var cfg = await Configuracoes(app);
            await app.Esperar(() => cfg.DhUltimaSincronizacao != null);
            cfg.SelectedItem = cfg.Items.First(i => (int)i.Value == 2);
            cfg.UsuarioWeb = "caixa";
            cfg.SenhaWeb = "web123";
            cfg.Sincronizar.Execute();
            await Alerta(app, "Os dados foram sincronizados");
            // Leaves the settings screen so the home screen loads in web mode.
            AndroidHost.Voltar();
            var home = await app.Esperar<HomeViewModel>();
            await app.Esperar(() => home.IsWeb);
            // The POS row is inserted after sync with the values used in the POS tests, including
            // serial POS0001 and the signature key.
            await app.Banco.InsertAsync(new PosCadastrados { Descricao = "Caixa 1", SerialPos = "POS0001", UsuarioPos = "pos", SenhaPos = "pos123", ChaveAssinatura = "chave-pos", IdCobranca = "7" });
            if (portaSmtp > 0)
            {
                // Points every synced Email row at the test's SMTP port.
                await app.Banco.ExecuteAsync("UPDATE Email SET Porta = ?", portaSmtp);
            }
            return app;
        }

        // Da lista de movimentos: nova NFC-e com o produto 1, condição "Cartão no POS", salva e aberta de novo; emitir (confirmado).
        private static async Task<PedidoPdvViewModel> EmitirNoPos(Aplicativo app, decimal percentualDesconto = 0)
        {
            await app.Esperar(() => app.Topo.ViewModel is PedidoPdvListViewModel l && l.PedidoList != null);
            var lista = (PedidoPdvListViewModel)app.Topo.ViewModel;
            lista.NovoPedido.Execute();
            // A new order is recognized by internal code 0 while the PDV pager is on top.
            await app.Esperar(() => Global.PedidoPagerPdvViewModel?.First?.Pedido?.CdPedidoInterno == 0 && app.Topo.ViewModel is PedidoPagerPdvViewModel);
            var pdv = Global.PedidoPagerPdvViewModel.First;
            pdv.ExibeAdicaoProduto.Execute();
            var produtos = await app.Esperar<ProdutoListaAdicaoViewModel>();
            await app.Esperar(() => produtos.ProdutoList?.Count > 0);
            var cafe = produtos.ProdutoList.First(p => p.Produto.CdProdutoExterno == 1);
            // Two increments give quantity 2, the basis of the 2 × 18,90 discount case.
            cafe.SomaClick.Execute(null);
            cafe.SomaClick.Execute(null);
            produtos.AdicionaItens.Execute();
            await app.Esperar(() => app.Topo.ViewModel is PedidoPagerPdvViewModel && pdv.ItemPedidoList?.Count == 1);
            // The command needs an EventArgs argument, so an empty one is passed.
            pdv.ExibeSelecaoCondicao.Execute(new GardaRen.Core.EventArgs());
            var condicoes = await app.Esperar<CondicaoListViewModel>();
            await app.Esperar(() => condicoes.CondicaoList?.Count > 0);
            // Picks the first condition with IntegracaoPos, which sends payment to the POS.
            condicoes.SelecionaCondicao.Execute(condicoes.CondicaoList.First(c => c.IntegracaoPos));
            await app.Esperar(() => app.Topo.ViewModel is PedidoPagerPdvViewModel && Global.PedidoPagerPdvViewModel.First.SelectedCondicao?.IntegracaoPos == true);
            // The order view model is read again from Global after returning from the condition
            // list, instead of reusing the earlier reference.
            pdv = Global.PedidoPagerPdvViewModel.First;
            // The discount is set on the model just before Finaliza, so it is included in the POS
            // charge.
            pdv.Pedido.PercentualDesconto = percentualDesconto;
            // Confirms finalization; the helper returns only when the POS payment screen is open.
            UserDialogs.Responder(true);
            pdv.Finaliza.Execute();
            await app.Esperar<PagamentoPosViewModel>();
            return pdv;
        }

        [Fact]
        public async Task NfcePagaNoPosEEmitidaComAutorizacaoOuCanceladaVoltaAberta()
        {
            var smtp = PortaLivre();
            var (servidor, pastaServidor) = await Servidor(smtp);
            await using var s = servidor;
            var app = await EntrarWeb(servidor, smtp);
            app.Tela<MenuViewModel>().ShowMovimentoCommand.Execute();

            var pdv = await EmitirNoPos(app);
            var cdPedido = pdv.Pedido.CdPedidoInterno;
            // Queued for the prompts after authorization: the no answer first, then the e-mail
            // recipient, subject and body checked below.
            UserDialogs.Responder(false);
            UserDialogs.ResponderTexto("consumidor@cliente.example");
            UserDialogs.ResponderTexto("Sua NFC-e");
            UserDialogs.ResponderTexto("Segue a NFC-e.");
            using (var cliente = new HttpClient())
            {
                // Payment is simulated by posting a credit payment to terminal POS0001 on the
                // server.
                var pago = await cliente.PostAsync(servidor.Urls.First() + "/pos/terminal/POS0001/pagar", new StringContent("{\"Tipo\":\"CREDITO\"}", System.Text.Encoding.UTF8, "application/json"));
                Assert.True(pago.IsSuccessStatusCode);
            }
            await Alerta(app, "NFC-e 1 autorizada.");
            await app.Esperar(() => app.Topo.ViewModel is PedidoPdvListViewModel);
            await Alerta(app, "E-mail enviado com sucesso");
            var eml = File.ReadAllText(Directory.GetFiles(Path.Combine(pastaServidor, "emails")).Single());
            Assert.Contains("X-Envelope-To: consumidor@cliente.example", eml);
            // The regex collects each part's content type and file name; exactly a .txt and an
            // .xml, in that order, must be attached.
            Assert.Equal(new[] { "text/plain NFCe_1.txt", "application/xml NFCe_1.xml" }, Regex.Matches(eml, @"Content-Type: (\S+);.* name=([^;\s]+)").Select(m => m.Groups[1] + " " + m.Groups[2]));
            var emitido = await app.Banco.FindAsync<Pedido>(cdPedido);
            Assert.False(string.IsNullOrEmpty(emitido.NumeroAutorizacao));
            // IdVendaPosControle is built as the serial, a dash and the payment id.
            Assert.Equal("POS0001-" + emitido.IdPagtoPosControle, emitido.IdVendaPosControle);
            // One charge sent gives SeqCobranca 1.
            Assert.Equal(1, (await app.Banco.Table<PosCadastrados>().FirstAsync()).SeqCobranca);

            pdv = await EmitirNoPos(app);
            cdPedido = pdv.Pedido.CdPedidoInterno;
            // Cancelling on the payment screen must leave the order at Situacao 5, the value
            // AbrirPedido seeds for an open order.
            app.Tela<PagamentoPosViewModel>().CancelCommand.Execute();
            await app.Esperar(() => app.Tela<PagamentoPosViewModel>() == null);
            await app.Esperar(() => app.Banco.FindAsync<Pedido>(cdPedido).Result.Situacao == 5);
            await app.Esperar(() => app.Topo.ViewModel is PedidoPdvListViewModel);
            ConfigPos.SerialPos = "POS0001";
            Assert.Null(await new CreateRequest().ConsultarPagamento("700002"));
        }

        // A NFC-e paga no POS guarda o pedido do POS; cancelada, avisa que o pagamento não foi estornado.
        [Fact]
        public async Task NfcePagaNoPosCanceladaAvisaQueOPagamentoNaoFoiEstornado()
        {
            var (servidor, _) = await Servidor();
            await using var s = servidor;
            var app = await EntrarWeb(servidor);
            app.Tela<MenuViewModel>().ShowMovimentoCommand.Execute();
            var cdPedido = (await EmitirNoPos(app)).Pedido.CdPedidoInterno;
            UserDialogs.Responder(true);
            using (var cliente = new HttpClient())
            {
                await cliente.PostAsync(servidor.Urls.First() + "/pos/terminal/POS0001/pagar", new StringContent("{\"Tipo\":\"CREDITO\"}", System.Text.Encoding.UTF8, "application/json"));
            }
            await app.Esperar(() => app.Topo.ViewModel is PedidoPdvListViewModel l && l.PedidoList?.Any(p => p.CdPedidoInterno == cdPedido && p.Situacao == 8) == true);
            // The POS order id must be kept on the emitted order, since cancelling later relies on
            // it.
            Assert.False(string.IsNullOrEmpty((await app.Banco.FindAsync<Pedido>(cdPedido)).IdPedidoPos));

            var lista = (PedidoPdvListViewModel)app.Topo.ViewModel;
            lista.SelecionaPedido.Execute(lista.PedidoList.First(p => p.CdPedidoInterno == cdPedido));
            await app.Esperar(() => app.Topo.ViewModel is PedidoPagerPdvViewModel && Global.PedidoPagerPdvViewModel.First.Pedido?.CdPedidoInterno == cdPedido && Global.PedidoPagerPdvViewModel.First.ItemPedidoList?.Count > 0);
            // Two confirmations reach the cancellation, which warns that the POS payment was not
            // reversed.
            UserDialogs.Responder(true);
            UserDialogs.Responder(true);
            Global.PedidoPagerPdvViewModel.First.Finaliza.Execute();
            await Alerta(app, "O pagamento não foi estornado.");
        }

        // Emitida pelo POS com desconto geral: cada item vai à cobrança com o preço já descontado (2 x 18,90 a 10% = 34,02).
        [Fact]
        public async Task NfceEmitidaPeloPosCobraOsItensComODescontoGeral()
        {
            var (servidor, _) = await Servidor();
            await using var s = servidor;
            var app = await EntrarWeb(servidor);
            // EmiteNfcePos makes the POS emit the NFC-e, so the charge carries item prices.
            await app.Banco.ExecuteAsync("UPDATE PosCadastrados SET EmiteNfcePos = 1");
            app.Tela<MenuViewModel>().ShowMovimentoCommand.Execute();
            await EmitirNoPos(app, 10);
            using (var cliente = new HttpClient())
            {
                // Reads the server's charge list, and Single requires exactly one charge.
                var cobranca = JsonNode.Parse(await cliente.GetStringAsync(servidor.Urls.First() + "/pos_cobranca")).AsArray().Single();
                // Each 18,90 item drops 10% to 17,01, and 2 × 17,01 gives 34,02.
                Assert.Equal(34.02m, (decimal)cobranca["Valor"]);
            }
        }

        [Fact]
        public async Task ContaEstoquePelaCameraComLeitorMantidoAberto()
        {
            var app = await Aplicativo.Entrar(async db =>
            {
                await LoginTests.Cadastro(db);
                // ManterLeitorBarrasAbertoPedAndroid keeps the reader open between reads.
                await db.UpdateAsync(new Configuracao { CdConfiguracao = 1, CdEmpresa = 1, ContEstoqueTablet = true, ManterLeitorBarrasAbertoPedAndroid = true });
                await db.InsertAsync(new Produto { CdProdutoExterno = 100, Situacao = 1, Codigo = "100", Descricao = "ARROZ TIPO 1 5KG", PrVenda = 25m, SimboloUnidade = "UN" });
            });
            await AbrirMenu(app, Resource.Id.nav_contagem_estoque);
            var contagem = await app.Esperar<ContagemEstoqueViewModel>();
            await app.Esperar(() => contagem.ContagemEstoqueList != null);
            // Campo reads the private _config field; the reader is opened only after the
            // configuration has loaded.
            await app.Esperar(() => Aplicativo.Campo(contagem, "_config") != null);
            contagem.ExibeLeitorBarras.Execute();
            var leitor = await app.Esperar<LeitorBarrasViewModel>();
            // Baseline beep count, since the counter is shared across the process.
            var bipes = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Tocadas;
            for (var i = 0; i < 2; i++)
            {
                CameraSource.Mostrar("100");
                await app.Esperar(() => leitor.Produto?.Encontrado == true);
                leitor.ConfirmaClick.Execute();
                // Each confirmation clears Produto while the reader stays on screen, ready for the
                // next code.
                await app.Esperar(() => leitor.Produto == null);
            }
            Assert.Same(leitor, app.Tela<LeitorBarrasViewModel>());
            // One beep for each of the two reads.
            Assert.Equal(bipes + 2, Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Tocadas);
            leitor.CancelaClick.Execute();
            await app.Esperar(() => app.Tela<LeitorBarrasViewModel>() == null);
            var item = await app.Banco.Table<ItemContagemEstoque>().Where(c => c.CdProduto == 100).FirstAsync();
            Assert.Equal(2, item.Quantidade);
            // Both reads of code 100 are merged into one row with quantity 2.
            Assert.Equal(1, await app.Banco.Table<ItemContagemEstoque>().CountAsync());
        }

        [Fact]
        public async Task ReferenciaNaNfeAChaveLidaPelaCamera()
        {
            var (servidor, _) = await Servidor();
            await using var s = servidor;
            var app = await EntrarWeb(servidor);
            // A seeded NF-e order with one item, so the NF-e list shows exactly one entry.
            await app.Banco.InsertAsync(new Pedido { CdPedidoInterno = 1, Nfe = true, Situacao = 5, CdEmpresa = 1, DtPedido = DateTime.Now });
            await app.Banco.InsertAsync(new ItemPedido { CdPedido = 1, CdProduto = 1, Quantidade = 1, PrUnitario = 18.9m });
            await AbrirMenu(app, Resource.Id.nav_nfe);
            var lista = await app.Esperar<PedidoNfeListViewModel>();
            await app.Esperar(() => lista.PedidoList?.Count == 1);
            lista.SelecionaPedido.Execute(lista.PedidoList[0]);
            var pager = await app.Esperar<PedidoPagerNfeViewModel>();
            // Fourth is the pager page for referenced documents, used once its item list has
            // loaded.
            await app.Esperar(() => pager.Fourth?.Pedido?.ItemPedidoList?.Count == 1);
            var refs = pager.Fourth;

            // The first key must be rejected with the invalid-key alert and only the second kept,
            // as the assertions after the loop require.
            foreach (var chave in new[] { "35250111222333000181550010000000011000000019", "35250111222333000181550010000000011000000010" })
            {
                CameraSource.Mostrar(chave);
                refs.LeitorBarras.Execute();
                // Adding waits until the scanned key has reached ChaveDocumento and the reader has
                // closed.
                await app.Esperar(() => refs.ChaveDocumento == chave && app.Tela<LeitorBarrasViewModel>() == null);
                refs.AdicionaDocumentoReferenciado.Execute();
            }
            await Alerta(app, "É necessário informar uma chave NF-e válida.");
            await app.Esperar(() => refs.DocumentoReferenciadoList?.Count == 1);
            Assert.Equal("35250111222333000181550010000000011000000010", refs.DocumentoReferenciadoList[0].DocumentoReferenciado.CodigoChave);
        }

        [Fact]
        public async Task NfeEmitidaEnviadaPorEmailComSeuDocumento()
        {
            var smtp = PortaLivre();
            var (servidor, pastaServidor) = await Servidor(smtp);
            await using var s = servidor;
            var app = await EntrarWeb(servidor, smtp);
            // The customer is the first person received in sync.
            var cliente = await app.Banco.Table<Pessoa>().FirstAsync();
            // CdVendedor comes from Global, so the order belongs to the logged-in seller and shows
            // in the NF-e list.
            await app.Banco.InsertAsync(new Pedido { CdPedidoInterno = 1, Nfe = true, Situacao = 5, CdEmpresa = 1, CdVendedor = Global.CdVendedor, DtPedido = DateTime.Now, CdPessoa = cliente.CdPessoaInterno, CdTipoMovimento = 2, CdCondicaoPagamento = 1 });
            await app.Banco.InsertAsync(new ItemPedido { CdPedido = 1, CdProduto = 1, Quantidade = 1, PrUnitario = 18.9m });
            await AbrirMenu(app, Resource.Id.nav_nfe);
            var lista = await app.Esperar<PedidoNfeListViewModel>();
            await app.Esperar(() => lista.PedidoList?.Count == 1);
            lista.SelecionaPedido.Execute(lista.PedidoList[0]);
            var pager = await app.Esperar<PedidoPagerNfeViewModel>();
            await app.Esperar(() => pager.First?.ItemPedidoList?.Count == 1 && pager.First.SelectedPessoa != null);

            // Answers queued for the finalize flow: yes, no, then the e-mail recipient, subject
            // and body.
            UserDialogs.Responder(true);
            UserDialogs.Responder(false);
            UserDialogs.ResponderTexto("fiscal@cliente.example");
            UserDialogs.ResponderTexto("Sua NF-e");
            UserDialogs.ResponderTexto("Segue a NF-e.");
            pager.First.Finaliza.Execute();
            await Alerta(app, "E-mail enviado com sucesso");
            // The test expects Situacao 8 once the NF-e is emitted and sent.
            Assert.Equal(8, (await app.Banco.FindAsync<Pedido>(1)).Situacao);
            await app.Esperar(() => app.Topo.ViewModel is PedidoNfeListViewModel);
            var eml = File.ReadAllText(Directory.GetFiles(Path.Combine(pastaServidor, "emails")).Single());
            Assert.Contains("X-Envelope-To: fiscal@cliente.example", eml);
            Assert.Contains("Content-Disposition: attachment", eml);
        }
    }
}
