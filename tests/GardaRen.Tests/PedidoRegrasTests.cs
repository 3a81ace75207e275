/*
 * Checks the business rules enforced while building sales orders. These cover stock that would go
 * negative, zero and locked prices, and the seller's discount limit shared with the order-wide
 * discount. They also cover closed orders, suggestions from order history, and paging of long
 * lists. Seeding and navigation come from the PedidoTests helpers through a static import, so each
 * test adds only its own rows and settings on top of that standard fixture. Alerts are read from
 * the dialog double's record and compared in the order they were raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using GardaRen.Core.ViewModels;
using MvvmCross;
using Xunit;
using EventArgs = GardaRen.Core.EventArgs;
using static GardaRen.Tests.PedidoTests;

namespace GardaRen.Tests
{
    public class PedidoRegrasTests
    {
        /// <summary>
        /// Keeps only dialogs of type "Alerta", so confirmations and loading indicators do not
        /// shift the asserted sequences.
        /// </summary>
        private static IEnumerable<string> Alertas() => UserDialogs.Mostrados.Where(m => m.Tipo == "Alerta").Select(m => m.Mensagem);

        // Adição pelo catálogo (ProdutoWrapper): estoque com o que já está em outros pedidos, preço zero, preço acima do praticado.
        [Fact]
        public async Task CatalogoRecusaEstoqueNegativoPrecoZeroEPrecoMaior()
        {
            // Negative stock is forbidden and the seller may not raise prices. The extra item puts
            // one unit of product 101 in order 2, so only 1 of its stock of 2 is free.
            var app = await Abrir(c => c.NaoPermitirNegativarPedido = true, async db =>
            {
                await Pedidos(db);
                await db.InsertAsync(new ItemPedido { CdPedido = 2, CdProduto = 101, Quantidade = 1, PrUnitario = 8 });
            }, ana: f => f.BloqueiaPrecoMaior = true);
            var pager = await EscolherCliente(app, await NovoPedido(app), "Mercado Bom Preço");
            var catalogo = await Catalogo(app, pager);

            var feijao = Produto(catalogo, "101");
            // The first tap fits the one free unit. The second asks for 2, and the quantity is
            // reset to 0 with the first alert.
            feijao.SomaClick.Execute(feijao);
            feijao.SomaClick.Execute(feijao);
            Assert.Equal(0m, feijao.Produto.QuantidadePedido);
            var brinde = Produto(catalogo, "103");
            // Product 103 has price 0, so its tap is refused.
            brinde.SomaClick.Execute(brinde);
            Assert.Equal(0m, brinde.Produto.QuantidadePedido);
            var arroz = Produto(catalogo, "100");
            arroz.SomaClick.Execute(arroz);
            // Writing 0 to the price is rejected, and it returns to the sale price of 25.
            arroz.Produto.PrVendaPedidoAdicao = 0;
            Assert.Equal(25m, arroz.Produto.PrVendaPedidoAdicao);
            // A price above 25 is accepted on the card but cut back to 25 when the items are
            // added, with the fourth alert. The catalog then stays on top instead of returning to
            // the order.
            arroz.Produto.PrVendaPedidoAdicao = 30;
            catalogo.AdicionaItens.Execute();
            await app.Esperar(() => Alertas().Count() == 4);
            Assert.Equal(new[]
            {
                "O estoque seria negativado, a quantidade em estoque disponível é de 1.\nDisponível: 2 - Em pedido: 1.\nA quantidade de pedido para este produto foi zerada.",
                "O preço do produto deve ser maior que 0 para adicionar. Altere o preço antes de adicionar",
                "O preço do produto deve ser maior que 0 para adicionar.",
                "Não é possível aplicar um preço unitário maior que o praticado. Um ou mais itens tiveram os seus preços ajustados, verifique."
            }, Alertas());
            Assert.Equal(25m, arroz.Produto.PrVendaPedidoAdicao);
            Assert.IsType<ProdutoListaAdicaoViewModel>(app.Topo.ViewModel);
        }

        // Itens do pedido (ItemPedidoWrapper): estoque, preço bloqueado, limite de desconto somado ao geral, pedido fechado.
        [Fact]
        public async Task ItensRespeitamEstoquePrecoBloqueadoLimiteTotalEPedidoFechado()
        {
            // Both price locks are on. Order 1 gets products 100 and 101 besides its 102. Order 4,
            // waiting to be sent and two months old, is moved to today so the list's default
            // period shows it.
            var app = await Abrir(c => c.NaoPermitirNegativarPedido = true, async db =>
            {
                await Pedidos(db);
                await db.InsertAllAsync(new[]
                {
                    new ItemPedido { CdPedido = 1, CdProduto = 100, Quantidade = 1, PrUnitario = 25 },
                    new ItemPedido { CdPedido = 1, CdProduto = 101, Quantidade = 1, PrUnitario = 8 }
                });
                await db.ExecuteAsync("UPDATE Pedido SET DtPedido = ? WHERE CdPedidoInterno = 4", DateTime.Today);
            }, ana: f => { f.BloqueiaPrecoMaior = true; f.BloqueiaPrecoMenor = true; });
            var pager = await AbrirPedido(app, 1, 3);
            var itens = pager.Second.ItemPedidoList.ToDictionary(i => i.ItemPedido.CdProduto);

            // Product 101 has 2 in stock and none in other orders, so 3 is refused and reset to 0.
            itens[101].ItemPedido.Quantidade = 3;
            Assert.Equal(0m, itens[101].ItemPedido.Quantidade);
            var toque = new EventArgs();
            // With both price locks on, the price touch is consumed and Handled is set.
            itens[100].TouchPreco.Execute(toque);
            Assert.True(toque.Handled);
            // The order total is now 31 (25, plus 0 for 101, plus 2 × 3 for 102), and 10% of it
            // gives a limit of 3.10. The order-wide 0.50 and 10% on product 100 (2.50) together
            // use 3.00 of it.
            pager.First.Pedido.ValorDesconto = 0.5m;
            itens[100].ItemPedido.PercDesconto = 10;
            // Only 0.10 is left for product 102, whose total of 6.00 turns that into 1.666%,
            // truncated from 1.6666, with the second alert.
            itens[102].ItemPedido.PercDesconto = 10;
            Assert.Equal((10m, 1.666m), (itens[100].ItemPedido.PercDesconto, itens[102].ItemPedido.PercDesconto));
            Assert.Equal(new[]
            {
                "O estoque seria negativado, a quantidade em estoque disponível é de 2.\nDisponível: 2 - Em pedido: 0.\nA quantidade de pedido para este produto foi zerada.",
                "O funcionário atual não tem permissão para dar desconto superior ao limite máximo. Limite restante para este produto: 1.666%"
            }, Alertas());

            // Confirms leaving the changed order, then opens order 4, which is waiting to be sent
            // and must reject edits.
            UserDialogs.Responder(true);
            pager.VoltarPressionado();
            pager = await AbrirDaLista(app, 4);
            await app.Esperar(() => pager.Second.ItemPedidoList?.Count == 1);
            toque = new EventArgs();
            // Touching its item is consumed, and deleting the item or adding products is refused
            // with the last two alerts.
            pager.Second.ItemPedidoList[0].Touch.Execute(toque);
            Assert.True(toque.Handled);
            pager.Second.ItemPedidoList[0].ExcluiItem.Execute(null);
            await pager.First.DoExibeAdicaoProduto();
            Assert.Equal(new[]
            {
                "Não é possível excluir itens de um pedido 'A Enviar'. Apenas pedidos 'Abertos' podem ser excluídos.",
                "Não é possível adicionar itens em um pedido 'A Enviar'. Apenas pedidos 'Abertos' podem ser alterados."
            }, Alertas().TakeLast(2));
        }

        // Cliente de preço especial e vendedor com preço maior bloqueado: ao salvar, o item volta ao preço especial (não ao
        // de venda), e o pedido salva na tentativa seguinte.
        [Fact]
        public async Task PrecoBloqueadoVoltaAoPrecoEspecialDoClienteESalva()
        {
            // Client 10 gets special-price sales and product 102 a special price of 2.5. Order 1
            // holds that product at 3, and the seller may not raise prices.
            var app = await Abrir(extra: async db =>
            {
                await Pedidos(db);
                await db.ExecuteAsync("UPDATE Pessoa SET TipoVenda = 2 WHERE CdPessoaExterno = 10");
                await db.ExecuteAsync("UPDATE Produto SET PrEspecial = 2.5 WHERE CdProdutoExterno = 102");
            }, ana: f => f.BloqueiaPrecoMaior = true);
            var pager = await AbrirPedido(app, 1, 1);
            // The first save stops on the price check and brings the item back to 2.5, the special
            // price, not the sale price of 3.
            pager.First.Save.Execute();
            await app.Esperar(() => Alertas().Any());
            Assert.Equal(2.5m, pager.Second.ItemPedidoList[0].ItemPedido.PrUnitario);
            // With the price now allowed, the second save goes through to the list without a
            // second alert.
            pager.First.Save.Execute();
            await app.Esperar<PedidoListViewModel>();
            Assert.Single(Alertas());
        }

        // ProdutoSugeridoVenda: só o que aparece com os itens do pedido acima de média + desvios, no período, sem OC,
        // cancelados ou inativos, até o limite.
        [Fact]
        public async Task SugestaoPorOcorrenciasPeriodoELimite()
        {
            // Besides Historico's three recent orders, order 20 is three months old, order 21 has
            // status 4 and order 22 is a purchase order. The counts below show none of them
            // counted within one month, and only order 20 over six.
            var app = await Abrir(extra: async db =>
            {
                await Historico(db);
                await Inserir(db,
                    new Pedido { CdPedidoInterno = 20, DtPedido = DateTime.Today.AddMonths(-3), Situacao = 6 },
                    new ItemPedido { CdPedido = 20, CdProduto = 101, Quantidade = 1 },
                    new ItemPedido { CdPedido = 20, CdProduto = 102, Quantidade = 1 },
                    new Pedido { CdPedidoInterno = 21, DtPedido = DateTime.Today, Situacao = 4 },
                    new ItemPedido { CdPedido = 21, CdProduto = 101, Quantidade = 1 },
                    new ItemPedido { CdPedido = 21, CdProduto = 102, Quantidade = 1 },
                    new Pedido { CdPedidoInterno = 22, DtPedido = DateTime.Today, Situacao = 6, OrdemCompra = true },
                    new ItemPedido { CdPedido = 22, CdProduto = 101, Quantidade = 1 },
                    new ItemPedido { CdPedido = 22, CdProduto = 102, Quantidade = 1 });
            });
            var itens = Mvx.Resolve<IDataServiceFactory>().CreateFactory<ItemPedido>();
            // Runs the suggestion query for the given comma-separated product codes, dropping
            // empty entries. Each result is formatted as product x occurrences, joined by commas.
            async Task<string> Sugestoes(string produtos, int meses, double desvios, int limite) =>
                string.Join(",", (await ProdutoSugeridoVenda.ListaProdutosSugeridos(produtos.Split(',').Where(p => p != "").ToList(),
                    new Configuracao { BIMesesSugestao = meses, BIQtDesvioPadrao = desvios, BILimiteSugestao = limite }, 0, itens))
                    .Select(s => $"{s.CdProdutoComparacao}x{s.Ocorrencias}"));

            // Within a month, 102 appears with 100 in orders 11 and 12 and with 101 in order 13.
            // That gives counts 2 and 1 with a mean of 1.5, and only 100 reaches the mean plus
            // zero deviations.
            Assert.Equal("100x2", await Sugestoes("102", 1, 0, 0));
            // A negative number of deviations lowers the cut enough to take 101 as well.
            Assert.Equal("100x2,101x1", await Sugestoes("102", 1, -1, 0));
            // Six months add order 20, so both counts are 2, the mean is 2 and there is no spread.
            // Both pass, which shows a count equal to the cut is kept.
            Assert.Equal("100x2,101x2", await Sugestoes("102", 6, 0, 0));
            // A limit of 1 keeps just the first suggestion, while 0 in the other calls returns
            // every one.
            Assert.Equal("100x2", await Sugestoes("102", 6, 0, 1));
            // With two products the candidate is 102, counted in all three orders since each holds
            // 100 or 101 with it.
            Assert.Equal("102x3", await Sugestoes("100,101", 1, 0, 0));
            Assert.Equal("", await Sugestoes("", 1, 0, 0));
            // Turning product 100 inactive removes it, leaving 101 as the only candidate, which
            // meets its own mean.
            await app.Banco.ExecuteAsync("UPDATE Produto SET Situacao = 0 WHERE CdProdutoExterno = 100");
            Assert.Equal("101x1", await Sugestoes("102", 1, 0, 0));
        }

        // Listas paginadas de 50 em 50 pelo BuscarDados: pedidos e catálogo de adição.
        [Fact]
        public async Task ListasPaginamDe50Em50()
        {
            var app = await Abrir(extra: async db =>
            {
                // 120 orders one minute apart, so key 1 is the newest. The list is expected newest
                // first, which matches key order.
                await db.InsertAllAsync(Enumerable.Range(1, 120).Select(i => new Pedido { CdPessoa = 1, CdVendedor = 1, DtPedido = DateTime.Today.AddMinutes(-i) }));
                await db.InsertAllAsync(Enumerable.Range(1, 70).Select(i => new Produto { CdProdutoExterno = 1000 + i, Codigo = (1000 + i).ToString(), Descricao = $"ITEM {i:000}", PrVenda = 1, QuantidadeEstoque = 1, Situacao = 1 }));
            });
            app.Tela<HomeViewModel>().ListarPedidosCommand.Execute(null);
            var lista = await app.Esperar<PedidoListViewModel>();
            await app.Esperar(() => lista.PedidoList?.Count == 50);
            // Each BuscarDados call, with the current count as offset, appends the next page; the
            // second brings the remaining 20.
            Assert.True(await lista.BuscarDados(50));
            Assert.True(await lista.BuscarDados(100));
            Assert.Equal(120, lista.PedidoList.Count);
            Assert.Equal(Enumerable.Range(1, 120), lista.PedidoList.Select(p => p.CdPedidoInterno));

            var pager = await AbrirDaLista(app, 1);
            var catalogo = await Catalogo(app, pager);
            await app.Esperar(() => catalogo.ProdutoList.Count == 50);
            await catalogo.BuscarDados(50);
            // 70 added products plus the four standard ones make 74. The second page brings the
            // last 24 without repeating any.
            Assert.Equal(74, catalogo.ProdutoList.Count);
            Assert.Equal(74, catalogo.ProdutoList.Select(p => p.Produto.CdProdutoExterno).Distinct().Count());
        }
    }
}
