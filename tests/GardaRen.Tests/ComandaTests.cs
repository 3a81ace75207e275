/*
 * Runs UI-level tests of the comanda order flow through an Aplicativo instance. Each test boots
 * the app with Cadastro's seed rows plus optional extra rows, logs in, and drives screens through
 * their view models and Android views. It then checks the dialog titles shown and the rows written
 * to the SQLite database. Helpers wrap repeated steps: opening an order, typing a comanda or
 * product code and firing focus loss, and completing the side-dish dialog. Each action is followed
 * by an Esperar call that waits for the screen or state it should produce, and dialog answers are
 * queued with UserDialogs.Responder before the action that asks.
 */
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.Widget;
using GardaRen.Core;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using GardaRen.Droid;
using SQLite;
using Xunit;

namespace GardaRen.Tests
{
    public class ComandaTests
    {
        /// <summary>
        /// Seeds the data every test relies on: comandas numbered only 10 and 11, so any other
        /// number is rejected, and product 100, whose special price 4 applies from quantity 3.
        /// Product 200 is the only one with side dishes and preparation modes. Employee 3 blocks
        /// deleting order items.
        /// </summary>
        private static async Task Cadastro(SQLiteAsyncConnection db)
        {
            await db.InsertAsync(new Empresa { CdEmpresa = 1, Nome = "Bar do Porto" });
            await db.InsertAsync(new Configuracao { CdConfiguracao = 1, CdEmpresa = 1, TipoPedido = TipoPedido.PedidoInterno });
            await db.InsertAllAsync(new[]
            {
                new Funcionario { CdFuncionario = 1, Nome = "Ana", Senha = "ABC1" },
                new Funcionario { CdFuncionario = 3, Nome = "Carlos", Senha = "C3", BloqueiaExclusaoItensPedidos = true }
            });
            await db.InsertAllAsync(new[] { new Comandas { CdComanda = 1, NrComanda = 10 }, new Comandas { CdComanda = 2, NrComanda = 11 } });
            await db.InsertAllAsync(new[] { new Ambiente { CdAmbienteExterno = 1, Descricao = "Salão" }, new Ambiente { CdAmbienteExterno = 2, Descricao = "Varanda" } });
            await db.InsertAllAsync(new[]
            {
                new Produto { CdProdutoExterno = 100, Codigo = "100", Descricao = "Refrigerante", Situacao = Produto.Ativo, PrVenda = 5, PrEspecial = 4, QtdPrEspecial = 3 },
                new Produto { CdProdutoExterno = 200, Codigo = "200", Descricao = "X-Burguer", Situacao = Produto.Ativo, PrVenda = 20 }
            });
            await db.InsertAllAsync(new[]
            {
                new Acompanhamento { CdAcompanhamento = 1, CdProdutoExterno = 200, Descricao = "Bacon", Valor = 3 },
                new Acompanhamento { CdAcompanhamento = 2, CdProdutoExterno = 200, Descricao = "Ovo", Valor = 2 }
            });
            await db.InsertAllAsync(new[]
            {
                new ModoPreparo { CdModoPreparo = 1, CdProdutoExterno = 200, Descricao = "Ao ponto" },
                new ModoPreparo { CdModoPreparo = 2, CdProdutoExterno = 200, Descricao = "Bem passado" }
            });
            await db.InsertAllAsync(new[]
            {
                new Copos { CdCopos = 1, TipoCopo = 1, Descricao = "Copo 300ml" },
                new Copos { CdCopos = 2, TipoCopo = 2, Descricao = "Caneca" }
            });
        }

