/*
 * Runs the app end to end against an in-process backend server and drives its screens through
 * their view models. Entrar does the shared setup: a temp folder, the server (which a hook can
 * change before the app's first sync), the app, Web-mode configuration and a successful sync,
 * ending on the Home screen. Helpers then build NFC-e and NF-e movements screen by screen, waiting
 * for each expected view model to reach the top before acting on it. Prompts are answered by
 * setting UserDialogs responses before the command that raises them. Results are checked in the
 * local database, in the dialogs recorded in UserDialogs.Mostrados and in the jobs captured by the
 * Android print manager.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using GardaRen.Core.ViewModels;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace GardaRen.Tests
{
    /// <summary>
    /// The helpers are static and share process-wide state: FetchDataServiceWeb.UrlWeb, the
    /// UserDialogs record, Global and the print manager. Each Entrar call points that state at a
    /// new server, and every test stops its server in a finally block, even when an assertion
    /// fails.
    /// </summary>
    public class WebTests
    {
        // Servidor de retaguarda no processo e o app apontado para a sua API Web.
        private static async Task<WebApplication> Servidor(string pasta)
        {
            // Port 0 is passed and the real address is read back from servidor.Urls below. The
            // tests depend on the seeded data: products, people, payment conditions and movement
            // types looked up by external code.
            var servidor = await GardaRen.Stubs.Server.ServidorRetaguarda.Iniciar(Path.Combine(pasta, "servidor"), 0, seed: true);
            FetchDataServiceWeb.UrlWeb = servidor.Urls.First().TrimEnd('/') + "/api/";
            return servidor;
        }

        // Configura o modo "NF-e/NFC-e" com o usuário Web e sincroniza, pela tela de configurações aberta do login.
        private static async Task<SettingsInicialViewModel> Configurar(Aplicativo app, string usuario = "caixa", string senha = "web123")
        {
            app.Tela<LoginViewModel>().ExibeConfiguracao.Execute();
            var cfg = await app.Esperar<SettingsInicialViewModel>();
            await app.Esperar(() => cfg.DhUltimaSincronizacao != null);
            // First throws if no option has Value 2. The int cast unboxes Value so it can be
            // compared.
            cfg.SelectedItem = cfg.Items.First(i => (int)i.Value == 2);
            cfg.UsuarioWeb = usuario;
            cfg.SenhaWeb = senha;
            return cfg;
        }

        private static async Task Sincronizar(Aplicativo app, SettingsInicialViewModel cfg)
        {
            // Dialogs are counted before syncing, so only dialogs raised by this sync are checked
            // and an older success alert cannot end the wait.
            var antes = UserDialogs.Mostrados.Count;
            cfg.Sincronizar.Execute();
            // Waits up to 20 seconds for either outcome, so a failed sync ends the wait at once
            // instead of running out the timeout.
            await Mostrado(app, m => m.Titulo == "Sincronizado com sucesso" || m.Titulo == "Erro ao sincronizar", 20, antes);
            // Takes the last alert after the count. Assert.True shows its message on failure, so a
            // sync error reports the alert's own text.
            var fim = UserDialogs.Mostrados.Skip(antes).Last(m => m.Tipo == "Alerta");
            Assert.True(fim.Titulo == "Sincronizado com sucesso", fim.Mensagem);
        }

        /// <summary>
        /// Polls through app.Esperar for up to segundos seconds until any dialog recorded from
        /// index desde onward matches. The default desde of 0 also accepts dialogs raised by
        /// earlier steps.
        /// </summary>
        private static Task Mostrado(Aplicativo app, Func<Mostrado, bool> condicao, int segundos = 10, int desde = 0) =>
            app.Esperar(() => UserDialogs.Mostrados.Skip(desde).Any(condicao), segundos);

        public static async Task<(Aplicativo, WebApplication)> Entrar(Func<WebApplication, Task> retaguarda = null)
        {
            // A new temp folder on each call keeps every run's files apart: the server uses a
            // servidor subfolder and the app uses the folder itself.
            var pasta = Directory.CreateTempSubdirectory("gardaren").FullName;
            var servidor = await Servidor(pasta);
            if (retaguarda != null)
            {
                // The hook runs before the app exists, so backend changes such as added or deleted
                // rows are already in place for the first sync.
                await retaguarda(servidor);
            }
            var app = await Aplicativo.Iniciar(null, pasta);
            // Configurar returns the settings view model that Sincronizar then drives. If the sync
            // does not succeed, the test fails here.
            await Sincronizar(app, await Configurar(app));
            // Leaves the settings screen with a host back action, and Inicio then waits for the
            // Web Home screen.
            AndroidHostVoltar();
            await Inicio(app);
            return (app, servidor);
        }

        // A tela inicial do modo Web, pronta.
        private static async Task<HomeViewModel> Inicio(Aplicativo app)
        {
            // It is not enough for Home to be on top: its view model must be in Web mode and
            // app.InicioPronto must hold.
            await app.Esperar(() => app.Topo.ViewModel is HomeViewModel h && h.IsWeb && app.InicioPronto());
            return (HomeViewModel)app.Topo.ViewModel;
        }

        private static void AndroidHostVoltar() => Android.App.AndroidHost.Voltar();

        /// <summary>
        /// Print jobs go through the Android print service. The tests count Impressoes before an
        /// action and wait for that count to grow.
        /// </summary>
        private static Android.Print.PrintManager Impressora => (Android.Print.PrintManager)Android.App.Application.Atual.GetSystemService(Android.Content.Context.PrintService);

        /// <summary>
        /// Reads the file behind the newest print job. Last throws when nothing has been printed,
        /// and the cast fails if that job's adapter is another type.
        /// </summary>
        private static string Impresso() => File.ReadAllText(((GardaRen.Droid.Services.FileService.DocumentoImpressao)Impressora.Impressoes.Last().Adapter).Caminho);

        // Adiciona produtos pela tela de adição (um clique em "+" por unidade) e volta à tela do movimento.
        private static async Task AdicionarProdutos(Aplicativo app, Func<Task> abrir, params (int Produto, int Quantidade)[] itens)
        {
            // abrir is a callback, so the caller decides which screen opens the add list.
            await abrir();
            var lista = await app.Esperar<ProdutoListaAdicaoViewModel>();
            // The null-conditional covers the moment before the list loads, and the wait ends only
            // once it has entries.
            await app.Esperar(() => lista.ProdutoList?.Count > 0);
            foreach (var (produto, quantidade) in itens)
            {
                // Products are matched by their external code, and First throws when the code is
                // missing from the list.
                var w = lista.ProdutoList.First(p => p.Produto.CdProdutoExterno == produto);
                // Each SomaClick adds one unit: a quantity of 3 means three clicks, and 0 leaves
                // that product unchanged.
                for (var i = 0; i < quantidade; i++)
                {
                    w.SomaClick.Execute(null);
                }
            }
            // AdicionaItens sends all the counted products back at once. The wait below ends when
            // the add list is no longer on top.
            lista.AdicionaItens.Execute();
            await app.Esperar(() => app.Topo.ViewModel is not ProdutoListaAdicaoViewModel);
        }

        // Nova NFC-e pela lista de movimentos (menu), com itens, salva; devolve a lista.
        private static async Task<PedidoPdvListViewModel> NovaNfce(Aplicativo app, params (int, int)[] itens)
        {
            // Opens the movement list from the menu. Its PedidoList is awaited so the count taken
            // before creation is accurate.
            app.Tela<MenuViewModel>().ShowMovimentoCommand.Execute();
            var lista = await app.Esperar<PedidoPdvListViewModel>();
            await app.Esperar(() => lista.PedidoList != null);
            var antes = lista.PedidoList.Count;
            lista.NovoPedido.Execute();
            // An unsaved new movement has CdPedidoInterno 0, which tells it apart from a movement
            // that has been opened.
            var pdv = await TelaNfce(app, n => n.Pedido.CdPedidoInterno == 0);
            await AdicionarProdutos(app, () => pdv.DoExibeAdicaoProduto(), itens);
            // A tela mostrada na volta da adição é outra instância: ela chega ao mesmo movimento.
            pdv = await TelaNfce(app, n => n.ItemPedidoList?.Count == itens.Length && n.ItemPedidoList.All(i => i.CdItemPedidoInterno > 0));
            // Save runs on the reloaded instance, the one whose items are already persisted
            // (CdItemPedidoInterno > 0).
            pdv.Save.Execute();
            // Waits until the list has one more entry than before. The result is read from the top
            // again because it may be a new list instance.
            await app.Esperar(() => app.Topo.ViewModel is PedidoPdvListViewModel l && l.PedidoList?.Count == antes + 1);
            return (PedidoPdvListViewModel)app.Topo.ViewModel;
        }

        // A lista de movimentos no topo, carregada.
        private static async Task<T> Lista<T>(Aplicativo app) where T : class
        {
            // The is T check comes first, so the dynamic read of PedidoList happens only on a T.
            // The cast through object is needed because the generic T cannot be cast directly from
            // the view model's static type.
            await app.Esperar(() => app.Topo.ViewModel is T && ((dynamic)app.Topo.ViewModel).PedidoList != null);
            return (T)(object)app.Topo.ViewModel;
        }

        // A tela de NFC-e mostrada (o pager no topo), com a condição dada.
        private static async Task<PedidoPdvViewModel> TelaNfce(Aplicativo app, Func<PedidoPdvViewModel, bool> condicao)
        {
            // The null checks on First and Pedido skip the moment before the pager's first page
            // loads, and condicao then selects the wanted state.
            await app.Esperar(() => app.Topo.ViewModel is PedidoPagerPdvViewModel p && p.First?.Pedido != null && condicao(p.First));
            return ((PedidoPagerPdvViewModel)app.Topo.ViewModel).First;
        }

        private static Task<PedidoPdvViewModel> AbrirNfce(Aplicativo app, PedidoPdvListViewModel lista, int cdPedido)
        {
            // First throws if the code is not in the current list.
            lista.SelecionaPedido.Execute(lista.PedidoList.First(p => p.CdPedidoInterno == cdPedido));
            // Also requires items, so the returned screen has its movement loaded in full and not
            // only the header.
            return TelaNfce(app, n => n.Pedido.CdPedidoInterno == cdPedido && n.ItemPedidoList?.Count > 0);
        }

        private static async Task<Pedido> Situacao(Aplicativo app, int cdPedido, int situacao)
        {
            // Rereads the row every 20 ms for about 10 seconds. On timeout, the failure shows the
            // current state and every recorded dialog, where the app's reason usually appears.
            var limite = DateTime.Now.AddSeconds(10);
            Pedido p;
            while ((p = await app.Banco.FindAsync<Pedido>(cdPedido)).Situacao != situacao)
            {
                Assert.True(DateTime.Now < limite, $"situação {p.Situacao}; mostradas: " + string.Join(" | ", UserDialogs.Mostrados));
                await Task.Delay(20);
            }
            return p;
        }

        [Fact]
        public async Task NfceCriaEmiteReimprimeCancelaEExclui()
        {
            var (app, servidor) = await Entrar();
            try
            {
                // Product 1 with two units and product 2 with three give two item rows, which are
                // checked below. A saved NFC-e that has not been emitted has state 5.
                var lista = await NovaNfce(app, (1, 2), (2, 3));
                var pedido = lista.PedidoList.Single();
                Assert.Equal(5, pedido.Situacao);
                Assert.Equal(2, await app.Banco.Table<ItemPedido>().Where(i => i.CdPedido == pedido.CdPedidoInterno).CountAsync());

                // Desconto geral acima do limite (10% de 52,77): o teto truncado ao centavo, com um só alerta, é emitido.
                var pdv = await AbrirNfce(app, lista, pedido.CdPedidoInterno);
                // Asks for 50, above the cap, and the setter replaces it. With 5.27 off, 52.77
                // becomes the 47.50 total that the receipt is expected to print.
                pdv.Pedido.ValorDesconto = 50;
                Assert.Equal(5.27m, pdv.Pedido.ValorDesconto);
                Assert.Single(UserDialogs.Mostrados, m => m.Titulo == "Desconto geral superior ao limite máximo");
                // The confirmation answer is set before Finaliza runs, because the prompt is
                // raised during that command.
                UserDialogs.Responder(true);
                pdv.Finaliza.Execute();
                // State 8 is Emitido/Impressa, as the filter labels below show. The first emission
                // gets number 1 and a server id.
                var emitido = await Situacao(app, pedido.CdPedidoInterno, 8);
                Assert.Equal(1, emitido.NumeroPedido);
                Assert.True(emitido.CdPedidoExterno > 0);
                await Mostrado(app, m => m.Titulo == "Retorno Emissão" && m.Mensagem == "NFC-e 1 autorizada.");
                Assert.Contains("CONSUMIDOR NAO IDENTIFICADO", Impresso());
                Assert.Matches(@"TOTAL R\$ +47\.50", Impresso());

                // Reimpressão: o servidor devolve o documento guardado, sem nova numeração.
                lista = await Lista<PedidoPdvListViewModel>(app);
                // Counted before the reprint, so the wait below checks for exactly one new job.
                var impressoes = Impressora.Impressoes.Count;
                (await AbrirNfce(app, lista, pedido.CdPedidoInterno)).Reimprimir.Execute();
                // O ícone de emitir/cancelar da tela mostrada lê o movimento dela.
                var finalizar = (Android.Views.MenuItem)((Android.Support.V4.App.Fragment)app.Topo.View).Activity.Menu.FindItem(GardaRen.Droid.Resource.Id.action_finalizar_pedido);
                await app.Esperar(() => finalizar.IconeId == GardaRen.Droid.Resource.Drawable.gerar_xml_movimento);
                await app.Esperar(() => Impressora.Impressoes.Count == impressoes + 1);
                // The reprint still shows number 1, so no new number was assigned.
                Assert.Contains("DANFE NFC-e 1 serie 1", Impresso());

                // Cancelamento do emitido.
                UserDialogs.Responder(true);
                // Uses the global pager because the screen opened for the reprint was not kept.
                // With the movement already emitted, Finaliza cancels it.
                Global.PedidoPagerPdvViewModel.First.Finaliza.Execute();
                // State 4 is Cancelado.
                await Situacao(app, pedido.CdPedidoInterno, 4);
                await Mostrado(app, m => m.Titulo == "Retorno Emissão" && m.Mensagem == "NFC-e 1 Cancelada");

                // Outra: "Não" (o terceiro botão) não emite; depois emitida com CPF informado (um inválido antes é recusado).
                lista = await NovaNfce(app, (3, 1));
                // The new movement is the one whose code differs from the cancelled movement's
                // code.
                var segunda = lista.PedidoList.First(p => p.CdPedidoInterno != pedido.CdPedidoInterno).CdPedidoInterno;
                // Answers the option prompt with Não, so this run of Finaliza ends without
                // emitting.
                UserDialogs.ResponderTexto("Não");
                (await AbrirNfce(app, lista, segunda)).Finaliza.Execute();
                await Mostrado(app, m => m.Tipo == "Opcoes" && m.Mensagem.Contains("Informar CPF/CNPJ"));
                // The next run answers false to the first prompt and enters a document that the
                // app refuses.
                UserDialogs.Responder(false);
                UserDialogs.ResponderTexto("12345678900");
                Global.PedidoPagerPdvViewModel.First.Finaliza.Execute();
                await Mostrado(app, m => m.Mensagem == "Insira um CPF/CNPJ válido.");
                UserDialogs.Responder(false);
                // A document the app accepts; it is expected on the printed receipt.
                UserDialogs.ResponderTexto("52998224725");
                Global.PedidoPagerPdvViewModel.First.Finaliza.Execute();
                // Numbering continues: this emission gets number 2 even though number 1 was
                // cancelled.
                Assert.Equal(2, (await Situacao(app, segunda, 8)).NumeroPedido);
                await Mostrado(app, m => m.Mensagem == "NFC-e 2 autorizada.");
                Assert.Contains("CONSUMIDOR 52998224725", Impresso());

                // Lista por situação.
                lista = await Lista<PedidoPdvListViewModel>(app);
                // Filters by the displayed label. State 4 lists only the first movement, which was
                // cancelled.
                await lista.DoSituacaoSelectionChanged("4 - Cancelado");
                Assert.Equal(new[] { pedido.CdPedidoInterno }, lista.PedidoList.Select(p => p.CdPedidoInterno));
                await lista.DoSituacaoSelectionChanged("8 - Emitido/Impressa");
                Assert.Equal(new[] { segunda }, lista.PedidoList.Select(p => p.CdPedidoInterno));
                await lista.DoSituacaoSelectionChanged("0 - Todas");
                // With all states shown, the expected order puts the newer movement first.
                Assert.Equal(new[] { segunda, pedido.CdPedidoInterno }, lista.PedidoList.Select(p => p.CdPedidoInterno));
            }
            finally
            {
                await servidor.StopAsync();
            }
        }

        private static async Task<PedidoNfeViewModel> TelaNfe(Aplicativo app, Func<PedidoNfeViewModel, bool> condicao = null)
        {
            // Unlike TelaNfce, a null condicao accepts any loaded NF-e screen, and First itself is
            // not null-checked here.
            await app.Esperar(() => app.Topo.ViewModel is PedidoPagerNfeViewModel p && p.First.Pedido != null && (condicao == null || condicao(p.First)));
            return ((PedidoPagerNfeViewModel)app.Topo.ViewModel).First;
        }

        // Nova NF-e pela lista do menu: destinatário, tipo de movimento, condição e itens; salva e devolve a lista.
        private static async Task<PedidoNfeListViewModel> NovaNfe(Aplicativo app, params (int, int)[] itens)
        {
            app.Tela<MenuViewModel>().ShowNfeCommand.Execute();
            var lista = await app.Esperar<PedidoNfeListViewModel>();
            await app.Esperar(() => lista.PedidoList != null);
            var antes = lista.PedidoList.Count;
            lista.NovoPedido.Execute();
            var nfe = await TelaNfe(app, n => n.Pedido.CdPedidoInterno == 0);

            // The person picker gets TouchDown = true; the pickers below get default EventArgs.
            nfe.ExibeAdicaoPessoa.Execute(new GardaRen.Core.EventArgs { TouchDown = true });
            var pessoas = await app.Esperar<PessoaListViewModel>();
            await app.Esperar(() => pessoas.PessoaList?.Count > 0);
            // The recipient is the person with external code 2.
            pessoas.AbreInclusaoPessoaSelecionada.Execute(pessoas.PessoaList.First(p => p.CdPessoaExterno == 2));
            // Each picker returns to a fresh pager, so nfe is fetched again after every step,
            // waiting until the field just chosen is set.
            nfe = await TelaNfe(app, n => n.SelectedPessoa != null);

            nfe.ExibeSelecaoTipoMovimento.Execute(new GardaRen.Core.EventArgs());
            var tipos = await app.Esperar<TipoMovimentoListViewModel>();
            await app.Esperar(() => tipos.TipoMovimentoList != null);
            // Only one movement type is offered for an NF-e, and the test fails if the list holds
            // anything else.
            Assert.Equal(new[] { "Venda NF-e" }, tipos.TipoMovimentoList.Select(t => t.Descricao));
            tipos.SelecionaTipoMovimento.Execute(tipos.TipoMovimentoList[0]);
            nfe = await TelaNfe(app, n => n.SelectedTipoMovimento != null);

            nfe.ExibeSelecaoCondicao.Execute(new GardaRen.Core.EventArgs());
            var condicoes = await app.Esperar<CondicaoListViewModel>();
            await app.Esperar(() => condicoes.CondicaoList?.Count > 0);
            // Payment condition with external code 2, which the caller later expects to be stored
            // as CdCondicaoPagamento.
            condicoes.SelecionaCondicao.Execute(condicoes.CondicaoList.First(c => c.CdCondicaoPagamentoExterno == 2));
            nfe = await TelaNfe(app, n => n.SelectedCondicao != null);

            await AdicionarProdutos(app, () => nfe.DoExibeAdicaoProduto(), itens);
            // Uses the same persisted-items wait as NovaNfce before saving.
            nfe = await TelaNfe(app, n => n.ItemPedidoList?.Count == itens.Length && n.ItemPedidoList.All(i => i.CdItemPedidoInterno > 0));
            nfe.Save.Execute();
            await app.Esperar(() => app.Topo.ViewModel is PedidoNfeListViewModel l && l.PedidoList?.Count == antes + 1);
            return (PedidoNfeListViewModel)app.Topo.ViewModel;
        }

        private static async Task<PedidoPagerNfeViewModel> AbrirNfe(Aplicativo app, PedidoNfeListViewModel lista, int cdPedido)
        {
            lista.SelecionaPedido.Execute(lista.PedidoList.First(p => p.CdPedidoInterno == cdPedido));
            await TelaNfe(app, n => n.Pedido.CdPedidoInterno == cdPedido && n.ItemPedidoList?.Count > 0);
            // Returns the whole pager because the NF-e tests work on its other pages: items on
            // Second, transport on Third and referenced documents on Fourth.
            return (PedidoPagerNfeViewModel)app.Topo.ViewModel;
        }

        /// <summary>
        /// Appends a modulo-11 check digit, with weights 2 to 9 cycling from the rightmost digit.
        /// Example: for 123, 3×2 + 2×3 + 1×4 = 16, 16 % 11 = 5, and the digit is 11 − 5 = 6, giving
        /// 1236. Characters are assumed to be digits and are not checked.
        /// </summary>
        private static string ChaveValida(string corpo)
        {
            int soma = 0;
            for (int i = corpo.Length - 1, peso = 2; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
            {
                soma += (corpo[i] - '0') * peso;
            }
            // A remainder of 0 or 1 gives digit 0; otherwise 11 minus a remainder of 2 to 10 gives
            // 1 to 9, so exactly one character is appended.
            return corpo + (soma % 11 <= 1 ? 0 : 11 - soma % 11);
        }

        [Fact]
        public async Task NfeCriaComVolumesEReferenciaEmiteReimprimeCancelaEEstorna()
        {
            var (app, servidor) = await Entrar();
            try
            {
                // Product 1 with two units and product 3 with one unit.
                var lista = await NovaNfe(app, (1, 2), (3, 1));
                var cd = lista.PedidoList.Single().CdPedidoInterno;
                var salvo = await app.Banco.FindAsync<Pedido>(cd);
                Assert.True(salvo.Nfe);
                // Saving stores state 5, movement type 2 and condition 2, as picked in NovaNfe.
                Assert.Equal((5, 2, 2), (salvo.Situacao, salvo.CdTipoMovimento, salvo.CdCondicaoPagamento));

                // Itens: quantidade e desconto mudam o total da própria NF-e; o limite do desconto vem dela.
                var pager = await AbrirNfe(app, lista, cd);
                // Items live on the second page, which is waited on separately from the pager.
                await app.Esperar(() => pager.Second.ItemPedidoList?.Count == 2);
                var item = pager.Second.ItemPedidoList.First(w => w.ItemPedido.CdProduto == 1).ItemPedido;
                // Raising the quantity to 3 updates the NF-e total at once, without saving.
                item.Quantidade = 3;
                Assert.Equal(99.2m, pager.First.Pedido.ValorPedido);
                pager.First.Pedido.ValorDesconto = 5;
                // With the general discount of 5 in place, the requested 10% is expected back as
                // 8.677 and the total as 89.28, so the item discount is limited by this NF-e's own
                // values.
                item.PercDesconto = 10;
                Assert.Equal((8.677m, 89.28m), (item.PercDesconto, pager.First.Pedido.ValorPedido));

                // Transporte, volumes e documento referenciado.
                pager.Third.SelectedItemModalidade = pager.Third.Items[1];
                // Opens the volume form. The confirmed volume lands in VolumeList.
                pager.Third.DoExibeVolume();
                var volume = await app.Esperar<VolumeViewModel>();
                volume.Volume.Especie = "CAIXA";
                volume.Volume.Quantidade = 3;
                volume.Volume.PesoBruto = 12.5m;
                volume.ConfirmaClick.Execute();
                await app.Esperar(() => pager.Third.VolumeList.Count == 1);
                // The 43-digit body becomes a 44-character key.
                var chave = ChaveValida("3524121122233300018155001000000001100000001");
                // Changes only the last character, 9 to 0 and any other digit up by one, so the
                // check digit is always wrong and the key is refused.
                pager.Fourth.ChaveDocumento = chave.Substring(0, 43) + (chave[43] == '9' ? '0' : (char)(chave[43] + 1));
                pager.Fourth.AdicionaDocumentoReferenciado.Execute();
                await Mostrado(app, m => m.Titulo == "Chave inválida");
                pager.Fourth.ChaveDocumento = chave;
                pager.Fourth.AdicionaDocumentoReferenciado.Execute();
                await app.Esperar(() => pager.Fourth.DocumentoReferenciadoList.Count == 1);
                pager.First.Save.Execute();
                // After saving, the list is awaited as a view model, then with one movement, then
                // loaded, before the rows are read from the database.
                lista = await app.Esperar<PedidoNfeListViewModel>();
                await app.Esperar(() => app.Topo.ViewModel is PedidoNfeListViewModel l && l.PedidoList?.Count == 1);
                lista = await Lista<PedidoNfeListViewModel>(app);
                // The accepted key and the volume's quantity of 3 were persisted with the
                // movement.
                Assert.Equal(chave, (await app.Banco.Table<DocumentoReferenciado>().FirstAsync()).CodigoChave);
                Assert.Equal(3, (await app.Banco.Table<Volume>().FirstAsync()).Quantidade);

                // Emissão.
                pager = await AbrirNfe(app, lista, cd);
                UserDialogs.Responder(true);
                pager.First.Finaliza.Execute();
                // State 8 with number 1.
                Assert.Equal(1, (await Situacao(app, cd, 8)).NumeroPedido);
                await Mostrado(app, m => m.Titulo == "Retorno Emissão" && m.Mensagem == "NF-e 1 autorizada.");
                // An NF-e print job is a .pdf, not the text file that Impresso reads for an NFC-e.
                Assert.EndsWith(".pdf", Impressora.Impressoes.Last().Nome);

                // Reimpressão.
                lista = await Lista<PedidoNfeListViewModel>(app);
                var impressoes = Impressora.Impressoes.Count;
                (await AbrirNfe(app, lista, cd)).First.Reimprimir.Execute();
                await app.Esperar(() => Impressora.Impressoes.Count == impressoes + 1);

                // Cancelamento fora do prazo (emissão de ontem no servidor): código 501 leva ao estorno.
                var externo = (await app.Banco.FindAsync<Pedido>(cd)).CdPedidoExterno;
                // Backdates the emission on the server by two days through a PATCH on the
                // movement, which puts the cancellation outside the allowed period.
                await Retaguarda.Enviar(servidor, "PATCH", "/movimento?CdMovimento=eq." + externo, "{\"DhEmissao\":\"" + DateTime.Now.AddDays(-2).ToString("yyyy-MM-ddTHH:mm:ss") + "\"}");
                UserDialogs.Responder(true);
                app.Tela<PedidoPagerNfeViewModel>().First.Finaliza.Execute();
                // Here Finaliza opens the reversal screen instead of cancelling. The movement
                // stays at state 8 until the reversal is confirmed.
                var estorno = await app.Esperar<EstornoViewModel>();
                Assert.Equal(8, (await app.Banco.FindAsync<Pedido>(cd)).Situacao);
                estorno.Confirmar.Execute();
                // Once the reversal is confirmed, the movement reaches state 4.
                await Situacao(app, cd, 4);
                await Mostrado(app, m => m.Titulo == "Retorno Estorno" && m.Mensagem.StartsWith("Estorno autorizado"));
            }
            finally
            {
                await servidor.StopAsync();
            }
        }

        // A lista de transportadoras da NF-e traz a pessoa que o servidor marca como transportador.
        [Fact]
        public async Task TransportadoraDaNfeVemDoServidor()
        {
            // The hook registers a person marked as carrier before the app's first sync, so the
            // sync brings that person in.
            var (app, servidor) = await Entrar(s => Retaguarda.Enviar(s, "POST", "/pessoa", "{\"nome\":\"Transportes Rápidos\",\"tipo\":1,\"cd_cidade\":1,\"Transportador\":true}"));
            try
            {
                var lista = await NovaNfe(app, (1, 1));
                var pager = await AbrirNfe(app, lista, lista.PedidoList.Single().CdPedidoInterno);
                // Waits until the third page has the loaded movement with items before opening the
                // carrier picker.
                await app.Esperar(() => pager.Third.Pedido?.ItemPedidoList?.Count > 0);
                pager.Third.SelecionaTransportadora.Execute(new GardaRen.Core.EventArgs { TouchDown = true });
                var pessoas = await app.Esperar<PessoaListViewModel>();
                // The picker must show exactly one name, the one created by the hook.
                await app.Esperar(() => pessoas.PessoaList?.Select(p => p.Nome).SequenceEqual(new[] { "Transportes Rápidos" }) == true);
            }
            finally
            {
                await servidor.StopAsync();
            }
        }

        [Fact]
        public async Task NfeComInscricaoCancelaNoPrazoExcluiEInutilizaFaixa()
        {
            // The hook adds a second state registration to the company before the first sync.
            var (app, servidor) = await Entrar(s => Retaguarda.Enviar(s, "POST", "/empresa_inscricoes", "{\"InscricaoEstadual\":\"110042490222\"}"));
            try
            {
                // Inscrição estadual do emitente escolhida na lista (a empresa tem duas).
                var lista = await NovaNfe(app, (2, 4));
                var cd = lista.PedidoList.Single().CdPedidoInterno;
                var pager = await AbrirNfe(app, lista, cd);
                // Before any choice, the movement carries the other registration.
                Assert.Equal("110042490114", pager.First.Pedido.InscricaoEstadualPedido);
                pager.First.ExibeInscricaoEstadual.Execute(new GardaRen.Core.EventArgs());
                var inscricoes = await app.Esperar<InscricaoEstadualListViewModel>();
                await app.Esperar(() => inscricoes.InscricaoEstadualList?.Count == 2);
                // The selection command takes the registration string itself, not a list item.
                inscricoes.SelecionaInscricaoEstadual.Execute("110042490222");
                var nfe = await TelaNfe(app, n => n.Pedido.InscricaoEstadualPedido == "110042490222");
                // Desconto geral acima do limite (10% de 19,96): proposto o teto truncado ao centavo, aceito na emissão.
                nfe.Pedido.ValorDesconto = 5;
                // The setter replaces 5 with the cap. 19.96 − 1.99 = 17.97 is the vNF expected in
                // the emission XML.
                Assert.Equal(1.99m, nfe.Pedido.ValorDesconto);

                // Emite (o XML com a inscrição escolhida e o total com desconto) e cancela dentro do prazo; o emitido não pode ser excluído.
                UserDialogs.Responder(true);
                nfe.Finaliza.Execute();
                Assert.Equal("110042490222", (await Situacao(app, cd, 8)).InscricaoEstadualPedido);
                // XmlEmissao is read from the same screen's Pedido after emission.
                Assert.Contains("<IE>110042490222</IE>", nfe.Pedido.XmlEmissao);
                Assert.Contains("<vNF>17.97</vNF>", nfe.Pedido.XmlEmissao);
                // After emission the app returns to the list, which is reloaded before the
                // movement is reopened.
                lista = await app.Esperar<PedidoNfeListViewModel>();
                await app.Esperar(() => app.Topo.ViewModel is PedidoNfeListViewModel);
                pager = await AbrirNfe(app, await Lista<PedidoNfeListViewModel>(app), cd);
                // Delete is refused for an emitted movement and only shows a message.
                pager.First.Delete.Execute();
                await Mostrado(app, m => m.Mensagem == "Não é possível excluir movimentos emitidos ou cancelados.");
                UserDialogs.Responder(true);
                // No backdating this time, so Finaliza cancels within the allowed period.
                pager.First.Finaliza.Execute();
                await Situacao(app, cd, 4);
                await Mostrado(app, m => m.Titulo == "Retorno Emissão" && m.Mensagem == "NF-e 1 Cancelada");

                // Uma NF-e não emitida é excluída.
                lista = await NovaNfe(app, (1, 1));
                var outra = lista.PedidoList.First(p => p.CdPedidoInterno != cd).CdPedidoInterno;
                pager = await AbrirNfe(app, lista, outra);
                UserDialogs.Responder(true);
                pager.First.Delete.Execute();
                await app.Esperar(() => app.Topo.ViewModel is PedidoNfeListViewModel l && l.PedidoList?.Count == 1);
                // The movement that was never emitted is gone from the local database.
                Assert.Null(await app.Banco.Table<Pedido>().Where(p => p.CdPedidoInterno == outra).FirstOrDefaultAsync());

                // Inutilização de faixa pelo menu.
                app.Tela<MenuViewModel>().ShowInutilizarFaixaCommand.Execute();
                var faixa = await app.Esperar<InutilizarFaixaViewModel>();
                // The model is chosen by its displayed label.
                faixa.DoModeloSelectionChanged("NF-e");
                (faixa.Serie, faixa.NrInicial, faixa.NrFinal, faixa.Justificativa) = (1, 5, 8, "curta demais");
                faixa.InutilizarFaixaClick.Execute(null);
                // curta demais has 12 characters, fewer than the 15 required, so nothing is sent.
                await Mostrado(app, m => m.Mensagem == "A justificatica deve conter no mínimo 15 caracteres.");
                faixa.Justificativa = "Falha na numeração do sistema";
                faixa.InutilizarFaixaClick.Execute(null);
                // The range 5 to 8 is accepted.
                await Mostrado(app, m => m.Mensagem == "Inutilização de faixa realizada com sucesso");
                (faixa.Serie, faixa.NrInicial, faixa.NrFinal, faixa.Justificativa) = (1, 7, 9, "Falha na numeração do sistema");
                faixa.InutilizarFaixaClick.Execute(null);
                // The range 7 to 9 overlaps 7 and 8 from the range just accepted.
                await Mostrado(app, m => m.Titulo == "Erro ao inutilizar faixa" && m.Mensagem == "Rejeição: a faixa sobrepõe uma inutilização anterior.");
                (faixa.Serie, faixa.NrInicial, faixa.NrFinal, faixa.Justificativa) = (1, 1, 2, "Falha na numeração do sistema");
                faixa.InutilizarFaixaClick.Execute(null);
                // The range 1 to 2 contains number 1, which the NF-e emitted above used.
                await Mostrado(app, m => m.Mensagem == "Rejeição: a faixa contém números já utilizados.");
            }
            finally
            {
                await servidor.StopAsync();
            }
        }

        [Fact]
        public async Task NfceRejeitadaExcluidaNoServidorOuRecusadaComAMensagemDele()
        {
            // A retaguarda ficou sem o tipo de movimento de NFC-e: a emissão volta rejeitada.
            var (app, servidor) = await Entrar(s => Retaguarda.Enviar(s, "DELETE", "/tipo_movimento?CdTipoMovimento=eq.1"));
            try
            {
                var lista = await NovaNfce(app, (1, 1));
                var cd = lista.PedidoList.Single().CdPedidoInterno;
                UserDialogs.Responder(true);
                (await AbrirNfce(app, lista, cd)).Finaliza.Execute();
                // State 9 after the rejection. The movement still has a server id, so it was
                // created there before being rejected.
                var rejeitado = await Situacao(app, cd, 9);
                Assert.True(rejeitado.CdPedidoExterno > 0);
                await Mostrado(app, m => m.Titulo == "Retorno Emissão" && m.Mensagem.StartsWith("Rejeição: tipo de movimento"));

                lista = await NovaNfce(app, (2, 1));
                var outra = lista.PedidoList.First(p => p.CdPedidoInterno != cd).CdPedidoInterno;
                UserDialogs.Responder(true);
                (await AbrirNfce(app, lista, outra)).Finaliza.Execute();
                // A second rejected NFC-e. Its server id is kept so it can be deleted on the
                // server later.
                var externo = (await Situacao(app, outra, 9)).CdPedidoExterno;

                // Excluída no servidor e no tablet.
                await app.Esperar(() => app.Topo.ViewModel is PedidoPdvListViewModel);
                UserDialogs.Responder(true);
                (await AbrirNfce(app, await Lista<PedidoPdvListViewModel>(app), cd)).Delete.Execute();
                await app.Esperar(() => app.Topo.ViewModel is PedidoPdvListViewModel l && l.PedidoList?.Count == 1);
                // The rejected movement is removed from the local database too.
                Assert.Null(await app.Banco.Table<Pedido>().Where(p => p.CdPedidoInterno == cd).FirstOrDefaultAsync());

                // A retaguarda já apagou a outra: a recusa mostra a mensagem do servidor e o movimento fica.
                await Retaguarda.Enviar(servidor, "DELETE", "/movimento?CdMovimento=eq." + externo);
                // The server no longer has this movement, so the app's delete is refused with the
                // server's message.
                UserDialogs.Responder(true);
                (await AbrirNfce(app, await Lista<PedidoPdvListViewModel>(app), outra)).Delete.Execute();
                await Mostrado(app, m => m.Titulo == "Não foi possível excluir" && m.Mensagem == "Movimento não encontrado no servidor.");
                // After the refusal, the local row remains.
                Assert.NotNull(await app.Banco.FindAsync<Pedido>(outra));
            }
            finally
            {
                await servidor.StopAsync();
            }
        }

        [Fact]
        public async Task SincronizacaoWebEnviaClienteNovoEMarcaCancelados()
        {
            var (app, servidor) = await Entrar();
            try
            {
                var lista = await NovaNfce(app, (1, 1));
                var cd = lista.PedidoList.Single().CdPedidoInterno;
                UserDialogs.Responder(true);
                (await AbrirNfce(app, lista, cd)).Finaliza.Execute();
                var externo = (await Situacao(app, cd, 8)).CdPedidoExterno;
                // Marks the emitted movement cancelled only on the server; the local row stays at
                // 8 until the next sync.
                await Retaguarda.Enviar(servidor, "PATCH", "/movimento?CdMovimento=eq." + externo, "{\"Situacao\":\"cancelado\"}");

                // Cliente novo cadastrado no tablet.
                app.Tela<MenuViewModel>().ShowHomeCommand.Execute();
                var home = await Inicio(app);
                home.NovaPessoaCommand.Execute();
                var pessoa = await app.Esperar<PessoaViewModel>();
                await app.Esperar(() => pessoa.Pessoa != null && pessoa.SelectedItem != null);
                pessoa.Pessoa.Nome = "Maria Souza";
                pessoa.Pessoa.Cpf = "39053344705";
                // Both the Cidade object and its code are set.
                pessoa.Pessoa.Cidade = await app.Banco.FindAsync<Cidade>(2);
                pessoa.Pessoa.CdCidade = 2;
                pessoa.Salvar.Execute();
                await app.Esperar(() => app.Topo.ViewModel is PessoaListViewModel);
                // Not yet sent: the new person's external code is 0.
                Assert.Equal(0, (await app.Banco.Table<Pessoa>().Where(p => p.Nome == "Maria Souza").FirstAsync()).CdPessoaExterno);

                app.Tela<MenuViewModel>().ShowHomeCommand.Execute();
                home = await Inicio(app);
                // Counted so that only alerts raised by this sync are considered.
                var antes = UserDialogs.Mostrados.Count;
                home.SincronizarCommand.Execute();
                // Waits for any new alert, success or error; the next line checks which one
                // arrived.
                await Mostrado(app, m => m.Tipo == "Alerta", 20, antes);
                Assert.Equal("Sincronizado com sucesso", UserDialogs.Mostrados.Last(m => m.Tipo == "Alerta").Titulo);

                var enviada = await app.Banco.Table<Pessoa>().Where(p => p.Nome == "Maria Souza").FirstAsync();
                // The sync sent the person, who now has a server id above 3.
                Assert.True(enviada.CdPessoaExterno > 3);
                // The sync also brought in the server's cancellation: the local state is now 4.
                Assert.Equal(4, (await app.Banco.FindAsync<Pedido>(cd)).Situacao);
            }
            finally
            {
                await servidor.StopAsync();
            }
        }

        [Fact]
        public async Task LoginWebSoDepoisDaSincronizacaoEDepoisAutomatico()
        {
            // Sets up by hand instead of using Entrar, because login has to be tried before any
            // sync.
            var pasta = Directory.CreateTempSubdirectory("gardaren").FullName;
            var servidor = await Servidor(pasta);
            try
            {
                var app = await Aplicativo.Iniciar(null, pasta);
                var cfg = await Configurar(app);
                // Saves the settings without syncing.
                cfg.Save.Execute();
                await Mostrado(app, m => m.Titulo == "Configuração salva");
                AndroidHostVoltar();
                var login = await app.Esperar<LoginViewModel>();
                login.Username = "caixa";
                login.Password = "web123";
                // Login with the Web credentials is refused while no sync has happened.
                login.LoginCommand.Execute();
                await Mostrado(app, m => m.Titulo == "Não configurado");
                Assert.Equal("Faça a sincronização para fazer o login", UserDialogs.Mostrados.Last().Mensagem);

                // Opens the settings from login again and syncs this time.
                cfg = await Configurar(app);
                await Sincronizar(app, cfg);
                AndroidHostVoltar();
                await Inicio(app);
                // Data from the sync: the Web user's seller name, Web mode, and the seeded counts
                // of products and movement types.
                Assert.Equal("Caixa Web", Global.Vendedor.Nome);
                Assert.True(Global.IsWeb);
                Assert.Equal(4, await app.Banco.Table<Produto>().CountAsync());
                Assert.Equal(2, await app.Banco.Table<TipoMovimento>().CountAsync());

                // After the restart the test waits only for Home, with no login step, so the
                // session is expected to resume on its own.
                app = await app.Reiniciar();
                await Inicio(app);
            }
            finally
            {
                await servidor.StopAsync();
            }
        }
    }
}
