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
    public class WebTests
    {
        // Servidor de retaguarda no processo e o app apontado para a sua API Web.
        private static async Task<WebApplication> Servidor(string pasta)
        {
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
            cfg.SelectedItem = cfg.Items.First(i => (int)i.Value == 2);
            cfg.UsuarioWeb = usuario;
            cfg.SenhaWeb = senha;
            return cfg;
        }

        private static async Task Sincronizar(Aplicativo app, SettingsInicialViewModel cfg)
        {
            var antes = UserDialogs.Mostrados.Count;
            cfg.Sincronizar.Execute();
            await Mostrado(app, m => UserDialogs.Mostrados.IndexOf(m) >= antes && (m.Titulo == "Sincronizado com sucesso" || m.Titulo == "Erro ao sincronizar"), 20);
            var fim = UserDialogs.Mostrados.Skip(antes).Last(m => m.Tipo == "Alerta");
            Assert.True(fim.Titulo == "Sincronizado com sucesso", fim.Mensagem);
        }

        private static async Task Mostrado(Aplicativo app, Func<Mostrado, bool> condicao, int segundos = 10)
        {
            var limite = DateTime.Now.AddSeconds(segundos);
            while (!UserDialogs.Mostrados.Any(condicao))
            {
                Assert.True(DateTime.Now < limite, "mensagem não mostrada; mostradas: " + string.Join(" | ", UserDialogs.Mostrados));
                await Task.Delay(20);
            }
        }

        public static async Task<(Aplicativo, WebApplication)> Entrar()
        {
            var pasta = Directory.CreateTempSubdirectory("gardaren").FullName;
            var servidor = await Servidor(pasta);
            var app = await Aplicativo.Iniciar(null, pasta);
            await Sincronizar(app, await Configurar(app));
            AndroidHostVoltar();
            await Inicio(app);
            return (app, servidor);
        }

        // A tela inicial pronta (o Prepare dela termina ao mostrar os botões do modo Web).
        private static async Task<HomeViewModel> Inicio(Aplicativo app)
        {
            var home = await app.Esperar<HomeViewModel>();
            await app.Esperar(() => home.IsWeb);
            return home;
        }

        private static void AndroidHostVoltar() => Android.App.AndroidHost.Voltar();

        [Fact]
        public async Task LoginWebSoDepoisDaSincronizacaoEDepoisAutomatico()
        {
            var pasta = Directory.CreateTempSubdirectory("gardaren").FullName;
            var servidor = await Servidor(pasta);
            try
            {
                var app = await Aplicativo.Iniciar(null, pasta);
                var cfg = await Configurar(app);
                cfg.Save.Execute();
                await Mostrado(app, m => m.Titulo == "Configuração salva");
                AndroidHostVoltar();
                var login = await app.Esperar<LoginViewModel>();
                login.Username = "caixa";
                login.Password = "web123";
                login.LoginCommand.Execute();
                await Mostrado(app, m => m.Titulo == "Não configurado");
                Assert.Equal("Faça a sincronização para fazer o login", UserDialogs.Mostrados.Last().Mensagem);

                cfg = await Configurar(app);
                await Sincronizar(app, cfg);
                AndroidHostVoltar();
                await Inicio(app);
                Assert.Equal("Caixa Web", Global.Vendedor.Nome);
                Assert.True(Global.IsWeb);
                Assert.Equal(4, await app.Banco.Table<Produto>().CountAsync());
                Assert.Equal(2, await app.Banco.Table<TipoMovimento>().CountAsync());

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
