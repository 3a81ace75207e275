using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace GardaRen.Tests
{
    public class SincronizacaoTests
    {
        private static async Task<WebApplication> Servidor()
        {
            return await GardaRen.Stubs.Server.ServidorRetaguarda.Iniciar(Directory.CreateTempSubdirectory("servidor").FullName, 0, seed: true);
        }

        private static int Porta(WebApplication servidor) => new Uri(servidor.Urls.First()).Port;

        private static string Alertas() => string.Join(" | ", UserDialogs.Mostrados.Select(m => m.Titulo + ": " + m.Mensagem));

        // Configura o endereço na tela de configurações (a partir do login) e sincroniza por ela.
        private static async Task<SettingsInicialViewModel> Configurar(Aplicativo app, WebApplication servidor, bool completo)
        {
            app.Tela<LoginViewModel>().ExibeConfiguracao.Execute(null);
            var tela = await app.Esperar<SettingsInicialViewModel>();
            await app.Esperar(() => tela.DhUltimaSincronizacao != null);
            tela.CaminhoBase = "http://127.0.0.1";
            tela.PortaBase = Porta(servidor);
            var antes = UserDialogs.Mostrados.Count;
            if (completo)
            {
                UserDialogs.Responder(true);
                tela.SincronizarCompleto.Execute();
            }
            else
            {
                tela.Sincronizar.Execute();
            }
            await app.Esperar(() => UserDialogs.Mostrados.Skip(antes).Any(m => m.Titulo == "Sincronizado com sucesso" || m.Titulo == "Erro ao sincronizar"));
            return tela;
        }

        [Fact]
        public async Task SincronizacaoCompletaPelaConfiguracaoBaixaOCadastro()
        {
            var servidor = await Servidor();
            try
            {
                var app = await Aplicativo.Iniciar();
                await Configurar(app, servidor, true);
                Assert.True(Alertas().Contains("Sincronizado com sucesso"), Alertas());
                var db = app.Banco;
                Assert.Equal("Garda Distribuidora Ltda", (await db.Table<Empresa>().FirstAsync()).Nome);
                Assert.Equal(4, await db.Table<Produto>().CountAsync());
                Assert.Equal(3, await db.Table<Pessoa>().CountAsync());
                Assert.Equal(3, await db.Table<Funcionario>().CountAsync());
                Assert.Equal(2, await db.Table<TabelaPreco>().CountAsync());
                Assert.Equal(3, await db.Table<CondicaoPagamento>().CountAsync());
                Assert.Equal(2, await db.Table<FormaPagamento>().CountAsync());
                Assert.Equal(2, await db.Table<Cidade>().CountAsync());
                var config = await db.Table<Configuracao>().FirstAsync();
                Assert.Equal(2, config.LimiteTablets);
                Assert.True(config.CdTablet > 0);
            }
            finally
            {
                await servidor.StopAsync();
            }
        }
    }
}