        /// <summary>
        /// Runs Cadastro first and then the optional extra callback, so extra rows can point at
        /// seeded employees and products. The default password "abc1" and the "c3" used later are
        /// lowercase while Cadastro stores "ABC1" and "C3", so these tests expect Entrar to accept
        /// them.
        /// </summary>
        private static async Task<Aplicativo> Entrar(string usuario = "1", string senha = "abc1", System.Func<SQLiteAsyncConnection, Task> extra = null)
        {
            var app = await Aplicativo.Iniciar(async db =>
            {
                await Cadastro(db);
                if (extra != null)
                {
                    await extra(db);
                }
            });
            await app.Entrar(usuario, senha);
            return app;
        }

        /// <summary>
        /// Looks up a view by resource id inside the fragment shown on top. It reads whatever
        /// screen is current, so it must be called after waiting for the intended screen.
        /// </summary>
        private static T Campo<T>(Aplicativo app, int id) where T : Android.Views.View =>
            ((Android.Support.V4.App.Fragment)app.Topo.View).View.FindViewById<T>(id);

        // Abre uma comanda nova pela tela inicial.
        private static async Task<PedidoInternoViewModel> NovaComanda(Aplicativo app)
        {
            // The comanda field and the items list are on separate pages of the pager. The pager's
            // Pedido is loaded asynchronously, so callers get First only once it is set.
            app.Tela<HomeViewModel>().NovoPedidoCommand.Execute();
            var pager = await app.Esperar<PedidoInternoPagerViewModel>();
            await app.Esperar(() => pager.First.Pedido != null);
            return pager.First;
        }

        // Digita o número da comanda e sai do campo (o binding leva o número ao pedido).
        private static void InformarComanda(Aplicativo app, PedidoInternoViewModel vm, int numero)
        {
            // Focus loss comes last, after both the field text and the model hold the number, so
            // any check run on focus loss sees the new value.
            var comanda = Campo<EditText>(app, Resource.Id.pedidointerno_comanda_editText);
            comanda.Digitar(numero.ToString());
            vm.Pedido.NumeroComanda = numero;
            comanda.PerderFoco();
        }

        /// <summary>
        /// Types the code and leaves the field, then waits for the product to be resolved before
        /// changing quantity. The loop starts at 1 because one unit is already counted: quantity 2
        /// gives one SomaClick, and 1 or less gives none. It finishes once the items page shows as
        /// many rows as the order holds. For products with side dishes, DoExibeAdicaoProduto only
        /// completes after the dialog is answered, so callers must run Acompanhar alongside it.
        /// </summary>
        private static async Task AdicionarPorCodigo(PedidoInternoViewModel vm, Aplicativo app, string codigo, int quantidade, string observacao = null)
        {
            var campo = Campo<EditText>(app, Resource.Id.pedidointerno_produto_codigo_editText);
            campo.Digitar(codigo);
            vm.CodigoProduto = codigo;
            campo.PerderFoco();
            await app.Esperar(() => vm.Pedido.ProdutoSelecionado != null);
            for (var i = 1; i < quantidade; i++)
            {
                vm.SomaClick.Execute(null);
            }
            vm.ObservacaoItem = observacao;
            await vm.DoExibeAdicaoProduto();
            var itens = app.Tela<PedidoInternoPagerViewModel>().Second;
            await app.Esperar(() => itens.ItemPedidoList?.Count == vm.Pedido.ItemPedidoList.Count);
        }

