/*
 * Drives the service-order screens end to end through an in-process app host. Each test seeds a
 * SQLite database, logs in, and runs commands on view models as a user would. It then waits for
 * the screen that results and checks both the view-model state and the rows written. Every return
 * to the order screen builds a new pager, so later steps must use the instance the Pager helper
 * hands back. Confirmations, prompts and dates are queued in the dialog double before the action
 * that asks for them, and the messages it records are asserted afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.Widget;
using GardaRen.Core;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using GardaRen.Droid;
using Plugin.FilePicker;
using Plugin.Media;
using SQLite;
using Xunit;
using EventArgsCore = GardaRen.Core.EventArgs;

namespace GardaRen.Tests
{
    public class OrdemServicoTests
    {
        /// <summary>
        /// Seeds the fixture every test here builds on: one company whose configuration selects
        /// service orders with vehicle lookup and images, and one employee whose 10% discount limit
        /// drives the discount cap. It also adds three statuses, two clients, three vehicles and
        /// two active products.
        /// </summary>
        private static async Task Cadastro(SQLiteAsyncConnection db)
        {
            await db.InsertAsync(new Empresa { CdEmpresa = 1, Nome = "Oficina Garda" });
            await db.InsertAsync(new Configuracao { CdConfiguracao = 1, CdEmpresa = 1, TipoPedido = TipoPedido.OrdemServico, BuscarVeiculoOs = true, ImagemOrdemServico = true });
            await db.InsertAsync(new Funcionario { CdFuncionario = 1, Nome = "Ana", Senha = "ABC1", LimiteDesconto = 10 });
            // The default status is the one a new order starts on. The emitted status is left out
            // of the status picker, and a stored order carrying it is read-only in the last test.
            await db.InsertAllAsync(new[]
            {
                new SituacaoOrdemServico { CdSituacaoOrdemServico = 1, Descricao = "Padrão", Padrao = true },
                new SituacaoOrdemServico { CdSituacaoOrdemServico = 2, Descricao = "Em andamento" },
                new SituacaoOrdemServico { CdSituacaoOrdemServico = 3, Descricao = "Emitida", Emitida = true }
            });
            // Persons get internal keys in insertion order, so the later seeds that use CdPessoa 1
            // point at the first client here.
            await db.InsertAllAsync(new[]
            {
                new Pessoa { CdPessoaExterno = 10, Nome = "João", Cliente = true, TipoVenda = TipoVenda.Todos },
                new Pessoa { CdPessoaExterno = 20, Nome = "Maria", Cliente = true, TipoVenda = TipoVenda.Todos }
            });
            // The first client owns one vehicle and the second owns two. That split decides
            // whether choosing a client opens the vehicle list or fills the vehicle in on its own.
            await db.InsertAllAsync(new[]
            {
                new Veiculo { Placa = "ABC1D23", Modelo = "Gol", CdPessoaExterno = 10 },
                new Veiculo { Placa = "MAR0001", Modelo = "Corsa", CdPessoaExterno = 20 },
                new Veiculo { Placa = "MAR0002", Modelo = "Uno", CdPessoaExterno = 20 }
            });
            // The 42.79 price makes the 10% discount cap fall between cents (4.279), which exposes
            // the truncation asserted later.
            await db.InsertAllAsync(new[]
            {
                new Produto { CdProdutoExterno = 300, Codigo = "300", Descricao = "Troca de óleo", Situacao = Produto.Ativo, PrVenda = 42.79m },
                new Produto { CdProdutoExterno = 400, Codigo = "400", Descricao = "Filtro de ar", Situacao = Produto.Ativo, PrVenda = 50 }
            });
        }

        /// <summary>
        /// Starts the app with the standard seed plus an optional extra step and logs in. The extra
        /// callback runs after Cadastro, so it may refer to rows seeded there.
        /// </summary>
        private static async Task<Aplicativo> Entrar(Func<SQLiteAsyncConnection, Task> extra = null)
        {
            var app = await Aplicativo.Iniciar(async db =>
            {
                await Cadastro(db);
                if (extra != null)
                {
                    await extra(db);
                }
            });
            // The returned app is already past login, so callers go straight to
            // Tela<HomeViewModel>() or Tela<MenuViewModel>().
            await app.Entrar();
            return app;
        }

        // A tela da O.S. mostrada depois da anterior (cada volta à O.S. cria outra).
        private static async Task<OrdemServicoPagerViewModel> Pager(Aplicativo app, OrdemServicoPagerViewModel anterior = null)
        {
            // Comparing against the previous instance keeps the wait from returning at once with
            // the pager that was already on screen.
            await app.Esperar(() => app.Tela<OrdemServicoPagerViewModel>() != null && app.Tela<OrdemServicoPagerViewModel>() != anterior);
            var pager = app.Tela<OrdemServicoPagerViewModel>();
            // Waits until the first three tabs have loaded their order, item list and detail list,
            // so callers can read them without null checks.
            await app.Esperar(() => pager.First.OrdemServico != null && pager.Second.ItemOrdemServicoList != null && pager.Third.ItemDetalheOrdemServicoList != null);
            return pager;
        }

        /// <summary>
        /// Opens the client picker from the first tab and picks the person with the given name. It
        /// returns the pager it was given, which is stale once the selection navigates back, so
        /// callers pass it to Pager as the previous instance.
        /// </summary>
        private static async Task<OrdemServicoPagerViewModel> EscolherCliente(Aplicativo app, OrdemServicoPagerViewModel pager, string nome)
        {
            pager.First.ExibeAdicaoPessoa.Execute(new EventArgsCore());
            var pessoas = await app.Esperar<PessoaListViewModel>();
            // The list loads asynchronously; selecting before it has rows would make First throw.
            await app.Esperar(() => pessoas.PessoaList?.Count > 0);
            pessoas.AbreInclusaoPessoaSelecionada.Execute(pessoas.PessoaList.First(p => p.Nome == nome));
            return pager;
        }

        /// <summary>
        /// Finds an Android widget by resource id inside the view of the fragment on top, for steps
        /// that act through the UI rather than the view model.
        /// </summary>
        private static T Campo<T>(Aplicativo app, int id) where T : Android.Views.View =>
            ((Android.Support.V4.App.Fragment)app.Topo.View).View.FindViewById<T>(id);

        /// <summary>
        /// Triggers an options-menu item on the activity hosting the top fragment, as a tap in the
        /// action bar would.
        /// </summary>
        private static void Menu(Aplicativo app, int id) => ((Android.Support.V4.App.Fragment)app.Topo.View).Activity.SelecionarMenu(id);

        [Fact]
        public async Task CriaOsComClienteVeiculoSituacaoItensDescontoEDetalhes()
        {
            var app = await Entrar();
            app.Tela<HomeViewModel>().NovaOrdemServicoCommand.Execute();
            var pager = await Pager(app);
            Assert.Equal("Padrão", pager.First.DescricaoSituacao);

            await EscolherCliente(app, pager, "Maria");
            // The chosen client has two vehicles, so the vehicle list opens and one must be
            // picked.
            var veiculos = await app.Esperar<VeiculoPessoaListViewModel>();
            await app.Esperar(() => veiculos.VeiculoList?.Count == 2);
            veiculos.AbreInclusaoVeiculoSelecionado.Execute(veiculos.VeiculoList.First(v => v.Placa == "MAR0002"));
            pager = await Pager(app, pager);
            await app.Esperar(() => pager.First.DescricaoVeiculo == "MAR0002");
            Assert.Equal("Maria", pager.First.DescricaoPessoa);

            pager.First.ExibeSelecaoSituacaoOs.Execute(new EventArgsCore());
            var situacoes = await app.Esperar<OrdemServicoSituacaoListViewModel>();
            await app.Esperar(() => situacoes.SituacaoList != null);
            // Only statuses 2 and 1 are offered, in that order rather than key order. The emitted
            // status is absent.
            Assert.Equal(new[] { "Em andamento", "Padrão" }, situacoes.SituacaoList.Select(s => s.Descricao));
            situacoes.SelecionaSituacao.Execute(situacoes.SituacaoList.First(s => s.Descricao == "Em andamento"));
            pager = await Pager(app, pager);
            await app.Esperar(() => pager.First.DescricaoSituacao == "Em andamento");
            // Km is set straight on the model, and the save assertion reads it back as "12000".
            pager.First.OrdemServico.Km = "12000";

            pager.Third.AdicionaDetalhe.Execute(new EventArgsCore());
            var detalhe = await app.Esperar<AdicionarDetalheOrdemServicoViewModel>();
            detalhe.Descricao = "Trocado o óleo do motor";
            detalhe.Confirmar.Execute();
            // The detail joins the third tab's list in place, without a new pager.
            await app.Esperar(() => pager.Third.ItemDetalheOrdemServicoList.Count == 1);

            await pager.First.DoExibeAdicaoProduto();
            var produtos = await app.Esperar<ProdutoListaAdicaoOrdemServicoViewModel>();
            await app.Esperar(() => produtos.ProdutoList?.Count == 2);
            // One tap on each product gives each a quantity of one before the add menu confirms
            // both.
            produtos.ProdutoList.First(p => p.Produto.Codigo == "300").SomaClick.Execute(null);
            produtos.ProdutoList.First(p => p.Produto.Codigo == "400").SomaClick.Execute(null);
            // The add-product menu returns to a new pager, hence the Pager call with the old
            // instance.
            Menu(app, Resource.Id.menu_adicionaproduto);
            pager = await Pager(app, pager);
            await app.Esperar(() => pager.Second.ItemOrdemServicoList.Count == 2);

            var oleo = pager.Second.ItemOrdemServicoList.First(i => i.ItemOrdemServico.CdProduto == 300);
            oleo.AlterarDescricao.Execute();
            var texto = await app.Esperar<EditTextOrdemServicoViewModel>();
            texto.Descricao = "Troca de óleo 5W30";
            texto.Confirmar.Execute();
            // Queues yes for the confirmation the item delete asks for. The answer must be queued
            // before the delete runs.
            UserDialogs.Responder(true);
            pager.Second.ItemOrdemServicoList.First(i => i.ItemOrdemServico.CdProduto == 400).ExcluiItem.Execute();
            // Only the oil change remains on the model, which is what the saved row check expects.
            await app.Esperar(() => pager.First.OrdemServico.ItemOSList.Count == 1);

            pager.First.OrdemServico.ValorDesconto = 50;
            // O teto (10% de 42,79) truncado ao centavo, com um só alerta.
            Assert.Equal(4.27m, pager.First.OrdemServico.ValorDesconto);
            Assert.Single(UserDialogs.Mostrados, m => m.Titulo == "Desconto geral superior ao limite máximo");

            // Saving leaves the pager for the order list. Waiting for the list row ensures the
            // insert finished before the database is read.
            Menu(app, Resource.Id.menuSave);
            var lista = await app.Esperar<OrdemServicoListViewModel>();
            await app.Esperar(() => lista.OrdemServicoList?.Count == 1);
            var os = (await app.Banco.Table<OrdemServico>().ToListAsync()).Single();
            var veiculo = (await app.Banco.Table<Veiculo>().ToListAsync()).Single(v => v.Placa == "MAR0002");
            // The vehicle key is the one the database assigned to MAR0002, so it is read from the
            // table rather than hard-coded.
            Assert.Equal((veiculo.CdVeiculoInterno, 2, "12000", 4.27m), (os.CdVeiculo, os.CdSituacaoOrdemServico, os.Km, os.ValorDesconto));
            var itens = await app.Banco.Table<ItemOrdemServico>().ToListAsync();
            // The edited description is stored on the item row in DescricaoProdutoAlterada.
            Assert.Equal("Troca de óleo 5W30", itens.Single(i => i.CdOrdemServico == os.CdOrdemServicoInterno).DescricaoProdutoAlterada);
            Assert.Equal("Trocado o óleo do motor", (await app.Banco.Table<ItemDetalheOrdemServico>().ToListAsync()).Single(d => d.CdOrdemServico == os.CdOrdemServicoInterno).Descricao);
        }
    
        /// <summary>
        /// Returns a seed step that stores one order with the given status, pointing at the first
        /// person and vehicle, with one item of product 300 at 100. The order is inserted first so
        /// its autoincrement key is filled before the item refers to it.
        /// </summary>
        private static Func<SQLiteAsyncConnection, Task> OsGravada(int situacao) => async db =>
        {
            var os = new OrdemServico { CdPessoa = 1, CdVeiculo = 1, CdSituacaoOrdemServico = situacao, CdVendedor = 1, DtOrdemServico = DateTime.Now, Km = "500" };
            await db.InsertAsync(os);
            await db.InsertAsync(new ItemOrdemServico { CdOrdemServico = os.CdOrdemServicoInterno, CdProduto = 300, Quantidade = 1, PrUnitario = 100 });
        };

        /// <summary>
        /// Opens the order list from the side menu, waits for its single order, opens it and
        /// returns the loaded pager.
        /// </summary>
        private static async Task<OrdemServicoPagerViewModel> AbrirDaLista(Aplicativo app)
        {
            app.Tela<MenuViewModel>().ShowOrdemServicoCommand.Execute();
            var lista = await app.Esperar<OrdemServicoListViewModel>();
            await app.Esperar(() => lista.OrdemServicoList?.Count == 1);
            lista.SelecionaOrdemServico.Execute(lista.OrdemServicoList[0]);
            return await Pager(app);
        }

        [Fact]
        public async Task ListaPorPeriodoAnexaFotosRemoveEExcluiAOs()
        {
            // Status 2 is the in-progress one, so the stored order stays editable.
            var app = await Entrar(OsGravada(2));
            app.Tela<MenuViewModel>().ShowOrdemServicoCommand.Execute();
            var lista = await app.Esperar<OrdemServicoListViewModel>();
            await app.Esperar(() => lista.OrdemServicoList?.Count == 1);
            Assert.Equal("João", lista.OrdemServicoList[0].Pessoa.Nome);
            // Queues the date the picker returns. A start date of tomorrow leaves today's order
            // outside the period, and yesterday brings it back.
            UserDialogs.ResponderData(DateTime.Today.AddDays(1));
            Campo<EditText>(app, Resource.Id.editTextDataInicio).Clicar();
            await app.Esperar(() => lista.OrdemServicoList.Count == 0);
            UserDialogs.ResponderData(DateTime.Today.AddDays(-1));
            Campo<EditText>(app, Resource.Id.editTextDataInicio).Clicar();
            await app.Esperar(() => lista.OrdemServicoList.Count == 1);
            lista.SelecionaOrdemServico.Execute(lista.OrdemServicoList[0]);
            var pager = await Pager(app);

            // The camera and file-picker doubles return these two files, and their bytes are
            // compared with the copies the app stores.
            var foto = Path.Combine(app.Pasta, "camera.jpg");
            File.WriteAllBytes(foto, new byte[] { 1, 2, 3 });
            var galeria = Path.Combine(app.Pasta, "galeria.png");
            File.WriteAllBytes(galeria, new byte[] { 4, 5 });
            CrossMedia.FotoTirada = foto;
            CrossFilePicker.ArquivoEscolhido = galeria;
            // The camera capture prompts for a description and gets "Motor". The gallery pick
            // below declines the prompt, so its description is saved as null.
            UserDialogs.ResponderTexto("Motor");
            pager.Fourth.TirarFoto.Execute();
            await app.Esperar(() => pager.Fourth.ImagemOrdemServicoList.Count == 1);
            UserDialogs.Responder(false);
            pager.Fourth.AbrirGaleria.Execute();
            await app.Esperar(() => pager.Fourth.ImagemOrdemServicoList.Count == 2);
            // The doubles are static, so they are cleared to keep later captures in the process
            // from picking these files up.
            CrossMedia.FotoTirada = null;
            CrossFilePicker.ArquivoEscolhido = null;

            var imagens = await app.Banco.Table<ImagemOrdemServico>().ToListAsync();
            Assert.Equal(new[] { "Motor", null }, imagens.Select(i => i.DescricaoImagem));
            // Each image row names a file under files in the app folder. The first must be a
            // byte-for-byte copy of the camera file.
            var arquivos = imagens.Select(i => Path.Combine(app.Pasta, "files", i.NomeArquivo)).ToList();
            Assert.All(arquivos, a => Assert.True(File.Exists(a)));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(arquivos[0]));

            // Confirms the image delete; the wait checks that the file itself is removed, not only
            // its row.
            UserDialogs.Responder(true);
            pager.Fourth.ImagemOrdemServicoList[0].ExcluiItem.Execute();
            await app.Esperar(() => !File.Exists(arquivos[0]));
            Assert.Single(await app.Banco.Table<ImagemOrdemServico>().ToListAsync());

            // Confirms the order delete, after which the pager leaves the screen and both the
            // order and its items are gone.
            UserDialogs.Responder(true);
            Menu(app, Resource.Id.menuDelete);
            await app.Esperar(() => app.Tela<OrdemServicoPagerViewModel>() == null);
            await app.Esperar<OrdemServicoListViewModel>();
            Assert.Empty(await app.Banco.Table<OrdemServico>().ToListAsync());
            Assert.Empty(await app.Banco.Table<ItemOrdemServico>().ToListAsync());
        }
    
        [Fact]
        public async Task RecusasOsEmitidaNaoSalvaSemClienteESemItensEVeiculoUnicoAutomatico()
        {
            // Status 3 is the emitted status, so every change to this order should be refused.
            var app = await Entrar(OsGravada(3));
            var pager = await AbrirDaLista(app);
            // Points the camera at an existing file so the refusal asserted below comes from the
            // order's status.
            CrossMedia.FotoTirada = Path.Combine(app.Pasta, "files", "GardaRen.db3");
            pager.Fourth.TirarFoto.Execute();
            await pager.First.DoExibeAdicaoProduto();
            // Delete is refused too, so the order is still in the table after these three
            // attempts.
            Menu(app, Resource.Id.menuDelete);
            CrossMedia.FotoTirada = null;
            Assert.NotEmpty(await app.Banco.Table<OrdemServico>().ToListAsync());

            // Confirms the warning about unsaved changes that leaving the pager shows.
            UserDialogs.Responder(true);
            pager.VoltarPressionado();
            var lista = await app.Esperar<OrdemServicoListViewModel>();
            lista.NovaOrdemServico.Execute();
            pager = await Pager(app, pager);
            // On a new unsaved order the photo is refused until the order is saved, and adding a
            // detail without a client is refused with the client message.
            pager.Fourth.TirarFoto.Execute();
            pager.Third.AdicionaDetalhe.Execute(new EventArgsCore());
            // This client owns a single vehicle, which is filled in without opening the vehicle
            // list.
            await EscolherCliente(app, pager, "João");
            pager = await Pager(app, pager);
            await app.Esperar(() => pager.First.DescricaoVeiculo == "ABC1D23");
            // Saving with a client and vehicle but no items or details is refused.
            Menu(app, Resource.Id.menuSave);

            // Loading indicators are filtered out, so only the messages remain, in the order the
            // attempts above raised them.
            Assert.Equal(new[]
            {
                "Não é possível adicionar imagens a uma O. S. emitida.",
                "Não é possível adicionar itens a uma ordem de serviço finalizada.",
                "Não é possível deletar uma ordem de serviço finalizada.",
                "Quaisquer alterações não salvas serão perdidas.",
                "Salve a O. S. antes de adicionar imagens.",
                "É necessário informar o cliente da O.S.",
                "Não é possível salvar sem itens ou detalhes dos serviços."
            }, UserDialogs.Mostrados.Where(m => m.Tipo != "Carregando").Select(m => m.Mensagem));
            // Only the seeded emitted order exists; nothing new was saved.
            Assert.Single(await app.Banco.Table<OrdemServico>().ToListAsync());
        }
    }
}
