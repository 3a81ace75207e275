/*
 * Exercises the app's document outputs: the order PDF, the non-fiscal receipt either sent to the
 * printer or opened as a PDF, and the map link of a visit. Iniciar seeds one open order and
 * AbrirPedido reaches it through the side menu. The Android fakes record intents and print jobs;
 * PdfAberto turns the last PDF intent into a file path and Texto reads the text back, so tests can
 * check both page size and content.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Print;
using Android.Support.Design.Widget;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using GardaRen.Droid;
using GardaRen.Droid.Fragments;
using GardaRen.Droid.Services;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Content;
using PdfSharpCore.Pdf.Content.Objects;
using PdfSharpCore.Pdf.IO;
using Xunit;

namespace GardaRen.Tests
{
    public class DocumentoTests
    {
        // Pedido aberto nº 1 (cliente, condição, 2 x arroz e 3 x feijão), aberto pela lista de pedidos do menu.
        private static async Task<PedidoViewModel> AbrirPedido(Aplicativo app)
        {
            // The menu is only usable once the home screen has loaded.
            await app.Esperar(() => app.Tela<HomeViewModel>()?.ExibeNovoPedido == true);
            var menu = ((MenuFragment)app.Presenter.Pilha.First(t => t.View is MenuFragment).View).View.FindViewById<NavigationView>(Resource.Id.navigation_view);
            // Waits for the orders entry to become visible before selecting it.
            await app.Esperar(() => ((Android.Views.MenuItem)menu.Menu.FindItem(Resource.Id.nav_pedido)).IsVisible);
            menu.SelecionarItem(Resource.Id.nav_pedido);
            var lista = await app.Esperar<PedidoListViewModel>();
            // Only the internal id is set, so the order screen has to load the rest of order 1
            // from the database.
            lista.SelecionaPedido.Execute(new Pedido { CdPedidoInterno = 1 });
            // The pager's First page is the order form; a loaded payment condition marks the order
            // as fully read.
            var pedido = (await app.Esperar<PedidoPagerViewModel>()).First;
            await app.Esperar(() => pedido.SelectedCondicao != null);
            return pedido;
        }

        private static Task<Aplicativo> Iniciar(Action<Configuracao> config = null)
        {
            return Aplicativo.Entrar(async db =>
            {
                await LoginTests.Cadastro(db);
                // Replaces configuration 1 with a fresh object, so any option not set by the
                // callback is at its default.
                var configuracao = new Configuracao { CdConfiguracao = 1, CdEmpresa = 1 };
                config?.Invoke(configuracao);
                await db.UpdateAsync(configuracao);
                await db.InsertAsync(new Pessoa { CdPessoaInterno = 1, CdPessoaExterno = 10, Nome = "Mercado Bom Preço", Cliente = true, TipoVenda = 1 });
                await db.InsertAsync(new CondicaoPagamento { CdCondicaoPagamentoExterno = 1, Descricao = "A VISTA", Indice = 1 });
                await db.InsertAllAsync(new[]
                {
                    new Produto { CdProdutoExterno = 100, Situacao = 1, Codigo = "100", Descricao = "ARROZ TIPO 1 5KG", PrVenda = 25m, SimboloUnidade = "UN" },
                    new Produto { CdProdutoExterno = 101, Situacao = 1, Codigo = "101", Descricao = "FEIJÃO CARIOCA 1KG", PrVenda = 8m, SimboloUnidade = "UN" }
                });
                // ValorProdutos 74 matches the items: 2 × 25 + 3 × 8 = 50 + 24.
                await db.InsertAsync(new Pedido { CdPedidoInterno = 1, CdEmpresa = 1, CdVendedor = 1, CdPessoa = 1, CdCondicaoPagamento = 1, DtPedido = DateTime.Now, Situacao = 5, ValorProdutos = 74m });
                await db.InsertAllAsync(new[]
                {
                    new ItemPedido { CdItemPedidoInterno = 1, CdPedido = 1, CdProduto = 100, Quantidade = 2, PrUnitario = 25m },
                    new ItemPedido { CdItemPedidoInterno = 2, CdPedido = 1, CdProduto = 101, Quantidade = 3, PrUnitario = 8m }
                });
            });
        }

        // O arquivo do último intent de visualização de PDF
        private static async Task<string> PdfAberto(Aplicativo app, int antes)
        {
            await app.Esperar(() => Application.Atual.Intents.Count(i => i.Action == Intent.ActionView && i.Type == "application/pdf") > antes);
            return Application.Atual.Intents.Last(i => i.Type == "application/pdf").Data.ToString().Substring("file://".Length);
        }

        // O texto das páginas, lido de volta pelo PdfSharpCore (WinAnsi)
        private static string Texto(string arquivo)
        {
            var pdf = PdfReader.Open(arquivo, PdfDocumentOpenMode.ReadOnly);
            // Only strings drawn with the Tj operator are collected, one per line, across all
            // pages.
            return string.Join("\n", pdf.Pages.Cast<PdfPage>().SelectMany(p => ContentReader.ReadContent(p).OfType<COperator>())
                .Where(o => o.OpCode.Name == "Tj").Select(o => ((CString)o.Operands[0]).Value));
        }

        [Fact]
        public async Task PdfDoPedidoAbertoComoArquivo()
        {
            var app = await Iniciar();
            var pedido = await AbrirPedido(app);

            // Answers no in advance to the question GerarPdf asks; the PDF is then expected to
            // open through a view intent.
            UserDialogs.Responder(false);
            pedido.GerarPdf.Execute();
            var arquivo = await PdfAberto(app, 0);
            var pdf = PdfReader.Open(arquivo, PdfDocumentOpenMode.ReadOnly);
            Assert.Equal(1, pdf.PageCount);
            var texto = Texto(arquivo);
            foreach (var esperado in new[] { "Cliente: Mercado Bom Preço", "ARROZ TIPO 1 5KG", "FEIJÃO CARIOCA 1KG" })
            {
                Assert.Contains(esperado, texto);
            }
        }

        [Fact]
        public async Task CupomNaoFiscalImpressoOuAbertoNaLarguraConfigurada()
        {
            var app = await Iniciar(c => c.HabilitarImpNaoFiscalPedAndroid = true);
            var pedido = await AbrirPedido(app);
            await app.Esperar(() => pedido.ExibeImpNaoFiscal);
            var impressora = (PrintManager)Application.Atual.GetSystemService(Context.PrintService);

            pedido.NaoFiscal.Execute();
            await app.Esperar(() => impressora.Impressoes.Count == 1);
            var impresso = ((FileService.DocumentoImpressao)impressora.Impressoes[0].Adapter).Caminho;
            // With no print size set, the receipt page is 58 mm wide.
            Assert.Equal(58, Math.Round(PdfReader.Open(impresso, PdfDocumentOpenMode.ReadOnly).Pages[0].Width.Millimeter));
            Assert.Contains("DOCUMENTO NÃO FISCAL", Texto(impresso));

            // Changing TipoImpressao and TamanhoImpressao in the database without reopening the
            // order makes the next receipt open as an 80 mm PDF instead of printing, so the option
            // is read on each run.
            await app.Banco.UpdateAsync(new Configuracao { CdConfiguracao = 1, CdEmpresa = 1, HabilitarImpNaoFiscalPedAndroid = true, TipoImpressao = 1, TamanhoImpressao = 1 });
            pedido.NaoFiscal.Execute();
            // No PDF intent came before in this test, so any one ends the wait.
            var aberto = await PdfAberto(app, 0);
            Assert.Equal(80, Math.Round(PdfReader.Open(aberto, PdfDocumentOpenMode.ReadOnly).Pages[0].Width.Millimeter));
            Assert.Contains("FEIJÃO CARIOCA 1KG", Texto(aberto));
            // The second run added no print job.
            Assert.Single(impressora.Impressoes);
        }

        [Fact]
        public async Task MapaDoEnderecoDaVisitaPorLogradouroOuCep()
        {
            var app = await Aplicativo.Entrar(async db =>
            {
                await CadastroTests.Cadastro(db, c => c.HabilitarVisitasTablet = true);
                // One visit has a street address and city 10, the other only a postal code; the
                // expected search URL uses the address with the city name in the first case and
                // the bare code in the second.
                await db.InsertAllAsync(new[]
                {
                    new Visita { CdFuncionario = 1, NomePessoa = "Bar do Lago", Logradouro = "Rua das Flores", Numero = 120, CdCidade = 10, DataHoraProgramada = DateTime.Today.AddHours(9) },
                    new Visita { CdFuncionario = 1, NomePessoa = "Quitanda", Cep = "13010000", DataHoraProgramada = DateTime.Today.AddHours(10) }
                });
            });
            app.Tela<MenuViewModel>().ShowVisitaCommand.Execute();
            var lista = await app.Esperar<VisitaListViewModel>();
            await app.Esperar(() => lista.VisitaList?.Count == 2);
            VisitaViewModel tela = null;
            foreach (var (nome, url) in new[] { ("Bar do Lago", "https://www.google.com/maps/search/Rua+das+Flores,120+Campinas"), ("Quitanda", "https://www.google.com/maps/search/13010000") })
            {
                lista.SelecionaVisita.Execute(lista.VisitaList.First(v => v.NomePessoa == nome));
                // tela starts null and then holds the previous screen, so each pass waits for a
                // new VisitaViewModel.
                tela = await CadastroTests.Nova(app, tela);
                // The city is loaded after the visit, and the map URL needs it whenever CdCidade
                // is not 0.
                await app.Esperar(() => tela.Visita?.NomePessoa == nome && (tela.Visita.CdCidade == 0 || tela.Visita.Cidade != null));
                tela.AbrirMapa.Execute();
                var intent = Application.Atual.Intents.Last();
                Assert.Equal((Intent.ActionView, url), (intent.Action, intent.Data.ToString()));
            }
        }
    }
}
