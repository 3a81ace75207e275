/*
 * Drives the stock count, commission, receivables, products-in-orders report and POS terminal
 * screens end to end through the Aplicativo harness, which seeds a SQLite database before login
 * and then lets each test run view-model commands and wait for their asynchronous results. Dialogs
 * are not really shown: UserDialogs.Mostrados records each one, and Responder or ResponderData set
 * the answer before the command that asks for it. A screen opened a second time is picked up with
 * CadastroTests.Nova, given the instance seen before the command. Expected totals and list orders
 * come from the seeded rows and are worked through below.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using GardaRen.Droid;
using SQLite;
using Xunit;

namespace GardaRen.Tests
{
    public class ConsultaTests
    {
        /// <summary>
        /// Read once when the class loads, so every seeded date and expected period boundary in a
        /// run uses the same day.
        /// </summary>
        private static readonly DateTime Hoje = DateTime.Today;

        /// <summary>
        /// Seeds three products: 100 is active and has a barcode, 101 is active and 102 is
        /// inactive, which covers the barcode, inactive and normal paths of the count.
        /// </summary>
        private static async Task Produtos(SQLiteAsyncConnection db)
        {
            await db.InsertAllAsync(new[]
            {
                new Produto { CdProdutoExterno = 100, Codigo = "100", CodigoBarras = "7891000100103", Descricao = "Arroz 5kg", Situacao = Produto.Ativo },
                new Produto { CdProdutoExterno = 101, Codigo = "101", Descricao = "Feijão 1kg", Situacao = Produto.Ativo },
                new Produto { CdProdutoExterno = 102, Codigo = "102", Descricao = "Óleo antigo", Situacao = Produto.Inativo }
            });
        }

        /// <summary>
        /// Titles of the recorded dialogs of one kind, in the order they were shown, so a test can
        /// compare the whole sequence of alerts.
        /// </summary>
        private static string[] Titulos(string tipo) => UserDialogs.Mostrados.Where(m => m.Tipo == tipo).Select(m => m.Titulo).ToArray();

        [Fact]
        public async Task ContaEstoqueItemAItemERemoveItem()
        {
            // Stock counting is enabled with barcode lookup, and product 101 already has a count
            // of 1 by employee 1, so the screen opens with one item.
            var app = await Aplicativo.Entrar(async db =>
            {
                await CadastroTests.Cadastro(db, c => { c.ContEstoqueTablet = true; c.LiberaCodigoBarras = true; });
                await Produtos(db);
                await db.InsertAsync(new ItemContagemEstoque { CdProduto = 101, CdFuncionario = 1, Quantidade = 1 });
            });
            var home = app.Tela<HomeViewModel>();
            Assert.True(home.ExibeContagemEstoque);
            home.ContagemEstoqueCommand.Execute();
            var tela = await app.Esperar<ContagemEstoqueViewModel>();
            // Waiting for the preloaded item makes sure the list was read from the database before
            // any new count is added.
            await app.Esperar(() => tela.ContagemEstoqueList?.Count == 1);
            // Kept to type into the product code field further down, as a hardware reader would.
            var fragmento = (Android.Support.V4.App.Fragment)app.Topo.View;

            // Fills code and quantity as the user would and awaits the add, so each call finishes
            // before the next starts.
            async Task Contar(string codigo, decimal quantidade)
            {
                tela.CodigoProduto = codigo;
                tela.Quantidade = quantidade;
                await tela.DoAdicionarProduto();
            }

            await Contar("100", 3);
            // Adds to the existing 101 item: 1 + 2 = 3.
            await Contar("101", 2);
            // The barcode resolves to product 100, so arroz grows from 3 to 7 instead of getting a
            // second line.
            await Contar("7891000100103", 4);
            // 102 is inactive, 999 does not exist and a zero quantity is refused; each raises one
            // alert and changes nothing.
            await Contar("102", 1);
            await Contar("999", 1);
            await Contar("101", 0);
            // Exactly three alerts, in call order, also show that the three valid additions raised
            // none.
            Assert.Equal(new[] { "Produto inativo", "Produto não encontrado", "Informe a quantidade" }, Titulos("Alerta"));
            Assert.Equal(new[] { ("Arroz 5kg", 7m), ("Feijão 1kg", 3m) },
                tela.ContagemEstoqueList.Select(i => (i.ItemContagemEstoque.Produto.Descricao, i.ItemContagemEstoque.Quantidade)));
            var contados = await app.Banco.Table<ItemContagemEstoque>().OrderBy(i => i.CdProduto).ToListAsync();
            // Both rows carry employee 1, including the new arroz row, and the stored quantities
            // match the list.
            Assert.Equal(new[] { (100, 7m, (int?)1), (101, 3m, (int?)1) }, contados.Select(i => (i.CdProduto, i.Quantidade, i.CdFuncionario)));

            // Leitor de código de barras de hardware (termina em "\n") no modo "adicionar direto".
            tela.AdicionarDireto = true;
            tela.Quantidade = 1;
            // The trailing newline submits the field by itself; with quantity 1 the feijão count
            // goes from 3 to 4.
            fragmento.View.FindViewById<Android.Widget.EditText>(Resource.Id.editTextCodigoProduto).Digitar("101\n");
            // Feijão is expected at index 0 after this add, so the last changed product is listed
            // first.
            await app.Esperar(() => tela.ContagemEstoqueList[0].ItemContagemEstoque.Quantidade == 4m);
            Assert.Equal("Feijão 1kg", tela.ContagemEstoqueList[0].ItemContagemEstoque.Produto.Descricao);

            // Sets a yes for the removal confirmation before the command asks for it.
            UserDialogs.Responder(true);
            tela.ContagemEstoqueList.First(i => i.ItemContagemEstoque.CdProduto == 101).ExcluiItem.Execute();
            await app.Esperar(() => tela.ContagemEstoqueList.Count == 1);
            // The database delete is polled on its own because it can finish after the list has
            // already changed.
            await PedidoTests.EsperarBanco(async () => await app.Banco.Table<ItemContagemEstoque>().CountAsync() == 1);
            Assert.Equal(100, (await app.Banco.Table<ItemContagemEstoque>().FirstAsync()).CdProduto);
        }

        /// <summary>
        /// Seeds commissions and receivables for employee 1. Commissions this month are 1000 × 5% =
        /// 50 and 200 × 10% = 20 (70 on 1200 in documents), plus 300 × 5% = 15 last month; person
        /// 20 has the first and third, person 21 the second. Receivables due this month are 501 in
        /// two parcels of 500 and 502 at 200 (1200 in all), and 90 falls due on the first day of
        /// next month.
        /// </summary>
        private static async Task Financeiro(SQLiteAsyncConnection db)
        {
            await CadastroTests.Cadastro(db, c => { c.ExibeComissaoTablet = true; c.ConsultaMovCprTablet = true; });
            var inicioMes = new DateTime(Hoje.Year, Hoje.Month, 1);
            await db.InsertAllAsync(new[]
            {
                new MovComissao { CdMovComissao = 1, CdFuncionario = 1, DtMovto = Hoje, NumDoc = 501, Serie = "1", VlDocumento = 1000m, PercComissao = 5m, CdPessoa = 20 },
                new MovComissao { CdMovComissao = 2, CdFuncionario = 1, DtMovto = Hoje, NumDoc = 502, Serie = "1", VlDocumento = 200m, PercComissao = 10m, CdPessoa = 21 },
                new MovComissao { CdMovComissao = 3, CdFuncionario = 1, DtMovto = inicioMes.AddMonths(-1), NumDoc = 480, Serie = "1", VlDocumento = 300m, PercComissao = 5m, CdPessoa = 20 }
            });
            await db.InsertAllAsync(new[]
            {
                new MovCpr { CdMovCpr = 1, CdPessoa = 20, DtVcto = inicioMes.AddDays(1), NrDocto = 501, SerieDocto = "1", NrParcela = 2, TotalParcelas = 2, Valor = 500m, Tipo = "R" },
                new MovCpr { CdMovCpr = 2, CdPessoa = 20, DtVcto = inicioMes, NrDocto = 501, SerieDocto = "1", NrParcela = 1, TotalParcelas = 2, Valor = 500m, Tipo = "R" },
                new MovCpr { CdMovCpr = 3, CdPessoa = 21, DtVcto = inicioMes.AddDays(2), NrDocto = 502, SerieDocto = "1", NrParcela = 1, TotalParcelas = 1, Valor = 200m, Tipo = "R" },
                new MovCpr { CdMovCpr = 4, CdPessoa = 21, DtVcto = inicioMes.AddMonths(1), NrDocto = 503, SerieDocto = "1", NrParcela = 1, TotalParcelas = 1, Valor = 90m, Tipo = "R" }
            });
        }

        /// <summary>
        /// Opens the customer search with the given action, waits for a new customer list to load
        /// and picks the customer by name, which returns it to the screen that asked; the caller
        /// then waits for a fresh instance of that screen.
        /// </summary>
        private static async Task EscolherCliente(Aplicativo app, Action abrir, string nome)
        {
            var anterior = app.Tela<PessoaListViewModel>();
            abrir();
            var pessoas = await CadastroTests.Nova(app, anterior);
            await app.Esperar(() => pessoas.PessoaList?.Count > 0);
            pessoas.AbreInclusaoPessoaSelecionada.Execute(pessoas.PessoaList.First(p => p.Nome == nome));
        }

        [Fact]
        public async Task ListaComissoesEContasAReceberPorPeriodoECliente()
        {
            var app = await Aplicativo.Entrar(Financeiro);
            app.Tela<MenuViewModel>().ShowComissaoCommand.Execute();
            var comissoes = await app.Esperar<ComissaoListViewModel>();
            // Only this month's two commissions fall in the default period: 50 + 20 = 70.
            await app.Esperar(() => comissoes.ComissaoList?.Count == 2 && comissoes.TotalComissao == 70m);
            Assert.Equal(1200m, comissoes.TotalDocumentos);
            await EscolherCliente(app, () => comissoes.BuscaPessoa.Execute(), "Mercado Bom Preço");
            comissoes = await CadastroTests.Nova(app, comissoes);
            // Mercado Bom Preço is person 20, whose only commission this month is the 50 one.
            await app.Esperar(() => comissoes.PessoaFiltro != null && comissoes.ComissaoList?.Count == 1);
            // Sets the date picker answer to the first day of last month before the command opens
            // it.
            UserDialogs.ResponderData(new DateTime(Hoje.Year, Hoje.Month, 1).AddMonths(-1));
            comissoes.SelecionaDataInicio.Execute();
            // The older commission of person 20 now enters: 50 + 15 = 65 on 1000 + 300 = 1300 in
            // documents.
            await app.Esperar(() => comissoes.ComissaoList.Count == 2 && comissoes.TotalComissao == 65m);
            Assert.Equal(1300m, comissoes.TotalDocumentos);

            app.Tela<MenuViewModel>().ShowMovContasCommand.Execute();
            var contas = await app.Esperar<MovContasListViewModel>();
            // The default period stops at this month, so the 90 due next month is left out: 500 +
            // 500 + 200 = 1200.
            await app.Esperar(() => contas.MovCprList != null && contas.ValorTotal == 1200m);
            // Rows are ordered by due date: parcel 1 of 501 is due on day 1, parcel 2 on day 2 and
            // 502 on day 3, whatever the insert order.
            Assert.Equal(new int?[] { 501, 501, 502 }, contas.MovCprList.Select(m => m.NrDocto));
            Assert.Equal(new[] { 1, 2, 1 }, contas.MovCprList.Select(m => m.NrParcela));
            // Padaria Central is person 21, which leaves only 502 this month.
            await EscolherCliente(app, () => contas.BuscaPessoa.Execute(), "Padaria Central");
            contas = await CadastroTests.Nova(app, contas);
            await app.Esperar(() => contas.PessoaFiltro != null && contas.MovCprList?.Count == 1);
            // Moving the end date two months ahead brings in the 90 due next month: 200 + 90 =
            // 290.
            UserDialogs.ResponderData(new DateTime(Hoje.Year, Hoje.Month, 1).AddMonths(2));
            contas.SelecionaDataFim.Execute();
            await app.Esperar(() => contas.MovCprList.Count == 2 && contas.ValorTotal == 290m);
            // Clearing the customer keeps the wider period, so all four rows show: 1000 + 200 + 90
            // = 1290.
            contas.LimpaPessoa.Execute();
            await app.Esperar(() => contas.MovCprList.Count == 4 && contas.ValorTotal == 1290m);
        }

        /// <summary>
        /// Reduces a report row to a short token: C: and the customer's NomeFantasiaOuRazao for a
        /// header, - for a line flagged Cabecalho, P: and the product description for a line with
        /// order number 0, otherwise # with order number and quantity; a line of order 9 with
        /// quantity 5 becomes #9 5.
        /// </summary>
        private static string Linha(ListItemRelatorio item)
        {
            if (item is HeaderItemRelatorio cabecalho)
            {
                return "C:" + cabecalho.Pessoa.NomeFantasiaOuRazao;
            }
            var linha = (LinhaItemRelatorio)item;
            return linha.Cabecalho ? "-" : linha.NumeroPedido == 0 ? "P:" + linha.Produto.Descricao : "#" + linha.NumeroPedido + " " + linha.Quantidade;
        }

        [Fact]
        public async Task RelatorioProdutosEmPedidosAgrupaPorClienteOuProduto()
        {
            // Five rows: customer 20 has arroz in orders 7 and 9 and feijão in order 9; customer
            // 21 has arroz in order 8 for employee 1 and in order 6 for employee 2.
            var app = await Aplicativo.Entrar(async db =>
            {
                await CadastroTests.Cadastro(db, c => c.HabilitarProdutosEmPedidoTablet = true);
                await Produtos(db);
                await db.InsertAllAsync(new[]
                {
                    new RelatorioProdutoPedido { CdRelatorioProdutoPedido = 1, NumeroPedido = 7, DataMovimento = Hoje, CdPessoa = 20, CdFuncionario = 1, CdProduto = 100, Quantidade = 2 },
                    new RelatorioProdutoPedido { CdRelatorioProdutoPedido = 2, NumeroPedido = 9, DataMovimento = Hoje, CdPessoa = 20, CdFuncionario = 1, CdProduto = 100, Quantidade = 5 },
                    new RelatorioProdutoPedido { CdRelatorioProdutoPedido = 3, NumeroPedido = 9, DataMovimento = Hoje, CdPessoa = 20, CdFuncionario = 1, CdProduto = 101, Quantidade = 1 },
                    new RelatorioProdutoPedido { CdRelatorioProdutoPedido = 4, NumeroPedido = 8, DataMovimento = Hoje, CdPessoa = 21, CdFuncionario = 1, CdProduto = 100, Quantidade = 3 },
                    new RelatorioProdutoPedido { CdRelatorioProdutoPedido = 5, NumeroPedido = 6, DataMovimento = Hoje, CdPessoa = 21, CdFuncionario = 2, CdProduto = 100, Quantidade = 4 }
                });
            });
            app.Tela<MenuViewModel>().ShowRelatorioProdutosPedidoCommand.Execute();
            var rel = await app.Esperar<RelatorioProdutoPedidoViewModel>();
            await app.Esperar(() => rel.ProdutoPedidoList != null);
            // Grouped by customer and then product, with order lines in descending order number;
            // order 6 of employee 2 is absent, so only the logged employee's rows are listed.
            Assert.Equal(new[] { "C:Bom Preço", "P:Arroz 5kg", "-", "#9 5", "#7 2", "P:Feijão 1kg", "-", "#9 1", "C:Padaria Central", "P:Arroz 5kg", "-", "#8 3" },
                rel.ProdutoPedidoList.Select(Linha));
            Assert.True(rel.FiltroVisivel);
            // Hides the filter panel; it has to stay hidden after the customer is chosen below.
            rel.AlternaFiltro.Execute();
            Assert.False(rel.FiltroVisivel);

            rel.TipoAgrupamento = RelatorioProdutoPedidoViewModel.AgrupamentoProduto;
            // Changing the grouping reloads asynchronously; the first token shows when the new
            // order is in place.
            await app.Esperar(() => Linha(rel.ProdutoPedidoList[0]) == "P:Arroz 5kg");
            // Product now comes first, with the customers under each product and the same order
            // lines.
            Assert.Equal(new[] { "P:Arroz 5kg", "C:Bom Preço", "-", "#9 5", "#7 2", "C:Padaria Central", "-", "#8 3", "P:Feijão 1kg", "C:Bom Preço", "-", "#9 1" },
                rel.ProdutoPedidoList.Select(Linha));

            var anterior = app.Tela<PessoaListViewModel>();
            rel.BuscaPessoa.Execute();
            var pessoas = await CadastroTests.Nova(app, anterior);
            await app.Esperar(() => pessoas.PessoaList?.Count > 0);
            pessoas.AbreInclusaoPessoaSelecionada.Execute(pessoas.PessoaList.First(p => p.Nome == "Padaria Central"));
            rel = await CadastroTests.Nova(app, rel);
            // With Padaria Central only its arroz order 8 remains: product, customer, line header
            // and one line make four items.
            await app.Esperar(() => rel.PessoaFiltro != null && rel.ProdutoPedidoList?.Count == 4);
            Assert.Equal(new[] { "P:Arroz 5kg", "C:Padaria Central", "-", "#8 3" }, rel.ProdutoPedidoList.Select(Linha));
            Assert.False(rel.FiltroVisivel);
        }

        [Fact]
        public async Task CadastraEditaEExcluiTerminaisPos()
        {
            var app = await Aplicativo.Entrar(async db =>
            {
                await CadastroTests.Cadastro(db);
                // Turns on the POS module for company 1 after the standard seed, which is what
                // makes the settings screen offer it.
                var empresa = await db.GetAsync<Empresa>(1);
                empresa.ModuloPos = true;
                await db.UpdateAsync(empresa);
            });
            app.Tela<MenuViewModel>().ShowSettingCommand.Execute();
            var config = await app.Esperar<SettingsViewModel>();
            await app.Esperar(() => config.ExibePos);
            config.ConfigurarPos.Execute();
            var lista = await app.Esperar<PosControleListViewModel>();
            await app.Esperar(() => lista.PosControleList?.Count == 0);

            lista.NovoPos.Execute();
            var pos = await app.Esperar<ConfigurarPosViewModel>();
            pos.Pos.Descricao = "Caixa 2";
            pos.Pos.UsuarioPos = "loja";
            // With only description and user filled in, the save is refused with a POS não
            // configurado alert.
            pos.Salvar.Execute();
            await app.Esperar(() => Titulos("Alerta").Contains("POS não configurado"));
            pos.Pos.SenhaPos = "segredo";
            pos.Pos.SerialPos = "SN-0002";
            pos.Pos.ChaveAssinatura = "chave";
            // A billing ID with a letter is refused with its own message, which must appear
            // exactly once.
            pos.Pos.IdCobranca = "12a";
            pos.Salvar.Execute();
            await app.Esperar(() => UserDialogs.Mostrados.Count(m => m.Mensagem == "O ID de cobrança deve conter apenas números.") == 1);
            pos.Pos.IdCobranca = "12";
            pos.Pos.EmiteNfcePos = true;
            pos.Salvar.Execute();
            // A valid save goes back to the list, which now has one terminal.
            await app.Esperar(() => lista.PosControleList.Count == 1);
            // Keeping the previous form lets CadastroTests.Nova wait for a new form instead of
            // returning the old one.
            var anterior = pos;
            lista.NovoPos.Execute();
            pos = await CadastroTests.Nova(app, anterior);
            pos.Pos.Descricao = "Caixa 1";
            pos.Pos.UsuarioPos = "loja";
            pos.Pos.SenhaPos = "segredo";
            pos.Pos.SerialPos = "SN-0001";
            pos.Pos.ChaveAssinatura = "chave";
            // This terminal has no billing ID, so that field is not required.
            pos.Salvar.Execute();
            await app.Esperar(() => lista.PosControleList.Count == 2);
            // The list is ordered by description, not by insertion.
            Assert.Equal(new[] { "Caixa 1", "Caixa 2" }, lista.PosControleList.Select(p => p.Descricao));

            anterior = pos;
            // Index 1 is Caixa 2 given that order; an existing terminal can be deleted.
            lista.SelecionaPos.Execute(lista.PosControleList[1]);
            pos = await CadastroTests.Nova(app, anterior);
            Assert.True(pos.PermiteExcluir);
            pos.Pos.SerialPos = "SN-0003";
            pos.Salvar.Execute();
            // The new serial is polled in the database, and the other fields must have come
            // through the edit unchanged.
            await PedidoTests.EsperarBanco(async () => await app.Banco.Table<PosCadastrados>().Where(p => p.SerialPos == "SN-0003").CountAsync() == 1);
            var salvo = await app.Banco.Table<PosCadastrados>().FirstAsync(p => p.SerialPos == "SN-0003");
            Assert.Equal(("Caixa 2", "12", true), (salvo.Descricao, salvo.IdCobranca, salvo.EmiteNfcePos));

            anterior = pos;
            lista.SelecionaPos.Execute(lista.PosControleList.First(p => p.Descricao == "Caixa 1"));
            pos = await CadastroTests.Nova(app, anterior);
            // Sets a yes for the delete confirmation.
            UserDialogs.Responder(true);
            pos.Excluir.Execute();
            await app.Esperar(() => lista.PosControleList.Count == 1);
            // The row left in the database is the one edited above.
            Assert.Equal(new[] { "Caixa 2" }, (await app.Banco.Table<PosCadastrados>().ToListAsync()).Select(p => p.Descricao));

            // "Fechar" descarta as edições: a lista fica como estava.
            anterior = pos;
            lista.SelecionaPos.Execute(lista.PosControleList[0]);
            pos = await CadastroTests.Nova(app, anterior);
            pos.Pos.Descricao = "Caixa alterado";
            pos.Fechar.Execute();
            // The form is closed once no ConfigurarPosViewModel is on the stack.
            await app.Esperar(() => app.Tela<ConfigurarPosViewModel>() == null);
            Assert.Equal("Caixa 2", lista.PosControleList.Single().Descricao);
        }

        [Fact]
        public async Task BotoesOcultosSemModuloPosESemContagem()
        {
            // Stock counting is on in the configuration but the employee flag
            // OcultaContagemEstoque hides it, and the POS module stays off.
            var app = await Aplicativo.Entrar(db => CadastroTests.Cadastro(db, c => c.ContEstoqueTablet = true, f => f.OcultaContagemEstoque = true));
            Assert.False(app.Tela<HomeViewModel>().ExibeContagemEstoque);
            app.Tela<MenuViewModel>().ShowSettingCommand.Execute();
            var config = await app.Esperar<SettingsViewModel>();
            // Waits for the settings to load before reading ExibePos, so false means the module is
            // off and not that nothing was read yet.
            await app.Esperar(() => config.SerialTablet != null || config.DhUltimaSincronizacao != null);
            Assert.False(config.ExibePos);
        }
    }
}
