/*
 * UI tests for the customer, vehicle and visit screens. Each test starts a fresh app whose
 * database Cadastro seeds, logs in, and drives view models through commands and property setters,
 * then checks both view model state and rows read back through app.Banco. Every step polls with
 * app.Esperar. Nova waits for a different instance of a screen, which is needed after a picker
 * screen returns, because the screen it returns to is a new instance. Dialog answers and GPS state
 * are set through static members of UserDialogs and CrossGeolocator before the step that reads
 * them, and shown dialogs are read back from UserDialogs.Mostrados; GPS state is static, so tests
 * reset it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.Widget;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using GardaRen.Droid;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using SQLite;
using Xunit;
using EventArgs = GardaRen.Core.EventArgs;

namespace GardaRen.Tests
{
    public class CadastroTests
    {
        // Empresa, configuração, vendedora Ana (região 3), cidades, grupos e clientes, como a sincronização deixaria.
        public static async Task Cadastro(SQLiteAsyncConnection db, Action<Configuracao> config = null, Action<Funcionario> vendedor = null)
        {
            // ShellTests.Cadastro returns a function of the database; region 3 is set before the
            // caller's action runs, so callers can override it.
            await ShellTests.Cadastro(config, f =>
            {
                f.CdRegiao = 3;
                vendedor?.Invoke(f);
            })(db);
            // Two cities with codes 10 and 11; the unaccented descriptions are what unaccented
            // searches such as "jundiai" match.
            await db.InsertAllAsync(new[]
            {
                new Cidade { CdCidade = 10, Descricao = "Campinas", DescricaoSemAcento = "CAMPINAS", Uf = "SP" },
                new Cidade { CdCidade = 11, Descricao = "Jundiaí", DescricaoSemAcento = "JUNDIAI", Uf = "SP" }
            });
            await db.InsertAllAsync(new[]
            {
                new GrupoPessoa { CdGrupoPessoaExterno = 5, Descricao = "Atacado" },
                new GrupoPessoa { CdGrupoPessoaExterno = 6, Descricao = "Varejo" }
            });
            // People seeded with external codes 1 and 20–24; the inactive 23 and the supplier-only
            // 24 do not appear in the default customer list asserted below, and 20's CNPJ is later
            // overwritten in the repeated-CNPJ step.
            await db.InsertAllAsync(new[]
            {
                new Pessoa { CdPessoaExterno = 1, Nome = "Consumidor", CategoriaEmpresa = 3, Cliente = true, CdCidade = 10, Sincronizado = true },
                new Pessoa { CdPessoaExterno = 20, CategoriaEmpresa = 1, Nome = "Mercado Bom Preço", NomeFantasia = "Bom Preço", Bairro = "Centro", Cliente = true, CdCidade = 10, CdVendedor = 1, CdRegiao = 3, TipoPessoa = 1, Cnpj = "11222333000181", Sincronizado = true },
                new Pessoa { CdPessoaExterno = 21, CategoriaEmpresa = 1, Nome = "Padaria Central", Bairro = "Centro", Cliente = true, CdCidade = 11, CdVendedor = 2, CdRegiao = 3, Sincronizado = true },
                new Pessoa { CdPessoaExterno = 22, CategoriaEmpresa = 1, Nome = "Açougue do Zé", Bairro = "Taquaral", Cliente = true, CdCidade = 10, CdVendedor = 1, CdRegiao = 4, Sincronizado = true },
                new Pessoa { CdPessoaExterno = 23, CategoriaEmpresa = 1, Nome = "Mercado Fechado", Cliente = true, CdCidade = 10, CdVendedor = 1, Inativo = true },
                new Pessoa { CdPessoaExterno = 24, CategoriaEmpresa = 1, Nome = "Fornecedor Só", Fornecedor = true, CdCidade = 10 }
            });
        }

        // Espera a tela T aparecer por cima (nova instância, diferente da anterior).
        public static async Task<T> Nova<T>(Aplicativo app, T anterior = null) where T : class, MvvmCross.ViewModels.IMvxViewModel
        {
            // The reference comparison keeps a screen still on the stack from being mistaken for
            // the new one; with anterior null, any instance is enough.
            await app.Esperar(() => app.Tela<T>() != null && !ReferenceEquals(app.Tela<T>(), anterior));
            return app.Tela<T>();
        }

        // A tela de pessoa termina de se preparar ao mostrar o campo de grupo (há grupos no banco).
        private static async Task<PessoaViewModel> TelaPessoa(Aplicativo app, PessoaViewModel anterior)
        {
            var tela = await Nova(app, anterior);
            await app.Esperar(() => tela.ExibirGrupoPessoa);
            return tela;
        }

        /// <summary>
        /// Names in list order, for exact sequence comparisons.
        /// </summary>
        private static string[] Nomes(PessoaListViewModel lista) => lista.PessoaList.Select(p => p.Nome).ToArray();

        /// <summary>
        /// Applies the filter, then polls until the list is non-null and matches the expected names
        /// in exactly this order, since the list may be reloading.
        /// </summary>
        private static async Task Buscar(Aplicativo app, PessoaListViewModel lista, Action filtro, params string[] esperado)
        {
            filtro();
            await app.Esperar(() => lista.PessoaList != null && Nomes(lista).SequenceEqual(esperado));
        }

        [Fact]
        public async Task EncontraClientePorTextoBairroECidade()
        {
            var app = await Aplicativo.Entrar(db => Cadastro(db));
            app.Tela<MenuViewModel>().ShowPessoaCommand.Execute();
            var lista = await app.Esperar<PessoaListViewModel>();
            await app.Esperar(() => lista.PessoaList != null);
            // Alphabetical order, with "Mercado Fechado" (inactive) and "Fornecedor Só" (supplier
            // only) left out.
            Assert.Equal(new[] { "Açougue do Zé", "Consumidor", "Mercado Bom Preço", "Padaria Central" }, Nomes(lista));

            await Buscar(app, lista, () => lista.TextoPesquisa = "bom", "Mercado Bom Preço");
            // "21" is Padaria Central's external code, so text search also matches codes.
            await Buscar(app, lista, () => lista.TextoPesquisa = "21", "Padaria Central");
            await Buscar(app, lista, () => lista.DoLimpaDescricaoPessoa(null), "Açougue do Zé", "Consumidor", "Mercado Bom Preço", "Padaria Central");
            // Lower-case "centro" matches the bairro "Centro".
            await Buscar(app, lista, () => lista.TextoPesquisaBairro = "centro", "Mercado Bom Preço", "Padaria Central");

            // TouchDown = true is what makes the handler open the city list.
            lista.DoBuscaCidade(new EventArgs { TouchDown = true });
            var cidades = await app.Esperar<CidadeListViewModel>();
            await app.Esperar(() => cidades.CidadeList?.Count == 2);
            cidades.TextoPesquisa = "jundiai";
            await app.Esperar(() => cidades.CidadeList?.Count == 1);
            cidades.SelecionaCidade.Execute(cidades.CidadeList[0]);
            // Picking a city returns to a new list instance, so lista is reassigned.
            lista = await Nova(app, lista);
            await app.Esperar(() => lista.Cidade?.CdCidade == 11 && lista.PessoaList != null);
            Assert.Equal(new[] { "Padaria Central" }, Nomes(lista));
            // The expected list includes Açougue do Zé from Taquaral, so the bairro text typed
            // before the city pick does not filter this new instance.
            await Buscar(app, lista, () => lista.DoLimpaCidade(null), "Açougue do Zé", "Consumidor", "Mercado Bom Preço", "Padaria Central");
        }

        // O toque do usuário num campo da tela de cima.
        private static void Tocar(Aplicativo app, int id) =>
            ((Android.Support.V4.App.Fragment)app.Topo.View).View.FindViewById<EditText>(id).Tocar(Android.Views.MotionEventActions.Down);

        [Fact]
        public async Task CadastraClienteNovoPelaHomeEEditaComCnpjRepetido()
        {
            var app = await Aplicativo.Entrar(db => Cadastro(db));
            app.Tela<HomeViewModel>().NovaPessoaCommand.Execute();
            var tela = await TelaPessoa(app, null);
            tela.Pessoa.Nome = "Loja Nova";
            // Type 1 ("Jurídica") is the value later stored in TipoPessoa, and with it the CNPJ is
            // validated.
            tela.SelectedItem = new ItemRadio(1, "Jurídica");
            // "11222333000182" is rejected as an invalid CNPJ, and the missing city is reported in
            // the same save.
            tela.Pessoa.Cnpj = "11222333000182";
            tela.Salvar.Execute();
            await app.Esperar(() => tela.Errors != null);
            Assert.Contains("CNPJ inválido.", tela.Errors.Select(e => e.Value));
            Assert.Contains("Cidade é obrigatória.", tela.Errors.Select(e => e.Value));

            // The punctuated CNPJ is accepted and stored as typed, as the tuple below shows.
            tela.Pessoa.Cnpj = "11.444.777/0001-61";
            Tocar(app, Resource.Id.cidade_pessoa);
            var cidades = await app.Esperar<CidadeListViewModel>();
            await app.Esperar(() => cidades.CidadeList?.Count == 2);
            cidades.SelecionaCidade.Execute(cidades.CidadeList.First(c => c.CdCidade == 10));
            // Returning from the picker gives a new PessoaViewModel, so tela must be reacquired.
            tela = await TelaPessoa(app, tela);
            Tocar(app, Resource.Id.grupo_pessoa_pessoa);
            var grupos = await app.Esperar<GrupoPessoaListViewModel>();
            await app.Esperar(() => grupos.GrupoPessoaList?.Count == 2);
            grupos.SelecionaGrupoPessoa.Execute(grupos.GrupoPessoaList.First(g => g.Descricao == "Varejo"));
            tela = await TelaPessoa(app, tela);
            Assert.Equal("Campinas", tela.Pessoa.Cidade.Descricao);
            tela.Salvar.Execute();
            // A successful save leads to the customer list.
            var lista = await app.Esperar<PessoaListViewModel>();

            var nova = await app.Banco.Table<Pessoa>().FirstAsync(p => p.Nome == "Loja Nova");
            // Expected: type 1, the CNPJ as typed, city 10, group 6 (Varejo's external code),
            // seller 1 (the logged-in user), not synchronized, and a client.
            Assert.Equal((1, "11.444.777/0001-61", 10, 6, 1, false, true), (nova.TipoPessoa, nova.Cnpj, nova.CdCidade, nova.CdGrupoPessoa, nova.CdVendedor, nova.Sincronizado, nova.Cliente));

            // Edição: o CNPJ de outro cliente pede confirmação; "Não" mantém, "Sim" grava.
            await app.Esperar(() => lista.PessoaList?.Any(p => p.Nome == "Loja Nova") == true);
            lista.AbreInclusaoPessoaSelecionada.Execute(lista.PessoaList.First(p => p.Nome == "Mercado Bom Preço"));
            tela = await TelaPessoa(app, tela);
            tela.Pessoa.Cnpj = "11.444.777/0001-61";
            // "No" is queued before Save so that the repeated-CNPJ prompt rejects the change and
            // the stored CNPJ stays the old one.
            UserDialogs.Responder(false);
            tela.Salvar.Execute();
            await app.Esperar(() => UserDialogs.Mostrados.Any(m => m.Titulo == "CNPJ repetido, deseja salvar assim mesmo?"));
            Assert.Equal("11222333000181", (await app.Banco.Table<Pessoa>().FirstAsync(p => p.CdPessoaExterno == 20)).Cnpj);
            // "Yes" saves the CNPJ and clears Sincronizado.
            UserDialogs.Responder(true);
            tela.Salvar.Execute();
            await Nova(app, lista);
            var editada = await app.Banco.Table<Pessoa>().FirstAsync(p => p.CdPessoaExterno == 20);
            Assert.Equal(("11.444.777/0001-61", false), (editada.Cnpj, editada.Sincronizado));
        }

        [Fact]
        public async Task CadastraVeiculoComDonoEEncontraPorModeloEPlaca()
        {
            var app = await Aplicativo.Entrar(async db =>
            {
                await Cadastro(db);
                // One existing vehicle, so the list starts with a count of 1.
                await db.InsertAsync(new Veiculo { Modelo = "Strada", Placa = "ABC1D23", Sincronizado = true });
            });
            app.Tela<MenuViewModel>().ShowVeiculoCommand.Execute();
            var lista = await app.Esperar<VeiculoListViewModel>();
            await app.Esperar(() => lista.VeiculoList?.Count == 1);
            lista.AbreInclusaoVeiculo.Execute();
            var tela = await app.Esperar<VeiculoViewModel>();
            // An empty save must report the required model.
            tela.Salvar.Execute();
            await app.Esperar(() => tela.Errors != null);
            Assert.Contains("O modelo é obrigatório.", tela.Errors.Select(e => e.Value));

            tela.Veiculo.Modelo = "Gol";
            tela.Veiculo.Placa = "XYZ9A87";
            // Opens the customer list to choose the vehicle's owner.
            tela.BuscarUsuario.Execute(new EventArgs());
            var pessoas = await app.Esperar<PessoaListViewModel>();
            await app.Esperar(() => pessoas.PessoaList?.Count > 0);
            pessoas.AbreInclusaoPessoaSelecionada.Execute(pessoas.PessoaList.First(p => p.Nome == "Padaria Central"));
            tela = await Nova(app, tela);
            // The chosen person's name lands in Usuario, and the model typed earlier survives the
            // round trip.
            Assert.Equal(("Gol", "Padaria Central"), (tela.Veiculo.Modelo, tela.Veiculo.Usuario));
            tela.Salvar.Execute();
            lista = await Nova(app, lista);
            await app.Esperar(() => lista.VeiculoList?.Count == 2);
            var gol = await app.Banco.Table<Veiculo>().FirstAsync(v => v.Modelo == "Gol");
            // 21 is Padaria Central's external code.
            Assert.Equal(("XYZ9A87", 21, false), (gol.Placa, gol.CdPessoaExterno, gol.Sincronizado));

            // Model search: "str" matches only Strada.
            lista.TextoPesquisa = "str";
            await app.Esperar(() => lista.VeiculoList.Count == 1 && lista.VeiculoList[0].Modelo == "Strada");
            lista.DoLimpaDescricaoVeiculo(null);
            // Plate search is case-insensitive: "xyz" matches "XYZ9A87".
            lista.TextoPesquisaPlaca = "xyz";
            await app.Esperar(() => lista.VeiculoList.Count == 1 && lista.VeiculoList[0].Modelo == "Gol");
            lista.AbreInclusaoVeiculoSelecionado.Execute(lista.VeiculoList[0]);
            tela = await Nova(app, tela);
            tela.Veiculo.Cor = "Prata";
            tela.Salvar.Execute();
            await Nova(app, lista);
            Assert.Equal("Prata", (await app.Banco.Table<Veiculo>().FirstAsync(v => v.Modelo == "Gol")).Cor);
        }

        /// <summary>
        /// GPS state is static, so it is reset first: GPS on and no position. Visits are enabled,
        /// and semGps sets VisitasNaoObrigarGps.
        /// </summary>
        private static async Task<Aplicativo> AbrirVisitas(bool semGps = false)
        {
            CrossGeolocator.GpsLigado = true;
            CrossGeolocator.Posicao = null;
            var app = await Aplicativo.Entrar(async db =>
            {
                await Cadastro(db, c => { c.HabilitarVisitasTablet = true; c.VisitasNaoObrigarGps = semGps; });
                var pessoas = await db.Table<Pessoa>().ToListAsync();
                // The first visit points at Açougue do Zé by its internal key, read back after
                // insertion; the third belongs to seller 2 and is kept off this user's list.
                await db.InsertAllAsync(new[]
                {
                    new Visita { CdFuncionario = 1, CdPessoa = pessoas.First(p => p.CdPessoaExterno == 22).CdPessoaInterno, CdCidade = 10, DataHoraProgramada = DateTime.Today.AddHours(9), ObservacaoPreVisita = "Levar catálogo novo", Sincronizado = true },
                    new Visita { CdFuncionario = 1, NomePessoa = "Bar do Lago", CdCidade = 11, DataHoraProgramada = DateTime.Today.AddHours(15), Sincronizado = true },
                    new Visita { CdFuncionario = 2, NomePessoa = "De outro vendedor", CdCidade = 11, DataHoraProgramada = DateTime.Today }
                });
            });
            app.Tela<MenuViewModel>().ShowVisitaCommand.Execute();
            var lista = await app.Esperar<VisitaListViewModel>();
            await app.Esperar(() => lista.VisitaList != null);
            return app;
        }

        private static async Task<VisitaViewModel> AbrirVisita(Aplicativo app, string nome)
        {
            var lista = app.Tela<VisitaListViewModel>();
            // A visit's name comes from its linked person or from the free NomePessoa.
            await app.Esperar(() => lista.VisitaList?.Any(v => (v.Pessoa?.Nome ?? v.NomePessoa) == nome) == true);
            // The current visit screen, if any, is captured so Nova waits for a different one.
            var anterior = app.Tela<VisitaViewModel>();
            lista.SelecionaVisita.Execute(lista.VisitaList.First(v => (v.Pessoa?.Nome ?? v.NomePessoa) == nome));
            var tela = await Nova(app, anterior);
            // A tela termina de carregar ao ler a configuração.
            await app.Esperar(() => Aplicativo.Campo(tela, "_config") != null);
            return tela;
        }

        [Fact]
        public async Task AgendaRegistraComGpsECancelaVisitas()
        {
            var app = await AbrirVisitas();
            var lista = app.Tela<VisitaListViewModel>();
            // Only seller 1's two visits, in this order.
            Assert.Equal(new[] { "Açougue do Zé", "Bar do Lago" }, lista.VisitaList.Select(v => v.Pessoa?.Nome ?? v.NomePessoa));

            // Agenda: cliente escolhido na lista de pessoas (copia o endereço), data e hora marcadas.
            lista.NovaVisita.Execute();
            var tela = await app.Esperar<VisitaViewModel>();
            // Picking a person copies the address into the visit, as the wait below checks (bairro
            // Centro, city 10).
            tela.DoSelecionarPessoa(new EventArgs());
            var pessoas = await app.Esperar<PessoaListViewModel>();
            await app.Esperar(() => pessoas.PessoaList?.Count > 0);
            pessoas.AbreInclusaoPessoaSelecionada.Execute(pessoas.PessoaList.First(p => p.Nome == "Mercado Bom Preço"));
            tela = await Nova(app, tela);
            await app.Esperar(() => tela.Visita.Bairro == "Centro" && tela.Visita.CdCidade == 10);
            // Answers are queued for the date picker and then the time picker.
            UserDialogs.ResponderData(DateTime.Today.AddDays(1));
            UserDialogs.ResponderHora(new TimeSpan(10, 30, 0));
            tela.SelecionarDataHoraMarcada.Execute(new EventArgs { TouchDown = true });
            // Tomorrow plus 10.5 hours is 10:30.
            await app.Esperar(() => tela.Visita.DataHoraProgramada == DateTime.Today.AddDays(1).AddHours(10.5));
            tela.Visita.ObservacaoPreVisita = "Apresentar promoção";
            tela.Salvar.Execute();
            lista = await Nova(app, lista);
            var agendada = await app.Banco.Table<Visita>().FirstAsync(v => v.ObservacaoPreVisita == "Apresentar promoção");
            // Situacao 0 is pending; the row is unsynchronized and keeps the copied bairro.
            Assert.Equal((0, false, "Centro"), (agendada.Situacao, agendada.Sincronizado, agendada.Bairro));

            // Salvar com data de visita é recusado; registrar exige a posição do GPS.
            tela = await AbrirVisita(app, "Açougue do Zé");
            // The pre-visit note opens in its own screen and must be closed before continuing.
            tela.ExibeObservacaoPreVisita.Execute(new EventArgs());
            var obs = await app.Esperar<VisitaObsViewModel>();
            Assert.Equal("Levar catálogo novo", obs.Texto);
            obs.Fechar.Execute();
            await app.Esperar(() => app.Tela<VisitaObsViewModel>() == null);
            UserDialogs.ResponderData(DateTime.Today);
            UserDialogs.ResponderHora(new TimeSpan(9, 15, 0));
            tela.SelecionarDataHoraVisita.Execute(new EventArgs { TouchDown = true });
            // 9.25 hours is 9:15.
            await app.Esperar(() => tela.Visita.DataHoraVisita == DateTime.Today.AddHours(9.25));
            // Saving once a visit date is set is refused with the "Não permitido" dialog.
            tela.Salvar.Execute();
            await app.Esperar(() => UserDialogs.Mostrados.Any(m => m.Titulo == "Não permitido"));
            // With GPS off, registering asks for geolocation to be enabled.
            CrossGeolocator.GpsLigado = false;
            tela.RegistrarVisita.Execute();
            await app.Esperar(() => UserDialogs.Mostrados.Any(m => m.Titulo == "Ative a Geolocalização"));
            CrossGeolocator.GpsLigado = true;
            // With a position available, registering stores it as decimals and sets Situacao to 1.
            CrossGeolocator.Posicao = new Position(-22.8923, -47.0612);
            tela.RegistrarVisita.Execute();
            lista = await Nova(app, lista);
            var feita = await app.Banco.GetAsync<Visita>(tela.Visita.CdVisitaInterno);
            Assert.Equal((1, -22.8923m, -47.0612m, DateTime.Today.AddHours(9.25)), (feita.Situacao, feita.Latitude, feita.Longitude, feita.DataHoraVisita));

            // Cancelar exige observação e confirmação.
            tela = await AbrirVisita(app, "Bar do Lago");
            // Cancelling without an observation is refused.
            tela.Cancelar.Execute();
            await app.Esperar(() => tela.Errors != null);
            Assert.Contains("Observação é obrigatória no cancelamento.", tela.Errors.Select(e => e.Value));
            tela.Visita.Observacao = "Cliente fechou as portas";
            UserDialogs.Responder(true);
            tela.Cancelar.Execute();
            await Nova(app, lista);
            var cancelada = await app.Banco.GetAsync<Visita>(tela.Visita.CdVisitaInterno);
            // Situacao 2 is cancelled; the latitude is the position still set from the earlier
            // step.
            Assert.Equal((2, "Cliente fechou as portas", -22.8923m), (cancelada.Situacao, cancelada.Observacao, cancelada.Latitude));
            // Static state is reset for other tests.
            CrossGeolocator.Posicao = null;
        }

        [Fact]
        public async Task ListaRestritaAoVendedorERegiaoEmPaginas()
        {
            var app = await Aplicativo.Entrar(async db =>
            {
                // Seller and region restrictions apply, and 55 extra clients of seller 1 in region
                // 3 are added.
                await Cadastro(db, vendedor: f => { f.ConsultaRestritaVendedor = true; f.ConsultaRestritaRegiao = true; });
                await db.InsertAllAsync(Enumerable.Range(1, 55).Select(i => new Pessoa { CdPessoaExterno = 100 + i, Nome = $"Cliente {i:00}", Cliente = true, CdVendedor = 1, CdRegiao = 3 }));
            });
            app.Tela<MenuViewModel>().ShowPessoaCommand.Execute();
            var lista = await app.Esperar<PessoaListViewModel>();
            await app.Esperar(() => lista.PessoaList != null);
            // The first page holds 50 items.
            Assert.Equal(50, lista.PessoaList.Count);

            // A ligação do layout e a mão do usuário rolando até o fim da lista.
            var listaView = ((Android.Support.V4.App.Fragment)app.Topo.View).View.FindViewById<MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView>(Resource.Id.tarefaslist);
            listaView.ItemsSource = lista.PessoaList;
            // Scrolling to the end loads the rest: 57 = 55 generated + Consumidor + Mercado Bom
            // Preço, while Padaria Central (seller 2) and Açougue do Zé (region 4) stay out.
            listaView.Rolar(500);
            await app.Esperar(() => lista.PessoaList.Count == 57);
            // The zero-padded names sort numerically, so items 55–57 are Cliente 55 followed by
            // the two seeded clients.
            Assert.Equal(new[] { "Cliente 55", "Consumidor", "Mercado Bom Preço" }, Nomes(lista).Skip(54));
        }

        [Fact]
        public async Task RecusasDoCadastroDePessoa()
        {
            // ControlaDadosPessoa makes more fields required, and BloqueiaEdicaoPessoa blocks
            // editing existing people.
            var app = await Aplicativo.Entrar(db => Cadastro(db, c => c.ControlaDadosPessoa = true, f => f.BloqueiaEdicaoPessoa = true));
            app.Tela<HomeViewModel>().NovaPessoaCommand.Execute();
            var tela = await TelaPessoa(app, null);

            async Task<string[]> Salvar(PessoaViewModel vm)
            {
                // Errors is cleared first, so the wait sees this save's result rather than the
                // previous one's.
                vm.Errors = null;
                vm.Salvar.Execute();
                await app.Esperar(() => vm.Errors != null);
                return vm.Errors.Select(e => e.Value).ToArray();
            }

            // All seven required-field messages, in this order.
            Assert.Equal(new[] { "Nome é obrigatório.", "Cidade é obrigatória.", "CPF é obrigatório.", "Telefone é obrigatório.", "Logradouro é obrigatório.", "Bairro é obrigatório.", "CEP é obrigatório." },
                await Salvar(tela));
            tela.Pessoa.Nome = "Padaria Central";
            // A name that already exists and an invalid CPF are both reported.
            tela.Pessoa.Cpf = "12345678900";
            var erros = await Salvar(tela);
            Assert.Contains("Não é permitido cadastrar clientes com nome repetido.", erros);
            Assert.Contains("CPF inválido.", erros);

            void Preencher(Pessoa p)
            {
                // Both the Cidade object and CdCidade are set.
                p.Cidade = new Cidade { CdCidade = 10 };
                p.CdCidade = 10;
                p.Telefone = "1932320000";
                p.Logradouro = "Rua A";
                p.Bairro = "Centro";
                p.Cep = "13000000";
            }

            tela.Pessoa.Nome = "Maria Souza";
            tela.Pessoa.Cpf = "52998224725";
            Preencher(tela.Pessoa);
            // An empty error list means the save went through and the list opens.
            Assert.Empty(await Salvar(tela));
            var lista = await app.Esperar<PessoaListViewModel>();
            Assert.Equal("52998224725", (await app.Banco.Table<Pessoa>().FirstAsync(p => p.Nome == "Maria Souza")).Cpf);

            // Consumidor (código 1) e cadastro existente com o vendedor bloqueado: recusados, nada gravado.
            await app.Esperar(() => lista.PessoaList?.Count == 5);
            foreach (var nome in new[] { "Consumidor", "Mercado Bom Preço" })
            {
                lista.AbreInclusaoPessoaSelecionada.Execute(lista.PessoaList.First(p => p.Nome == nome));
                tela = await TelaPessoa(app, tela);
                tela.Pessoa.Nome = nome + " alterado";
                tela.Pessoa.Cpf = "11144477735";
                Preencher(tela.Pessoa);
                // Validation passes, so no errors come back; the refusal comes as an alert
                // instead.
                Assert.Empty(await Salvar(tela));
            }
            // One alert per refused edit, in the order they were tried.
            await app.Esperar(() => UserDialogs.Mostrados.Count(m => m.Tipo == "Alerta") == 2);
            Assert.Equal(new[] { "Não é permitido alterar o cadastro de 'Consumidor'.", "Você não tem permissao de editar cadastros existentes, você pode criar uma pessoa nova se desejar." },
                UserDialogs.Mostrados.Where(m => m.Tipo == "Alerta").Select(m => m.Mensagem));
            Assert.Equal(0, await app.Banco.Table<Pessoa>().CountAsync(p => p.Nome.EndsWith(" alterado")));
        }

        // "encerrar" numa visita que não está pendente só volta à lista, sem cancelá-la.
        [Fact]
        public async Task EncerrarVisitaJaVisitadaSoVoltaALista()
        {
            var app = await AbrirVisitas();
            var tela = await AbrirVisita(app, "Bar do Lago");
            // Situacao is changed only in memory; with "yes" queued, Cancelar returns to the list
            // without asking to cancel, and the stored row stays 0.
            tela.Visita.Situacao = 1;
            tela.Visita.Observacao = "Visitado";
            UserDialogs.Responder(true);
            tela.Cancelar.Execute();
            await app.Esperar(() => app.Topo.ViewModel is VisitaListViewModel lista && lista.VisitaList?.Count > 0);
            Assert.DoesNotContain(UserDialogs.Mostrados, m => m.Titulo == "Deseja cancelar a visita?");
            Assert.Equal(0, (await app.Banco.GetAsync<Visita>(tela.Visita.CdVisitaInterno)).Situacao);
        }

        [Fact]
        public async Task RegrasDaVisitaObrigatoriosGpsEFiltroPorCliente()
        {
            var app = await AbrirVisitas();
            var lista = app.Tela<VisitaListViewModel>();
            lista.NovaVisita.Execute();
            var tela = await app.Esperar<VisitaViewModel>();
            tela.Salvar.Execute();
            await app.Esperar(() => tela.Errors != null);
            // An empty visit reports the missing person and city, in this order.
            Assert.Equal(new[] { "Pessoa é obrigatória.", "Cidade é obrigatória." }, tela.Errors.Select(e => e.Value));

            // Nome livre e cidade escolhida na lista de cidades.
            tela.Visita.NomePessoa = "Bar Novo";
            tela.DoSelecionarCidade(new EventArgs { TouchDown = true });
            var cidades = await app.Esperar<CidadeListViewModel>();
            await app.Esperar(() => cidades.CidadeList?.Count == 2);
            cidades.SelecionaCidade.Execute(cidades.CidadeList.First(c => c.CdCidade == 11));
            tela = await Nova(app, tela);
            tela.Salvar.Execute();
            lista = await Nova(app, lista);
            var nova = await app.Banco.Table<Visita>().FirstAsync(v => v.NomePessoa == "Bar Novo");
            Assert.Equal((11, 1, 0), (nova.CdCidade, nova.CdFuncionario, nova.Situacao));

            // Sem posição do GPS a visita não é registrada, a não ser com VisitasNaoObrigarGps.
            tela = await AbrirVisita(app, "Bar do Lago");
            // The GPS request count shows that the attempt happened; with no position, the wait
            // ends once no dialog is open, and nothing is stored.
            var pedidos = CrossGeolocator.Pedidos;
            tela.RegistrarVisita.Execute();
            await app.Esperar(() => CrossGeolocator.Pedidos > pedidos && UserDialogs.Aberto == null);
            Assert.Equal(0, (await app.Banco.GetAsync<Visita>(tela.Visita.CdVisitaInterno)).Situacao);
            var config = await app.Banco.GetAsync<Configuracao>(1);
            // The configuration is changed directly in the database; AbrirVisita waits for the
            // screen to read _config again after reopening.
            config.VisitasNaoObrigarGps = true;
            await app.Banco.UpdateAsync(config);
            CrossGeolocator.GpsLigado = false;
            UserDialogs.Responder(true);
            // The queued "yes" answers the prompt shown on leaving the screen.
            tela.VoltarPressionado();
            lista = await Nova(app, lista);
            tela = await AbrirVisita(app, "Bar do Lago");
            tela.RegistrarVisita.Execute();
            lista = await Nova(app, lista);
            var feita = await app.Banco.GetAsync<Visita>(tela.Visita.CdVisitaInterno);
            // Registered without GPS: Situacao 1, latitude 0.
            Assert.Equal((1, 0m), (feita.Situacao, feita.Latitude));
            CrossGeolocator.GpsLigado = true;

            // Filtro da lista por cliente.
            await app.Esperar(() => lista.VisitaList?.Count == 3);
            // The previous customer list instance, if any, so Nova waits for a new one.
            var anterior = app.Tela<PessoaListViewModel>();
            lista.BuscaPessoa.Execute();
            var pessoas = await Nova(app, anterior);
            await app.Esperar(() => pessoas.PessoaList?.Count > 0);
            pessoas.AbreInclusaoPessoaSelecionada.Execute(pessoas.PessoaList.First(p => p.Nome == "Açougue do Zé"));
            lista = await Nova(app, lista);
            // The Açougue do Zé filter leaves only its visit.
            await app.Esperar(() => lista.PessoaFiltro != null && lista.VisitaList?.Count == 1);
            lista.LimpaPessoa.Execute();
            await app.Esperar(() => lista.VisitaList.Count == 3);
        }
    }
}