        [Fact]
        public async Task AbreComandaComMesaAmbienteAtendenteItensECoposSalvaEListaAbertas()
        {
            var app = await Entrar();
            var vm = await NovaComanda(app);
            InformarComanda(app, vm, 12);
            // 12 is not a seeded comanda, so the test expects the "Comanda Inválida" dialog and
            // the number reset to 0.
            await app.Esperar(() => UserDialogs.Mostrados.Any(m => m.Titulo == "Comanda Inválida"));
            Assert.Equal(0, vm.Pedido.NumeroComanda);

            InformarComanda(app, vm, 10);
            vm.Pedido.Mesa = 4;
            vm.ExibeSelecaoAmbiente.Execute(new EventArgs());
            var ambientes = await app.Esperar<AmbienteListViewModel>();
            await app.Esperar(() => ambientes.AmbienteList != null);
            ambientes.SelecionaAmbiente.Execute(ambientes.AmbienteList.First(a => a.Descricao == "Varanda"));
            // Returning from a picker list shows the pager again, so the test re-reads pager.First
            // instead of keeping the old view model.
            var pager = await app.Esperar<PedidoInternoPagerViewModel>();
            vm = pager.First;
            await app.Esperar(() => vm.DescricaoAmbiente == "Varanda");

            Campo<EditText>(app, Resource.Id.pedidointerno_atendente_editText).Clicar();
            var atendentes = await app.Esperar<FuncionarioListViewModel>();
            await app.Esperar(() => atendentes.FuncionarioList != null);
            atendentes.SelecionaFuncionario.Execute(atendentes.FuncionarioList.First(f => f.Nome == "Carlos"));
            pager = await app.Esperar<PedidoInternoPagerViewModel>();
            vm = pager.First;
            // CdVendedor 3 is Carlos, picked from the employee list opened by clicking the
            // attendant field.
            await app.Esperar(() => vm.Pedido?.CdVendedor == 3);

            await AdicionarPorCodigo(vm, app, "100", 2, "sem gelo");
            await AdicionarPorCodigo(vm, app, "100", 1);
            // The two lines have quantities 2 and 1, so the product 100 total reaches
            // QtdPrEspecial 3. The test expects both lines priced at the special 4 instead of the
            // sale price 5.
            Assert.Equal(new[] { 4m, 4m }, vm.Pedido.ItemPedidoList.Select(i => i.PrUnitario));
            Assert.Equal("sem gelo", vm.Pedido.ItemPedidoList.First().Observacao);

            vm.AbreListaCopos.Execute(new EventArgs());
            var copos = await app.Esperar<CoposViewModel>();
            await app.Esperar(() => copos.CoposList != null);
            // Two clicks on the first glass and one on the second add up to the 3 asserted for
            // QuantidadeCopos.
            copos.CoposList[0].SomaClick.Execute(null);
            copos.CoposList[0].SomaClick.Execute(null);
            copos.CoposList[1].SomaClick.Execute(null);
            copos.Confirmar.Execute();
            await app.Esperar(() => vm.Pedido.DescricaoCopos != null);
            Assert.Equal(3, vm.Pedido.QuantidadeCopos);
            Assert.Equal("1|2;2|1;", vm.Pedido.DescricaoCopos);

            ((Android.Support.V4.App.Fragment)app.Topo.View).Activity.SelecionarMenu(Resource.Id.action_salvar);
            var lista = await app.Esperar<PedidoInternoListViewModel>();
            var salvo = (await app.Banco.Table<Pedido>().ToListAsync()).Single();
            // CdAmbiente 2 is the seeded id of "Varanda". CdPedidoExterno stays 0 after a local
            // save.
            Assert.Equal((10, 4, 2, 3, "1|2;2|1;"), (salvo.NumeroComanda, salvo.Mesa, salvo.CdAmbiente, salvo.QuantidadeCopos, salvo.DescricaoCopos));
            Assert.Equal(2, await app.Banco.Table<ItemPedido>().Where(i => i.CdPedido == salvo.CdPedidoInterno).CountAsync());
            Assert.Equal(0, salvo.CdPedidoExterno);

            await app.Esperar(() => lista.PedidoList?.Count == 1);
            // Filtering by comanda 11 hides the order saved under 10. Clearing that filter and
            // filtering by mesa 4 brings it back.
            Campo<EditText>(app, Resource.Id.lista_pedidointerno_comanda_editText).Digitar("11");
            await app.Esperar(() => lista.PedidoList.Count == 0);
            Campo<EditText>(app, Resource.Id.lista_pedidointerno_comanda_editText).Digitar("");
            Campo<EditText>(app, Resource.Id.lista_pedidointerno_mesa_editText).Digitar("4");
            await app.Esperar(() => lista.PedidoList.Count == 1);
            lista.SelecionaPedido.Execute(lista.PedidoList[0]);
            pager = await app.Esperar<PedidoInternoPagerViewModel>();
            // Reopening from the list must reload the two items into both the order and the items
            // page, and restore the environment description.
            await app.Esperar(() => pager.First.Pedido?.ItemPedidoList?.Count == 2 && pager.Second.ItemPedidoList?.Count == 2);
            Assert.Equal("Varanda", pager.First.DescricaoAmbiente);
        }
    
