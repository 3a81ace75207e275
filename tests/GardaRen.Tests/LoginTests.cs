using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.Widget;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using GardaRen.Droid;
using SQLite;
using Xunit;

namespace GardaRen.Tests
{
    public class LoginTests
    {
        public static async Task Cadastro(SQLiteAsyncConnection db)
        {
            await db.InsertAsync(new Empresa { CdEmpresa = 1, Nome = "Garda Distribuidora" });
            await db.InsertAsync(new Configuracao { CdConfiguracao = 1, CdEmpresa = 1 });
            await db.InsertAllAsync(new[]
            {
                new Funcionario { CdFuncionario = 1, Nome = "Ana", Senha = "ABC1" },
                new Funcionario { CdFuncionario = 2, Nome = "Bruno", Senha = "XYZ", Inativo = true }
            });
        }

        private static async Task Entrar(Aplicativo app, string usuario, string senha)
        {
            var tela = (Android.App.Activity)app.Topo.View;
            tela.FindViewById<EditText>(Resource.Id.TbxUsername).Digitar(usuario);
            tela.FindViewById<EditText>(Resource.Id.TbxPassword).Digitar(senha);
            tela.FindViewById<Button>(Resource.Id.BtnLogin).Clicar();
            await Task.Delay(100);
        }

        [Fact]
        public async Task EntraSaiEVoltaLogadoAoReabrir()
        {
            var app = await Aplicativo.Iniciar(Cadastro);
            Assert.IsType<LoginViewModel>(app.Topo.ViewModel);

            await Entrar(app, "1", "abc1");
            await app.Esperar<HomeViewModel>();
            Assert.NotNull(app.Tela<MenuViewModel>());
            Assert.Equal("Ana", Global.Vendedor.Nome);

            app = await app.Reiniciar();
            await app.Esperar<HomeViewModel>();
            Assert.IsType<MainViewModel>(app.Presenter.Pilha.First(t => t.ViewModel != null).ViewModel);

            app.Tela<MenuViewModel>().SairCommand.Execute();
            await app.Esperar<LoginViewModel>();
            app = await app.Reiniciar();
            Assert.IsType<LoginViewModel>(app.Topo.ViewModel);
        }

        [Fact]
        public async Task RecusaCampoVazioSenhaErradaEVendedorInativo()
        {
            var app = await Aplicativo.Iniciar(Cadastro);

            await Entrar(app, "", "abc1");
            await Entrar(app, "1", "errada");
            await Entrar(app, "2", "xyz");

            Assert.Equal(new[] { "O usuário não foi informado.", "Usuário ou senha não encontrados", "Usuário inativo" },
                UserDialogs.Mostrados.Where(m => m.Tipo == "Alerta").Select(m => m.Mensagem));
            Assert.IsType<LoginViewModel>(app.Topo.ViewModel);
        }

        // Job 1: o título da tela de login traz a empresa, carregada depois de a tela abrir.
        [Fact]
        public async Task TituloDoLoginTrazAEmpresa()
        {
            var app = await Aplicativo.Iniciar(Cadastro);
            await app.Esperar(() => app.Topo.Titulo == "Login em Garda Distribuidora");
        }
    }
}
