/*
 * Runs the sales-order, quote and purchase-order flows end to end on an in-process app. Abrir
 * seeds a fresh database and settings file with the standard fixture, and the public static
 * helpers drive navigation and wait for the resulting screen. PedidoRegrasTests imports these
 * helpers too, so their waits and return values are shared contracts. Pickers navigate back to a
 * new pager instance, so each helper returns the pager now on top, and callers keep using that
 * one. Dialog answers are queued before the action that asks, and database checks run only after
 * the screen that follows a save appears.
 */
using System;
using EventArgs = GardaRen.Core.EventArgs;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using GardaRen.Core;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using Plugin.Settings;
using SQLite;
using Xunit;

namespace GardaRen.Tests
{
    public class PedidoTests
    {
        // Empresa, configuração PedidoExterno, vendedora Ana (limite de desconto 10%) já logada, clientes, produtos,
        // tabelas de preço, condições e formas de pagamento, como a sincronização os deixaria.
        public static async Task<Aplicativo> Abrir(Action<Configuracao> config = null, Func<SQLiteAsyncConnection, Task> extra = null, int vendedor = 1, Action<Funcionario> ana = null)
        {
            var pasta = Directory.CreateTempSubdirectory("gardaren").FullName;
            CrossSettings.Arquivo = Path.Combine(pasta, "files", "settings.json");
            Settings.CodigoUsuario = vendedor.ToString();
            Settings.SenhaUsuario = "ABC1";
            var app = await Aplicativo.Iniciar(async db =>
            {
                var cfg = new Configuracao { CdConfiguracao = 1, CdEmpresa = 1, TipoPedido = TipoPedido.PedidoExterno };
                // The caller's changes are applied before the row is inserted, so they are in
                // place when the app reads the configuration.
                config?.Invoke(cfg);
                await db.InsertAsync(new Empresa { CdEmpresa = 1, Nome = "Garda Distribuidora" });
                await db.InsertAsync(cfg);
                var funcionario = new Funcionario { CdFuncionario = 1, Nome = "Ana", Senha = "ABC1", LimiteDesconto = 10 };
                ana?.Invoke(funcionario);
                // Employee 0 is the one a vendedor: 0 login matches, with the same password.
                await db.InsertAllAsync(new[] { funcionario, new Funcionario { CdFuncionario = 0, Nome = "Sistema", Senha = "ABC1" } });
                // The first client carries condition 1, which comes preselected, and TipoVenda 1.
                // The second client's TipoVenda 0 makes sales to it blocked. The third person is a
                // supplier, the only one listed when a purchase order picks a partner.
                await db.InsertAllAsync(new[]
                {
                    new Pessoa { CdPessoaExterno = 10, Nome = "Mercado Bom Preço", Cliente = true, TipoVenda = 1, CdCondicao = 1, Email = "compras@bompreco.example" },
                    new Pessoa { CdPessoaExterno = 11, Nome = "Bar Fechado", Cliente = true, TipoVenda = 0 },
                    new Pessoa { CdPessoaExterno = 12, Nome = "Atacado Fornece", Fornecedor = true, TipoVenda = 1 }
                });
                // Product 101's stock of 2 and product 103's price of 0 are what the stock and
                // zero-price rules trip on. Product 100's PrCusto of 18 is its purchase-order
                // price.
                await db.InsertAllAsync(new[]
                {
                    new Produto { CdProdutoExterno = 100, Situacao = 1, Codigo = "100", Descricao = "ARROZ TIPO 1 5KG", CodigoBarras = "7890000000100", EanTrib = "17890000000100", PrVenda = 25m, PrCusto = 18m, PrCompra = 19m, QuantidadeEstoque = 10, CdGrupo = 1, DescricaoGrupo = "MERCEARIA", CdSubGrupo = 1, DescricaoSubGrupo = "GRAOS", SimboloUnidade = "UN" },
                    new Produto { CdProdutoExterno = 101, Situacao = 1, Codigo = "101", Descricao = "FEIJAO CARIOCA 1KG", CodigoBarras = "7890000000101", PrVenda = 8m, PrCusto = 5m, PrCompra = 6m, QuantidadeEstoque = 2, CdGrupo = 1, DescricaoGrupo = "MERCEARIA", CdSubGrupo = 1, DescricaoSubGrupo = "GRAOS", SimboloUnidade = "UN" },
                    new Produto { CdProdutoExterno = 102, Situacao = 1, Codigo = "102", Descricao = "DETERGENTE 500ML", CodigoBarras = "7890000000102", PrVenda = 3m, PrCusto = 1m, PrCompra = 1.5m, QuantidadeEstoque = 50, CdGrupo = 2, DescricaoGrupo = "LIMPEZA", CdSubGrupo = 2, DescricaoSubGrupo = "LOUCA", SimboloUnidade = "UN" },
                    new Produto { CdProdutoExterno = 103, Situacao = 1, Codigo = "103", Descricao = "BRINDE SEM PRECO", PrVenda = 0m, QuantidadeEstoque = 5, CdGrupo = 2, DescricaoGrupo = "LIMPEZA", SimboloUnidade = "UN" }
                });
                // Price table 1 scales sale prices by 0.9, so 3 becomes 2.7. For product 100, the
                // entry with index 0.88 turns 25 into 22, and the other entry gives a fixed 25.
                await db.InsertAllAsync(new object[]
                {
                    new CondicaoPagamento { CdCondicaoPagamentoExterno = 1, Descricao = "A VISTA", Indice = 1 },
                    new CondicaoPagamento { CdCondicaoPagamentoExterno = 2, Descricao = "30 DIAS", Indice = 1.05m },
                    new FormaPagamento { CdFormaPagtoExterno = 1, Descricao = "BOLETO" },
                    new TabelaPreco { CdTabelaPreco = 1, Descricao = "ATACADO", IndicePrecoProduto = 0.9m },
                    new TabelaPrecoProduto { CdTabelaPrecoProduto = 1, CdProdutoExterno = 100, Descricao = "CAIXA FECHADA", Tipo = "I", Indice = 0.88m },
                    new TabelaPrecoProduto { CdTabelaPrecoProduto = 2, CdProdutoExterno = 100, Descricao = "VAREJO", Tipo = "P", PrecoVenda = 25m }
                });
                if (extra != null)
                {
                    // The extra step runs last, so it can refer to the keys and products above.
                    await extra(db);
                }
            }, pasta);
            await app.Esperar<HomeViewModel>();
            return app;
        }