        // Marca os acompanhamentos pela descrição, o modo de preparo e conclui o diálogo.
        private static async Task Acompanhar(Aplicativo app, string modoPreparo, params string[] acompanhamentos)
        {
            // Waits for TemModoPreparo before clicking, so the side-dish and preparation-mode
            // lists are ready. It returns only after the dialog screen is gone.
            var acomp = await app.Esperar<AcompanhamentoViewModel>();
            await app.Esperar(() => acomp.TemModoPreparo);
            foreach (var a in acompanhamentos)
            {
                acomp.ClickAcompanhamento.Execute(acomp.AcompanhamentoList.First(x => x.Descricao == a));
            }
            acomp.ClickModoPreparo.Execute(acomp.ModoPreparoList.First(m => m.Descricao == modoPreparo));
            acomp.ClickConcluir.Execute();
            await app.Esperar(() => app.Tela<AcompanhamentoViewModel>() == null);
        }

        [Fact]
        public async Task ItensComAcompanhamentosPeloCodigoEPelaListaAlteraERemove()
        {
            var app = await Entrar();
            app.Tela<HomeViewModel>().ListarPedidosCommand.Execute();
            var lista = await app.Esperar<PedidoInternoListViewModel>();
            lista.NovoPedido.Execute();
            var pager = await app.Esperar<PedidoInternoPagerViewModel>();
            await app.Esperar(() => pager.First.Pedido != null);
            var vm = pager.First;
            InformarComanda(app, vm, 11);

            // Not awaited yet: adding product 200 opens the side-dish dialog, which Acompanhar
            // must answer before the add can finish.
            var adicao = AdicionarPorCodigo(vm, app, "200", 2);
            await Acompanhar(app, "Bem passado", "Bacon");
            await adicao;
            var xburguer = vm.Pedido.ItemPedidoList.Single();
            // One Bacon at 3 on a line of quantity 2 gives 6.
            Assert.Equal(("Bem passado", 6m), (xburguer.ModoPreparo, xburguer.ValorAcompanhamentos));

            await vm.DoExibeAdicaoProdutoFab();
            var produtos = await app.Esperar<ProdutoListaAdicaoPedidoInternoViewModel>();
            await app.Esperar(() => produtos.ProdutoList?.Count == 2);
            var burguerLista = produtos.ProdutoList.First(p => p.Produto.Codigo == "200");
            // One SomaClick sets this burger's quantity for the direct add, which opens the
            // side-dish dialog like the code path.
            burguerLista.SomaClick.Execute(null);
            var direto = burguerLista.DoAddProdutoDireto();
            await Acompanhar(app, "Ao ponto", "Ovo");
            await direto;
            var refri = produtos.ProdutoList.First(p => p.Produto.Codigo == "100");
            refri.SomaClick.Execute(null);
            refri.SomaClick.Execute(null);
            ((Android.Support.V4.App.Fragment)app.Topo.View).Activity.SelecionarMenu(Resource.Id.addItens);
            pager = await app.Esperar<PedidoInternoPagerViewModel>();
            await app.Esperar(() => pager.Second.ItemPedidoList?.Count == 3);
            vm = pager.First;

            var itens = pager.Second.ItemPedidoList;
            var editar = itens.First(i => i.ItemPedido.ModoPreparo == "Bem passado");
            editar.EditarItem.Execute();
            // Editing keeps the existing Bacon and adds Ovo, so the line carries both.
            await Acompanhar(app, "Bem passado", "Ovo");
            Assert.Equal(new[] { "Bacon", "Ovo" }, editar.ItemPedido.ItemAcompanhamentos.Select(a => a.Descricao));
            // Alterado, o valor dos acompanhamentos segue sendo por linha: (3 + 2) x 2.
            await app.Esperar(() => editar.ItemPedido.ValorAcompanhamentos == 10m);

            // The answer is queued before ExcluiItem so the delete confirmation is accepted.
            UserDialogs.Responder(true);
            itens.First(i => i.ItemPedido.CdProduto == 100).ExcluiItem.Execute();
            await app.Esperar(() => vm.Pedido.ItemPedidoList.Count == 2);

            ((Android.Support.V4.App.Fragment)app.Topo.View).Activity.SelecionarMenu(Resource.Id.action_salvar);
            await app.Esperar<PedidoInternoListViewModel>();
            // 12 is the edited line's 10 plus 2 for the single Ovo on the second burger. The
            // deleted refrigerante adds nothing.
            Assert.Equal(12m, (await app.Banco.Table<Pedido>().FirstAsync()).ValorAcompanhamentos);
            var gravados = await app.Banco.Table<ItemPedido>().ToListAsync();
            Assert.Equal(new[] { "Ao ponto", "Bem passado" }, gravados.Select(i => i.ModoPreparo).OrderBy(m => m));
            var acompanhamentos = await app.Banco.Table<ItemAcompanhamento>().ToListAsync();
            // Ovo appears twice: once on each burger line.
            Assert.Equal(new[] { "Bacon", "Ovo", "Ovo" }, acompanhamentos.Select(a => a.Descricao).OrderBy(d => d));
        }
    
