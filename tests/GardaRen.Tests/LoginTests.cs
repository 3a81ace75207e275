/*
 * Tests login against a database seeded by Cadastro: the shell's data plus an inactive employee.
 * Each test starts the app with Aplicativo.Iniciar and drives the login screen. It then checks the
 * screen on top, the alerts recorded in UserDialogs.Mostrados and the saved settings file.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using Plugin.Settings;
using SQLite;
using Xunit;

namespace GardaRen.Tests
{
    public class LoginTests
    {
        public static async Task Cadastro(SQLiteAsyncConnection db)
        {
            await ShellTests.Cadastro()(db);
            // Employee 2 is inactive and serves the refused-login case for an inactive user.
            await db.InsertAsync(new Funcionario { CdFuncionario = 2, Nome = "Bruno", Senha = "XYZ", Inativo = true });
        }

        // Uma tentativa recusada: o alerta que ela mostra.
        private static async Task Recusado(Aplicativo app, string usuario, string senha)
        {
            var antes = UserDialogs.Mostrados.Count;
            // The wait ends when a new dialog is recorded rather than on a screen change, since a
            // refused login stays on the login screen.
            await app.Entrar(usuario, senha, () => UserDialogs.Mostrados.Count > antes);
        }

        [Fact]
        public async Task EntraSaiEVoltaLogadoAoReabrir()
        {
            var app = await Aplicativo.Iniciar(Cadastro);
            Assert.IsType<LoginViewModel>(app.Topo.ViewModel);

            await app.Entrar();
            Assert.NotNull(app.Tela<MenuViewModel>());
            Assert.Equal("Ana", Global.Vendedor.Nome);
            // The password typed must not end up in the settings file.
            Assert.DoesNotContain("ABC1", File.ReadAllText(CrossSettings.Arquivo));

            // Reopening while logged in skips login: the stack starts at MainViewModel and reaches
            // HomeViewModel.
            app = await app.Reiniciar();
            await app.Esperar<HomeViewModel>();
            Assert.IsType<MainViewModel>(app.Presenter.Pilha.First(t => t.ViewModel != null).ViewModel);

            // After logging out, reopening must show login again, proving the logged-in state was
            // cleared.
            app.Tela<MenuViewModel>().SairCommand.Execute();
            await app.Esperar<LoginViewModel>();
            app = await app.Reiniciar();
            Assert.IsType<LoginViewModel>(app.Topo.ViewModel);
        }

        [Fact]
        public async Task RecusaCampoVazioSenhaErradaEVendedorInativo()
        {
            var app = await Aplicativo.Iniciar(Cadastro);

            // Three refusals are tried: an empty user, a wrong password for user 1 and inactive
            // user 2. Each must add exactly one alert, in the order asserted below.
            await Recusado(app, "", "abc1");
            await Recusado(app, "1", "errada");
            await Recusado(app, "2", "xyz");

            Assert.Equal(new[] { "O usuário não foi informado.", "Usuário ou senha não encontrados", "Usuário inativo" },
                UserDialogs.Mostrados.Where(m => m.Tipo == "Alerta").Select(m => m.Mensagem));
            Assert.IsType<LoginViewModel>(app.Topo.ViewModel);
        }

        // O título da tela de login traz a empresa, carregada depois de a tela abrir.
        [Fact]
        public async Task TituloDoLoginTrazAEmpresa()
        {
            var app = await Aplicativo.Iniciar(Cadastro);
            await app.Esperar(() => app.Topo.Titulo == "Login em Garda Distribuidora");
        }
    }
}