        /// <summary>
        /// Starts a new order from Home and waits until its model exists.
        /// </summary>
        public static async Task<PedidoPagerViewModel> NovoPedido(Aplicativo app)
        {
            app.Tela<HomeViewModel>().NovoPedidoCommand.Execute(null);
            var pager = await app.Esperar<PedidoPagerViewModel>();
            await app.Esperar(() => pager.First.Pedido != null);
            return pager;
        }

        /// <summary>
        /// Opens the client picker and waits for the named person, since the list may fill in
        /// steps. It then picks that person and waits until a pager showing that client is on top.
        /// That pager is returned, as it differs from the one passed in.
        /// </summary>
        public static async Task<PedidoPagerViewModel> EscolherCliente(Aplicativo app, PedidoPagerViewModel pager, string nome)
        {
            pager.First.ExibeAdicaoPessoa.Execute(new EventArgs());
            var lista = await app.Esperar<PessoaListViewModel>();
            await app.Esperar(() => lista.PessoaList?.Any(p => p.Nome == nome) == true);
            lista.AbreInclusaoPessoaSelecionada.Execute(lista.PessoaList.First(p => p.Nome == nome));
            await app.Esperar(() => app.Topo.ViewModel is PedidoPagerViewModel p && p.First.SelectedPessoa?.Nome == nome);
            return (PedidoPagerViewModel)app.Topo.ViewModel;
        }

        /// <summary>
        /// Calls the opener with a fresh event object and returns the screen it leads to.
        /// </summary>
        public static async Task<T> Escolher<T>(Aplicativo app, Action<EventArgs> abrir) where T : class, MvvmCross.ViewModels.IMvxViewModel
        {
            abrir(new EventArgs());
            return await app.Esperar<T>();
        }

        public static async Task<PedidoPagerViewModel> Voltou(Aplicativo app, Func<PedidoPagerViewModel, bool> condicao)
        {
            // Also waits for no dialog to be open, so a returning pager still showing a message is
            // not taken as settled.
            await app.Esperar(() => app.Topo.ViewModel is PedidoPagerViewModel p && condicao(p) && UserDialogs.Aberto == null);
            return (PedidoPagerViewModel)app.Topo.ViewModel;
        }

        /// <summary>
        /// Opens the add-product catalog from the pager and waits for its first rows.
        /// </summary>
        public static async Task<ProdutoListaAdicaoViewModel> Catalogo(Aplicativo app, PedidoPagerViewModel pager)
        {
            pager.ExibeAdicaoProduto.Execute(null);
            var lista = await app.Esperar<ProdutoListaAdicaoViewModel>();
            await app.Esperar(() => lista.ProdutoList?.Count > 0);
            return lista;
        }