        [Fact]
        public async Task RecusasComandaAbertaSalvaCodigoInexistenteExclusaoBloqueadaESemItens()
        {
            // Logs in as Carlos, who blocks item deletion. The extra rows create an open order on
            // comanda 11 with one item.
            var app = await Entrar("3", "c3", async db =>
            {
                var aberto = new Pedido { NumeroComanda = 11, Mesa = 2, CdVendedor = 1, Situacao = (int)SituacaoPedido.Aberto, DtPedido = System.DateTime.Now };
                await db.InsertAsync(aberto);
                await db.InsertAsync(new ItemPedido { CdPedido = aberto.CdPedidoInterno, CdProduto = 100, Quantidade = 1, PrUnitario = 5 });
            });
            var vm = await NovaComanda(app);
            // Accepts the "Comanda Aberta" prompt that entering 11 raises, which loads the
            // existing open order with mesa 2 into a pager.
            UserDialogs.Responder(true);
            InformarComanda(app, vm, 11);
            await app.Esperar(() => app.Tela<PedidoInternoPagerViewModel>()?.First.Pedido?.Mesa == 2);
            var pager = app.Tela<PedidoInternoPagerViewModel>();
            await app.Esperar(() => pager.Second.ItemPedidoList?.Count == 1);
            vm = pager.First;

            // Expected to be refused with "Usuário sem permissão", leaving the single item.
            pager.Second.ItemPedidoList[0].ExcluiItem.Execute();
            // Typing 10 over a loaded order is expected to raise "Comanda Salva" and leave the
            // number at 11.
            InformarComanda(app, vm, 10);
            Assert.Equal(11, vm.Pedido.NumeroComanda);
            var codigo = Campo<EditText>(app, Resource.Id.pedidointerno_produto_codigo_editText);
            codigo.Digitar("999");
            vm.CodigoProduto = "999";
            codigo.PerderFoco();
            // An unknown code adds nothing, so the items page still holds one row.
            await app.Esperar(() => UserDialogs.Mostrados.Any(m => m.Titulo == "Código não encontrado"));
            Assert.Single(pager.Second.ItemPedidoList);

            // Accepts the prompt asking to go back to the list.
            UserDialogs.Responder(true);
            pager.VoltarPressionado();
            var lista = await app.Esperar<PedidoInternoListViewModel>();
            lista.NovoPedido.Execute();
            pager = await app.Esperar<PedidoInternoPagerViewModel>();
            await app.Esperar(() => pager.First.Pedido != null);
            InformarComanda(app, pager.First, 10);
            ((Android.Support.V4.App.Fragment)app.Topo.View).Activity.SelecionarMenu(Resource.Id.action_salvar);
            // A new order on comanda 10 with no items is expected to be refused on save.
            await app.Esperar(() => UserDialogs.Mostrados.Any(m => m.Titulo == "Não é possível salvar o pedido"));

            // The full title sequence is checked in order. Loading indicators are filtered out by
            // their type.
            Assert.Equal(new[] { "Comanda Aberta", "Usuário sem permissão", "Comanda Salva", "Código não encontrado", "Deseja voltar para a lista de pedidos?", "Não é possível salvar o pedido" },
                UserDialogs.Mostrados.Where(m => m.Tipo != "Carregando").Select(m => m.Titulo));
            // None of the refused steps wrote a new order; only the seeded one remains.
            Assert.Single(await app.Banco.Table<Pedido>().ToListAsync());
        }