        /// <summary>
        /// Polls the database every 20 ms for up to 10 seconds, for writes that finish after the
        /// screen has already changed. The test fails once the deadline passes with the condition
        /// still false.
        /// </summary>
        public static async Task EsperarBanco(Func<Task<bool>> condicao)
        {
            var limite = DateTime.Now.AddSeconds(10);
            while (!await condicao())
            {
                Assert.True(DateTime.Now < limite, "o banco não chegou ao esperado");
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// Picks the catalog card by product code; First throws if it is not loaded.
        /// </summary>
        public static ProdutoWrapper Produto(ProdutoListaAdicaoViewModel lista, string codigo) => lista.ProdutoList.First(p => p.Produto.Codigo == codigo);

        // Novo pedido pela Home, cliente, condição, forma, tabela, data de entrega, itens do catálogo → salvo "Aberto", lista.
        [Fact]
        public async Task CriaPedidoComClienteCondicaoFormaTabelaEItensESalvaAberto()
        {
            // Payment form and delivery date fields are turned on for this run.
            var app = await Abrir(c => { c.ExibirFormaPagtoPedAndroid = true; c.DataEntregaPedAndroid = true; });
            var pager = await NovoPedido(app);
            pager = await EscolherCliente(app, pager, "Mercado Bom Preço");
            // The first client's condition 1 comes preselected.
            await app.Esperar(() => pager.First.SelectedCondicao?.Descricao == "A VISTA");

            var condicoes = await Escolher<CondicaoListViewModel>(app, e => pager.First.ExibeSelecaoCondicao.Execute(e));
            await app.Esperar(() => condicoes.CondicaoList?.Count == 2);
            condicoes.SelecionaCondicao.Execute(condicoes.CondicaoList.First(c => c.Descricao == "30 DIAS"));
            pager = await Voltou(app, p => p.First.SelectedCondicao?.Descricao == "30 DIAS");

            var formas = await Escolher<FormaPagamentoListViewModel>(app, e => pager.First.ExibeSelecaoFormaPagto.Execute(e));
            await app.Esperar(() => formas.FormaPagtoList?.Count == 1);
            formas.SelecionaFormaPagto.Execute(formas.FormaPagtoList[0]);
            pager = await Voltou(app, p => p.First.SelectedFormaPagto?.Descricao == "BOLETO");

            var tabelas = await Escolher<TabelaPrecoListViewModel>(app, e => pager.First.ExibeSelecaoTabelaPreco.Execute(e));
            await app.Esperar(() => tabelas.TabelaPrecoList?.Count == 1);
            tabelas.SelecionaTabelaPreco.Execute(tabelas.TabelaPrecoList[0]);
            pager = await Voltou(app, p => p.First.SelectedTabelaPreco?.Descricao == "ATACADO");

            UserDialogs.ResponderData(new DateTime(2030, 5, 20));
            // A TouchDown event opens the date picker, which returns the queued date.
            pager.First.SelecionaDtEntrega.Execute(new EventArgs { TouchDown = true });
            await app.Esperar(() => pager.First.Pedido.DtEntrega == new DateTime(2030, 5, 20));

            var catalogo = await Catalogo(app, pager);
            var arroz = Produto(catalogo, "100");
            arroz.SomaClick.Execute(arroz);
            arroz.SomaClick.Execute(arroz);
            // The price picker for the card is reached through a down touch and then an up touch,
            // as a tap sends them.
            arroz.ExibeSelecaoTabelaPreco.Execute(new EventArgs { TouchDown = true });
            arroz.ExibeSelecaoTabelaPreco.Execute(new EventArgs { TouchUp = true });
            var precos = await app.Esperar<TabelaPrecoProdutoViewModel>();
            await app.Esperar(() => precos.TabelaPrecoList?.Count == 2);
            // The 0.88 entry turns 25 into 22, and table 1's 0.9 is not applied on top of it.
            precos.SelecionaTabelaPreco.Execute(precos.TabelaPrecoList.First(t => t.Descricao == "CAIXA FECHADA"));
            Assert.Equal(22m, arroz.Produto.PrVendaPedidoAdicao);
            var detergente = Produto(catalogo, "102");
            for (var i = 0; i < 3; i++)
            {
                // Three taps give 3 of product 102, priced through table 1 at 3 × 0.9 = 2.7.
                detergente.SomaClick.Execute(detergente);
            }
            catalogo.AdicionaItens.Execute();
            // Positive internal item keys show the items were stored before the save runs.
            pager = await Voltou(app, p => p.First.ItemPedidoList?.Count == 2 && p.First.ItemPedidoList.All(i => i.CdItemPedidoInterno > 0));
            Assert.Equal(22m, pager.First.ItemPedidoList.First(i => i.CdProduto == 100).PrUnitario);

            pager.First.Save.Execute();
            var lista = await app.Esperar<PedidoListViewModel>();
            await app.Esperar(() => lista.PedidoList?.Count == 1);
            var salvo = (await app.Banco.Table<Pedido>().ToListAsync()).Single();
            Assert.Equal((int)EnumPedidoSituacao.Aberto, salvo.Situacao);
            // Condition 2, form 1, table 1 and seller 1.
            Assert.Equal(new[] { 2, 1, 1, 1 }, new[] { salvo.CdCondicaoPagamento, salvo.CdFormaPagamento, salvo.CdTabelaPreco, salvo.CdVendedor });
            Assert.Equal(new DateTime(2030, 5, 20), salvo.DtEntrega);
            var itens = await app.Banco.Table<ItemPedido>().Where(i => i.CdPedido == salvo.CdPedidoInterno).ToListAsync();
            Assert.Equal(new[] { (100, 2m, 22m), (102, 3m, 3m * 0.9m) }, itens.OrderBy(i => i.CdProduto).Select(i => (i.CdProduto, i.Quantidade, i.PrUnitario)));
            Assert.Equal("Aberto", lista.PedidoList[0].SituacaoExtenso);
        }

        // Pedidos com o código dado (a chave é autoincremento); itens como vierem.
        public static async Task Inserir(SQLiteAsyncConnection db, params object[] linhas)
        {
            foreach (var linha in linhas)
            {
                // InsertOrReplace keeps the code given to an order instead of letting the
                // autoincrement pick one. Rows are written in the order passed, so items may use
                // the code of an order listed before them.
                await (linha is Pedido ? db.InsertOrReplaceAsync(linha) : db.InsertAsync(linha));
            }
        }

        /// <summary>
        /// Orders 1 to 3 belong to the first client. Order 1 has condition 1 and one item, 2 of
        /// product 102 at 3 for a total of 6. Order 2 has neither condition nor items, and order 3
        /// has a condition but no items. Order 4 belongs to the second client, is two months old,
        /// and has status 6, which lists as "A Enviar".
        /// </summary>
        public static Task Pedidos(SQLiteAsyncConnection db) => Inserir(db, new object[]
        {
            new Pedido { CdPedidoInterno = 1, CdPessoa = 1, CdCondicaoPagamento = 1, CdVendedor = 1, DtPedido = DateTime.Today },
            new ItemPedido { CdPedido = 1, CdProduto = 102, Quantidade = 2, PrUnitario = 3, Saldo = 2 },
            new Pedido { CdPedidoInterno = 2, CdPessoa = 1, CdVendedor = 1, DtPedido = DateTime.Today },
            new Pedido { CdPedidoInterno = 3, CdPessoa = 1, CdCondicaoPagamento = 1, CdVendedor = 1, DtPedido = DateTime.Today },
            new Pedido { CdPedidoInterno = 4, CdPessoa = 2, CdCondicaoPagamento = 1, CdVendedor = 1, DtPedido = DateTime.Today.AddMonths(-2), Situacao = 6 },
            new ItemPedido { CdPedido = 4, CdProduto = 100, Quantidade = 1, PrUnitario = 25, Saldo = 1 }
        });

        /// <summary>
        /// Waits for the order to show in the list, selects it and waits for its pager to settle.
        /// </summary>
        public static async Task<PedidoPagerViewModel> AbrirDaLista(Aplicativo app, int cdPedido)
        {
            var lista = await app.Esperar<PedidoListViewModel>();
            await app.Esperar(() => lista.PedidoList?.Any(p => p.CdPedidoInterno == cdPedido) == true);
            lista.SelecionaPedido.Execute(lista.PedidoList.First(p => p.CdPedidoInterno == cdPedido));
            return await Voltou(app, p => p.First.Pedido?.CdPedidoInterno == cdPedido);
        }

        /// <summary>
        /// Waits for the order list on top to hold exactly the given count, so a filter applied
        /// just before has taken effect.
        /// </summary>
        private static async Task<PedidoListViewModel> NaLista(Aplicativo app, int quantos)
        {
            await app.Esperar(() => app.Topo.ViewModel is PedidoListViewModel l && l.PedidoList?.Count == quantos);
            return (PedidoListViewModel)app.Topo.ViewModel;
        }

        // Lista por período e cliente, abrir, finalizar ("A Enviar") com recusas, excluir.
        [Fact]
        public async Task ListaPorPeriodoEClienteFinalizaEExclui()
        {
            var app = await Abrir(extra: Pedidos);
            app.Tela<HomeViewModel>().ListarPedidosCommand.Execute(null);
            // The default period leaves out order 4, which is two months old.
            var lista = await NaLista(app, 3);
            UserDialogs.ResponderData(DateTime.Today.AddMonths(-3));
            // Moving the start back three months brings order 4 in.
            lista.SelecionaDataInicio.Execute(null);
            lista = await NaLista(app, 4);
            lista.TextoPesquisa = "Bar";
            lista = await NaLista(app, 1);
            Assert.Equal(("Bar Fechado", "A Enviar"), (lista.PedidoList[0].Pessoa.Nome, lista.PedidoList[0].SituacaoExtenso));
            lista.LimpaPessoa.Execute(null);
            await NaLista(app, 4);

            var pager = await AbrirDaLista(app, 2);
            // Order 2 lacks a payment condition, so finalizing is refused. The yes queued next is
            // there for any confirmation that going back asks.
            pager.First.Finaliza.Execute();
            UserDialogs.Responder(true);
            Android.App.AndroidHost.Voltar();
            pager = await AbrirDaLista(app, 3);
            await app.Esperar(() => pager.First.SelectedCondicao != null);
            // Order 3 has a condition but no items, so it gives the second refusal.
            pager.First.Finaliza.Execute();
            await app.Esperar(() => UserDialogs.Mostrados.Count(m => m.Titulo == "Não permitido") == 2);
            Assert.Equal(new[] { "Não é possível finalizar um pedido sem Condição de Pagamento.", "Não é possível finalizar um pedido sem itens." },
                UserDialogs.Mostrados.Where(m => m.Titulo == "Não permitido").Select(m => m.Mensagem));

            UserDialogs.Responder(true);
            // Confirms deleting order 3, which then no longer exists.
            pager.First.Delete.Execute();
            await app.Esperar(() => app.Topo.ViewModel is PedidoListViewModel);
            Assert.Null(await app.Banco.FindAsync<Pedido>(3));

            pager = await AbrirDaLista(app, 1);
            await app.Esperar(() => pager.First.ItemPedidoList?.Count == 1 && pager.First.SelectedCondicao != null);
            UserDialogs.Responder(true);
            // Order 1 passes both checks. After the confirmation it becomes "A Enviar" and gets an
            // external id.
            pager.First.Finaliza.Execute();
            await app.Esperar(() => app.Topo.ViewModel is PedidoListViewModel);
            var finalizado = await app.Banco.FindAsync<Pedido>(1);
            Assert.Equal("A Enviar", finalizado.SituacaoExtenso);
            Assert.False(string.IsNullOrEmpty(finalizado.IdPedidoExterno));
        }

        // Recusas: cliente com venda bloqueada; vendedor 0.
        [Fact]
        public async Task RecusaClienteBloqueadoEVendedorZero()
        {
            var app = await Abrir();
            // The second client has TipoVenda 0, so saving is refused and no order is stored.
            var pager = await EscolherCliente(app, await NovoPedido(app), "Bar Fechado");
            pager.First.Save.Execute();
            Assert.Equal("A venda para esse cliente está bloqueada.", UserDialogs.Mostrados.Last().Mensagem);
            Assert.Empty(await app.Banco.Table<Pedido>().ToListAsync());

            // A fresh app logged in as employee 0. Limpar drops the dialogs recorded so far, so
            // the single-alert check sees only this one.
            app = await Abrir(vendedor: 0);
            UserDialogs.Limpar();
            app.Tela<HomeViewModel>().NovoPedidoCommand.Execute(null);
            await app.Esperar(() => UserDialogs.Mostrados.Any(m => m.Tipo == "Alerta"));
            Assert.Equal("É necessário estar logado com um usuário diferente de 0.", UserDialogs.Mostrados.Single(m => m.Tipo == "Alerta").Mensagem);
        }

        /// <summary>
        /// Opens the order list from Home, opens the given order and waits for that many items on
        /// the items tab.
        /// </summary>
        public static async Task<PedidoPagerViewModel> AbrirPedido(Aplicativo app, int cdPedido, int itens)
        {
            app.Tela<HomeViewModel>().ListarPedidosCommand.Execute(null);
            var pager = await AbrirDaLista(app, cdPedido);
            await app.Esperar(() => pager.Second.ItemPedidoList?.Count == itens);
            return pager;
        }

        // Quantidade, preço, desconto, descrição e exclusão de itens; totais recalculados; limites.
        [Fact]
        public async Task AlteraItensRecalculaTotaisERespeitaLimites()
        {
            var app = await Abrir(extra: async db =>
            {
                await Pedidos(db);
                // Order 1 now holds 2 of product 102 at 3 and 1 of product 100 at 25, a total of
                // 31.
                await db.InsertAsync(new ItemPedido { CdPedido = 1, CdProduto = 100, Quantidade = 1, PrUnitario = 25, Saldo = 1 });
            });
            var pager = await AbrirPedido(app, 1, 2);
            var itens = pager.Second.ItemPedidoList;
            var detergente = itens.First(i => i.ItemPedido.CdProduto == 102);
            var arroz = itens.First(i => i.ItemPedido.CdProduto == 100);
            Assert.Equal(31m, pager.First.Pedido.ValorPedido);

            // 5 × 3 + 25 = 40.
            detergente.ItemPedido.Quantidade = 5;
            Assert.Equal(40m, pager.First.Pedido.ValorPedido);
            var toque = new EventArgs();
            // Without price locks the touch is not consumed, so the price stays editable.
            arroz.TouchPreco.Execute(toque);
            Assert.False(toque.Handled);
            // A zero price is put back to 25 when the field loses focus, with an alert.
            arroz.ItemPedido.PrUnitario = 0;
            arroz.FocusPreco.Execute(new FocusChangeEventArgs());
            Assert.Equal(25m, arroz.ItemPedido.PrUnitario);
            // 15% is above the seller's 10% limit, so it drops to 10%, and 22.50 + 15 = 37.5.
            arroz.ItemPedido.PercDesconto = 15;
            Assert.Equal(10m, arroz.ItemPedido.PercDesconto);
            Assert.Equal(37.5m, pager.First.Pedido.ValorPedido);
            Assert.Equal(new[] { "O preço unitário deve ser maior que zero.", "Não é possível aplicar um percentual de desconto acima do seu limite 10%. Verifique." },
                UserDialogs.Mostrados.Where(m => m.Tipo == "Alerta").Select(m => m.Mensagem));

            arroz.AlterarDescricao.Execute(null);
            var edicao = await app.Esperar<EditTextPedidoViewModel>();
            Assert.Equal("ARROZ TIPO 1 5KG", edicao.Descricao);
            edicao.Descricao = "ARROZ PARBOILIZADO 5KG";
            edicao.Confirmar.Execute(null);
            await app.Esperar(() => app.Tela<EditTextPedidoViewModel>() == null);

            // Confirms deleting product 102, leaving 22.50.
            UserDialogs.Responder(true);
            detergente.ExcluiItem.Execute(null);
            Assert.Single(pager.Second.ItemPedidoList);
            Assert.Equal(22.5m, pager.First.Pedido.ValorPedido);

            pager.First.Save.Execute();
            await app.Esperar(() => app.Topo.ViewModel is PedidoListViewModel);
            var item = (await app.Banco.Table<ItemPedido>().Where(i => i.CdPedido == 1).ToListAsync()).Single();
            Assert.Equal((100, 1m, 25m, 10m, "ARROZ PARBOILIZADO 5KG"), (item.CdProduto, item.Quantidade, item.PrUnitario, item.PercDesconto, item.DescricaoProdutoAlterada));
        }

        // Desconto geral acima do limite, acréscimo sem itens ou acima de R$10.000, frete acima de R$10.000.
        [Fact]
        public async Task DescontoAcrescimoEFreteGerais()
        {
            // Freight field on; order 1 totals 6.
            var app = await Abrir(c => c.ExibirFretePedAndroid = true, Pedidos);
            var pager = await AbrirPedido(app, 1, 1);
            var pedido = pager.First.Pedido;
            // 0.5 fits the limit of 0.60 (10% of 6), while 2 is cut to 0.60 with an alert.
            pedido.ValorDesconto = 0.5m;
            pedido.ValorDesconto = 2m;
            // 20000 of surcharge is rejected and stays 0, and 15000 of freight is rejected before
            // 10 is accepted. The total is 6 − 0.60 + 10 = 15.4.
            pedido.ValorAcrescimo = 20000m;
            pedido.ValorFrete = 15000m;
            pedido.ValorFrete = 10m;
            Assert.Equal((0.6m, 0m, 10m), (pedido.ValorDesconto, pedido.ValorAcrescimo, pedido.ValorFrete));
            Assert.Equal(15.4m, pedido.ValorPedido);
            Assert.Equal(new[] { "Desconto geral superior ao limite máximo", "Acréscimo inválido", "Valor de frete inválido" },
                UserDialogs.Mostrados.Where(m => m.Tipo == "Alerta").Select(m => m.Titulo));

            UserDialogs.Responder(true);
            pager.VoltarPressionado();
            // Order 3 has no items, so any surcharge is refused.
            pager = await AbrirDaLista(app, 3);
            pager.First.Pedido.ValorAcrescimo = 5m;
            Assert.Equal("Para inserir o acréscimo é necessário ter algum item no pedido", UserDialogs.Mostrados.Last().Mensagem);
        }

        // A aba "Último Pedido" aparece no pedido aberto, o único em que a cópia dos itens funciona.
        [Fact]
        public async Task AbaUltimoPedidoNoPedidoAberto()
        {
            var app = await Abrir();
            await NovoPedido(app);
            // Reads the tab titles from the pager's tab layout in the top fragment.
            var abas = ((Android.Support.V4.App.Fragment)app.Topo.View).View.FindViewById<Android.Support.Design.Widget.TabLayout>(GardaRen.Droid.Resource.Id.item_pager_tabLayout).Abas;
            Assert.Equal(new[] { "Dados Gerais", "Itens", "Último Pedido" }, abas);
        }

        // O filtro por cliente não diferencia maiúsculas, acentuadas também; desconto acima do limite (10% de
        // 42,79 = 4,279) propõe o teto truncado ao centavo (4,27), com um só alerta, e o pedido é salvo com ele.
        [Fact]
        public async Task FiltroSemMaiusculasEDescontoComTetoTruncado()
        {
            var app = await Abrir(extra: db => Inserir(db, new object[]
            {
                new Pedido { CdPedidoInterno = 1, CdPessoa = 1, CdCondicaoPagamento = 1, CdVendedor = 1, DtPedido = DateTime.Today },
                new ItemPedido { CdPedido = 1, CdProduto = 102, Quantidade = 1, PrUnitario = 42.79m, ValorTotal = 42.79m, Saldo = 1 }
            }));
            app.Tela<HomeViewModel>().ListarPedidosCommand.Execute(null);
            var lista = await NaLista(app, 1);
            // The only order belongs to the first client, so "bar" finds nothing, while "PREÇO"
            // still matches its name despite the case.
            lista.TextoPesquisa = "bar";
            lista = await NaLista(app, 0);
            lista.TextoPesquisa = "PREÇO";
            await NaLista(app, 1);

            var pager = await AbrirDaLista(app, 1);
            await app.Esperar(() => pager.Second.ItemPedidoList?.Count == 1);
            // 10% of 42.79 is 4.279, offered as 4.27.
            pager.First.Pedido.ValorDesconto = 50m;
            Assert.Equal(4.27m, pager.First.Pedido.ValorDesconto);
            Assert.Equal(1, UserDialogs.Mostrados.Count(m => m.Titulo == "Desconto geral superior ao limite máximo"));
            pager.First.Save.Execute();
            await app.Esperar<PedidoListViewModel>();
            Assert.Equal(4.27m, (await app.Banco.Table<Pedido>().ToListAsync()).Single().ValorDesconto);
        }

        // Código digitado no cabeçalho (leitora com "\n", quantidade, toast) e leitor de código de barras.
        [Fact]
        public async Task AdicionaPorCodigoNoCabecalhoEPeloLeitor()
        {
            // Barcodes and the quantity field are on, and order 3 has no items yet.
            var app = await Abrir(c => { c.LiberaCodigoBarras = true; c.ExibirQuantidadePedAndroid = true; }, Pedidos);
            var pager = await AbrirPedido(app, 3, 0);
            var codigo = ((Android.Support.V4.App.Fragment)app.Topo.View).View.FindViewById<Android.Widget.EditText>(GardaRen.Droid.Resource.Id.input_codigo_produto);
            // The trailing newline a scanner sends is not kept in the code.
            codigo.Digitar("101\n");
            Assert.Equal("101", pager.First.Pedido.CodigoProduto);
            // One tap on the header quantity, then the add command with a code filled in inserts
            // that product directly, showing a toast instead of opening the catalog.
            pager.First.SomaClick.Execute(new EventArgs());
            pager.ExibeAdicaoProduto.Execute(null);
            await app.Esperar(() => Application.Atual.Toasts.Contains("Produto inserido"));
            Assert.Equal((101, 2m), pager.First.Pedido.ItemPedidoList.Select(i => (i.CdProduto, i.Quantidade)).Single());
            // Sair do campo com um código que não existe (o texto que o layout liga a Pedido.CodigoProduto).
            codigo.Digitar("999");
            pager.First.Pedido.CodigoProduto = "999";
            codigo.PerderFoco();
            await app.Esperar(() => UserDialogs.Mostrados.Last().Mensagem == "Nenhum produto encontrado com o código informado.");

            // The barcode screen loads product 102 by EAN, and one tap and confirm add it with
            // quantity 2 at its price of 3.
            pager.First.ExibeLeitorBarras.Execute(null);
            var leitor = await app.Esperar<LeitorBarrasViewModel>();
            await leitor.CarregaProduto("7890000000102");
            Assert.Equal("DETERGENTE 500ML", leitor.Produto.Descricao);
            leitor.SomaClick.Execute(null);
            leitor.ConfirmaClick.Execute(null);
            await app.Esperar(() => pager.First.Pedido.ItemPedidoList.Count == 2);
            // The items on screen update before the database, so this waits for both rows before
            // reading them.
            await EsperarBanco(async () => await app.Banco.Table<ItemPedido>().Where(i => i.CdPedido == 3).CountAsync() == 2);
            var itens = await app.Banco.Table<ItemPedido>().Where(i => i.CdPedido == 3).OrderBy(i => i.CdProduto).ToListAsync();
            Assert.Equal(new[] { (101, 2m, 8m), (102, 2m, 3m) }, itens.Select(i => (i.CdProduto, i.Quantidade, i.PrUnitario)));
        }

        /// <summary>
        /// Waits for the product list on top and, with a filter, for every row to match it by
        /// upper-cased description, code or barcode. A list still showing earlier results is
        /// therefore not taken.
        /// </summary>
        private static async Task<ProdutoListViewModel> Produtos(Aplicativo app, int quantos, string texto = null)
        {
            var lista = await app.Esperar<ProdutoListViewModel>();
            if (texto != null)
            {
                lista.FiltraProdutos(texto);
            }
            await app.Esperar(() => app.Topo.ViewModel is ProdutoListViewModel l && l.ProdutoList?.Count == quantos
                && (texto == null || l.ProdutoList.All(p => p.Produto.Descricao.Contains(texto.ToUpper()) || p.Produto.Codigo == texto || p.Produto.CodigoBarras == texto)));
            return (ProdutoListViewModel)app.Topo.ViewModel;
        }

        // Catálogo pela Home, busca por texto, código e EAN, filtros de grupo e subgrupo.
        [Fact]
        public async Task CatalogoBuscaPorTextoCodigoEanGrupoESubgrupo()
        {
            var app = await Abrir(c => c.LiberaCodigoBarras = true);
            app.Tela<HomeViewModel>().ListarProdutoCommand.Execute(null);
            // All four products; the first is product 100 with price 25 and stock 10.
            var lista = await Produtos(app, 4);
            Assert.Equal((25m, 10m), (lista.ProdutoList[0].Produto.PrVenda, lista.ProdutoList[0].Produto.QuantidadeEstoque));
            lista = await Produtos(app, 1, "feijao");
            lista = await Produtos(app, 1, "7890000000102");
            Assert.Equal("DETERGENTE 500ML", lista.ProdutoList.Single().Produto.Descricao);
            lista = await Produtos(app, 1, "101");
            Assert.Equal("FEIJAO CARIOCA 1KG", lista.ProdutoList.Single().Produto.Descricao);

            lista.BuscaGrupoProduto.Execute(new EventArgs { TouchDown = true });
            var grupos = await app.Esperar<GrupoProdutoListViewModel>();
            await app.Esperar(() => grupos.GrupoProdutoList?.Count == 2);
            // LIMPEZA holds products 102 and 103.
            grupos.SelecionaGrupoProduto.Execute(grupos.GrupoProdutoList.First(g => g.Descricao == "LIMPEZA"));
            await app.Esperar(() => app.Topo.ViewModel is ProdutoListViewModel l && l.GrupoProdutoFiltro != null);
            lista = await Produtos(app, 2);
            lista.BuscaSubgrupoProduto.Execute(new EventArgs { TouchDown = true });
            var subgrupos = await app.Esperar<SubgrupoProdutoListViewModel>();
            await app.Esperar(() => subgrupos.SubgrupoProdutoList?.Count == 1);
            // Its only subgroup leaves product 102, since product 103 has no subgroup.
            subgrupos.SelecionaSubgrupoProduto.Execute(subgrupos.SubgrupoProdutoList[0]);
            await app.Esperar(() => app.Topo.ViewModel is ProdutoListViewModel l && l.SubgrupoProdutoFiltro != null);
            lista = await Produtos(app, 1);
            Assert.Equal("DETERGENTE 500ML", lista.ProdutoList.Single().Produto.Descricao);
        }

        // Vendas anteriores do produto ao cliente, a partir da adição de produtos.
        [Fact]
        public async Task VendasAnterioresDoProdutoAoCliente()
        {
            // Two report rows for product 100, one for the first client (order 555) and one for
            // the second.
            var app = await Abrir(c => c.HabilitarProdutosEmPedidoTablet = true, async db =>
            {
                await Pedidos(db);
                await db.InsertAllAsync(new[]
                {
                    new RelatorioProdutoPedido { CdRelatorioProdutoPedido = 1, NumeroPedido = 555, DataMovimento = new DateTime(2026, 3, 2), CdPessoa = 10, CdFuncionario = 1, CdProduto = 100, Quantidade = 4, PrUnitario = 24 },
                    new RelatorioProdutoPedido { CdRelatorioProdutoPedido = 2, NumeroPedido = 556, DataMovimento = new DateTime(2026, 3, 9), CdPessoa = 11, CdFuncionario = 1, CdProduto = 100, Quantidade = 9, PrUnitario = 20 }
                });
            });
            var pager = await AbrirPedido(app, 1, 1);
            var catalogo = await Catalogo(app, pager);
            var arroz = Produto(catalogo, "100");
            // The card is flagged as bought before.
            Assert.True(arroz.Produto.ProdutoCompradoAnteriormente);
            arroz.TouchUltimasVendas.Execute(null);
            var vendas = await app.Esperar<UltimasVendasViewModel>();
            // Other row kinds may sit in the list, so only item lines with an order number are
            // read. The one left is the current client's, with the seller's name taken from
            // employee 1.
            await app.Esperar(() => vendas.ProdutoPedidoList?.OfType<LinhaItemRelatorio>().Any(l => l.NumeroPedido > 0) == true);
            var linha = vendas.ProdutoPedidoList.OfType<LinhaItemRelatorio>().Single(l => l.NumeroPedido > 0);
            Assert.Equal((555, 4m, 24m, "Ana"), (linha.NumeroPedido, linha.Quantidade, linha.PrUnitario, linha.Funcionario.Nome));
        }

        // Copiar os itens do último pedido do cliente (sem os que negativariam o estoque).
        [Fact]
        public async Task CopiaItensDoUltimoPedido()
        {
            // Negative stock is forbidden. Yesterday's order 5 holds 3 of product 100 at 24 and 5
            // of product 101, whose stock is only 2.
            var app = await Abrir(c => c.NaoPermitirNegativarPedido = true, db => Inserir(db, new object[]
            {
                new Pedido { CdPedidoInterno = 5, CdPessoa = 1, CdCondicaoPagamento = 1, CdVendedor = 1, DtPedido = DateTime.Today.AddDays(-1), Situacao = 6 },
                new ItemPedido { CdPedido = 5, CdProduto = 100, Quantidade = 3, PrUnitario = 24, Saldo = 3 },
                new ItemPedido { CdPedido = 5, CdProduto = 101, Quantidade = 5, PrUnitario = 8, Saldo = 5 }
            }));
            var pager = await EscolherCliente(app, await NovoPedido(app), "Mercado Bom Preço");
            await app.Esperar(() => pager.Third.ItemUltimoPedidoList?.Count == 2);
            UserDialogs.Responder(true);
            // Confirms the copy, and product 101 is left out with a titled alert.
            pager.Third.CopiaProdutos.Execute(new EventArgs());
            await app.Esperar(() => UserDialogs.Mostrados.Any(m => m.Titulo == "Nem todos os itens foram copiados"));
            // Product 100 is copied at its current price of 25, not the old 24, and the new order
            // is stored with it.
            Assert.Equal((100, 3m, 25m), pager.First.Pedido.ItemPedidoList.Select(i => (i.CdProduto, i.Quantidade, i.PrUnitario)).Single());
            var novo = (await app.Banco.Table<Pedido>().Where(p => p.CdPedidoInterno != 5).ToListAsync()).Single();
            Assert.Equal(100, (await app.Banco.Table<ItemPedido>().Where(i => i.CdPedido == novo.CdPedidoInterno).ToListAsync()).Single().CdProduto);
        }

        // Produtos sugeridos pelo histórico de pedidos (ProdutoSugeridoVenda), adicionados ao pedido.
        [Fact]
        public async Task AdicionaProdutoSugerido()
        {
            // Suggestions on. Order 1 holds product 102, which appears with 100 twice and with 101
            // once in Historico.
            var app = await Abrir(c => c.ProdutoSugeridoAndroid = true, async db =>
            {
                await Pedidos(db);
                await Historico(db);
            });
            var pager = await AbrirPedido(app, 1, 1);
            // Only product 100 is suggested, at its sale price of 25.
            await app.Esperar(() => pager.Fourth.ItemProdutoSugeridoList?.Count == 1);
            Assert.True(pager.ExibirProdutosSugeridos);
            var sugerido = pager.Fourth.ItemProdutoSugeridoList.Single();
            Assert.Equal((100, 25m), (sugerido.ItemPedido.Produto.CdProdutoExterno, sugerido.ItemPedido.PrUnitario));
            sugerido.ItemPedido.Quantidade = 2;
            // Adding it with quantity 2 stores it beside the existing 2 of product 102.
            sugerido.AddItem.Execute(new EventArgs());
            await app.Esperar(() => Application.Atual.Toasts.Contains("Produto inserido"));
            Assert.Equal(new[] { (100, 2m), (102, 2m) }, (await app.Banco.Table<ItemPedido>().Where(i => i.CdPedido == 1).ToListAsync()).Select(i => (i.CdProduto, i.Quantidade)).OrderBy(i => i.CdProduto));
        }

        /// <summary>
        /// Three finished orders of the second client in the last five days: two with products 100
        /// and 102, one with 101 and 102.
        /// </summary>
        public static Task Historico(SQLiteAsyncConnection db) => Inserir(db, new object[]
        {
            new Pedido { CdPedidoInterno = 11, CdPessoa = 2, CdVendedor = 1, DtPedido = DateTime.Today.AddDays(-5), Situacao = 6 },
            new ItemPedido { CdPedido = 11, CdProduto = 100, Quantidade = 1, PrUnitario = 25 },
            new ItemPedido { CdPedido = 11, CdProduto = 102, Quantidade = 1, PrUnitario = 3 },
            new Pedido { CdPedidoInterno = 12, CdPessoa = 2, CdVendedor = 1, DtPedido = DateTime.Today.AddDays(-4), Situacao = 6 },
            new ItemPedido { CdPedido = 12, CdProduto = 100, Quantidade = 1, PrUnitario = 25 },
            new ItemPedido { CdPedido = 12, CdProduto = 102, Quantidade = 1, PrUnitario = 3 },
            new Pedido { CdPedidoInterno = 13, CdPessoa = 2, CdVendedor = 1, DtPedido = DateTime.Today.AddDays(-3), Situacao = 6 },
            new ItemPedido { CdPedido = 13, CdProduto = 101, Quantidade = 1, PrUnitario = 8 },
            new ItemPedido { CdPedido = 13, CdProduto = 102, Quantidade = 1, PrUnitario = 3 }
        });

        // Contas vencidas do cliente enquanto vende.
        [Fact]
        public async Task ContasAbertasDoCliente()
        {
            // Open-accounts query on. The first client has two overdue installments (100 and 50)
            // and one not yet due (70), and the second client has one overdue (30).
            var app = await Abrir(c => c.ConsultaMovCprTablet = true, async db =>
            {
                await Pedidos(db);
                await db.InsertAllAsync(new[]
                {
                    new MovCpr { CdMovCpr = 1, CdPessoa = 10, NrDocto = 900, NrParcela = 1, DtVcto = DateTime.Today.AddDays(-10), Valor = 100 },
                    new MovCpr { CdMovCpr = 2, CdPessoa = 10, NrDocto = 900, NrParcela = 2, DtVcto = DateTime.Today.AddDays(-3), Valor = 50 },
                    new MovCpr { CdMovCpr = 3, CdPessoa = 10, NrDocto = 900, NrParcela = 3, DtVcto = DateTime.Today.AddDays(10), Valor = 70 },
                    new MovCpr { CdMovCpr = 4, CdPessoa = 11, NrDocto = 901, NrParcela = 1, DtVcto = DateTime.Today.AddDays(-10), Valor = 30 }
                });
            });
            var pager = await AbrirPedido(app, 1, 1);
            await app.Esperar(() => pager.First.ExibeIconeContas);
            pager.First.TouchContasAbertas.Execute(null);
            var contas = await app.Esperar<ContasAbertasViewModel>();
            // Only the first client's overdue installments are listed, summing to 150.
            await app.Esperar(() => contas.MovCprList?.Count == 2 && contas.ValorTotal == 150m);
            Assert.Equal(new[] { 1, 2 }, contas.MovCprList.Select(m => m.NrParcela));
            Assert.Equal(150m, contas.ValorTotal);
        }

        // Orçamento pela Home, mesmo fluxo do pedido, listado à parte dos pedidos.
        [Fact]
        public async Task OrcamentoCriadoFinalizadoEListadoAParte()
        {
            // Quotes on; the quote command opens a pager with Troca set.
            var app = await Abrir(c => c.OrcamentoTablet = true, Pedidos);
            app.Tela<HomeViewModel>().NovoOrcamentoCommand.Execute(null);
            var pager = await Voltou(app, p => p.Troca && p.First.Pedido != null);
            pager = await EscolherCliente(app, pager, "Mercado Bom Preço");
            await app.Esperar(() => pager.First.SelectedCondicao != null);
            var catalogo = await Catalogo(app, pager);
            var feijao = Produto(catalogo, "101");
            feijao.SomaClick.Execute(feijao);
            catalogo.AdicionaItens.Execute();
            pager = await Voltou(app, p => p.First.ItemPedidoList?.Count == 1 && p.First.ItemPedidoList.All(i => i.CdItemPedidoInterno > 0));
            // Confirms the finalize prompt, which is titled for a quote.
            UserDialogs.Responder(true);
            pager.First.Finaliza.Execute();
            var lista = await NaLista(app, 1);
            Assert.True(lista.Troca);
            Assert.Equal("Orçamento A Enviar", lista.PedidoList[0].SituacaoPedidoExtenso);
            Assert.Contains(UserDialogs.Mostrados, m => m.Titulo == "Deseja finalizar o orçamento?");
            // The quote is stored with Troca and status 6, and shows as "Orçamento A Enviar" in a
            // list that also has Troca set.
            Assert.True((await app.Banco.Table<Pedido>().Where(p => p.Troca).ToListAsync()).Single().Situacao == 6);
        }

        // Ordem de compra ao fornecedor, produtos do fornecedor, preço de custo, sem tabela de preço.
        [Fact]
        public async Task OrdemDeCompraComProdutosDoFornecedorAPrecoDeCusto()
        {
            // Purchase orders at cost price; the supplier is linked to products 100 and 101.
            var app = await Abrir(c => { c.OrdemCompraTablet = true; c.OrdemCompraCustoTablet = true; }, db => db.InsertAllAsync(new[]
            {
                new FornecProd { CdFornecProdExterno = 1, CdPessoa = 12, CdProduto = 100 },
                new FornecProd { CdFornecProdExterno = 2, CdPessoa = 12, CdProduto = 101 }
            }));
            app.Tela<HomeViewModel>().NovaOrdemCompraCommand.Execute(null);
            var pager = await Voltou(app, p => p.OrdemCompra && p.First.Pedido != null);
            pager.First.ExibeAdicaoPessoa.Execute(new EventArgs());
            var pessoas = await app.Esperar<PessoaListViewModel>();
            // Only the supplier appears as a partner choice.
            await app.Esperar(() => pessoas.PessoaList?.Count == 1);
            Assert.Equal("Atacado Fornece", pessoas.PessoaList[0].Nome);
            pessoas.AbreInclusaoPessoaSelecionada.Execute(pessoas.PessoaList[0]);
            pager = await Voltou(app, p => p.First.SelectedPessoa != null);
            // Purchase orders show no price table.
            Assert.False(pager.First.ExibeTabelaPreco);

            var catalogo = await Catalogo(app, pager);
            await app.Esperar(() => catalogo.ProdutoList.Count == 2);
            Assert.Equal("Atacado Fornece", catalogo.FornecedorFiltro?.Nome);
            var arroz = Produto(catalogo, "100");
            // The catalog is filtered to the supplier's two products, priced at PrCusto 18 rather
            // than the sale price of 25 or PrCompra of 19.
            Assert.Equal(18m, arroz.Produto.PrVendaPedidoAdicao);
            for (var i = 0; i < 20; i++)
            {
                arroz.SomaClick.Execute(arroz);
            }
            catalogo.AdicionaItens.Execute();
            pager = await Voltou(app, p => p.First.ItemPedidoList?.Count == 1 && p.First.ItemPedidoList.All(i => i.CdItemPedidoInterno > 0));
            pager.First.Save.Execute();
            // The saved order lands in the purchase-order list.
            await app.Esperar(() => app.Topo.ViewModel is PedidoListViewModel l && l.OrdemCompra && l.PedidoList?.Count == 1);
            var oc = (await app.Banco.Table<Pedido>().ToListAsync()).Single();
            Assert.True(oc.OrdemCompra);
            Assert.Equal((100, 20m, 18m), (await app.Banco.Table<ItemPedido>().ToListAsync()).Select(i => (i.CdProduto, i.Quantidade, i.PrUnitario)).Single());
        }
    }
}