        // Comanda salva e nunca sincronizada (situação 5), reaberta depois de reiniciar, recebe um item e é
        // salva; depois é excluída com os itens.
        [Fact]
        public async Task ReabreComandaSalvaAntesDeReiniciarSalvaEExclui()
        {
            var app = await Entrar(extra: async db =>
            {
                // Situacao is left at its default here. The open order in the previous test sets
                // it explicitly.
                var salvo = new Pedido { NumeroComanda = 10, Mesa = 1, CdVendedor = 1, DtPedido = System.DateTime.Now };
                await db.InsertAsync(salvo);
                await db.InsertAsync(new ItemPedido { CdPedido = salvo.CdPedidoInterno, CdProduto = 200, Quantidade = 1, PrUnitario = 20 });
            });
            app.Tela<HomeViewModel>().ListarPedidosCommand.Execute();
            var lista = await app.Esperar<PedidoInternoListViewModel>();
            await app.Esperar(() => lista.PedidoList?.Count == 1);
            lista.SelecionaPedido.Execute(lista.PedidoList[0]);
            var pager = await app.Esperar<PedidoInternoPagerViewModel>();
            await app.Esperar(() => pager.First.Pedido?.ItemPedidoList?.Count == 1 && pager.Second.ItemPedidoList?.Count == 1);
            // Adds product 100 on top of the one seeded burger, so saving must leave two item
            // rows.
            await AdicionarPorCodigo(pager.First, app, "100", 1);
            ((Android.Support.V4.App.Fragment)app.Topo.View).Activity.SelecionarMenu(Resource.Id.action_salvar);
            lista = await app.Esperar<PedidoInternoListViewModel>();
            Assert.Equal(2, await app.Banco.Table<ItemPedido>().CountAsync());

            await app.Esperar(() => lista.PedidoList?.Count == 1);
            lista.SelecionaPedido.Execute(lista.PedidoList[0]);
            pager = await app.Esperar<PedidoInternoPagerViewModel>();
            await app.Esperar(() => pager.First.Pedido?.ItemPedidoList?.Count == 2);
            // Accepts the delete confirmation before the delete menu is chosen. Both the order and
            // its items must be removed.
            UserDialogs.Responder(true);
            ((Android.Support.V4.App.Fragment)app.Topo.View).Activity.SelecionarMenu(Resource.Id.action_delete);
            await app.Esperar<PedidoInternoListViewModel>();
            Assert.Equal((0, 0), (await app.Banco.Table<Pedido>().CountAsync(), await app.Banco.Table<ItemPedido>().CountAsync()));
        }
    }
}
