using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using GardaRen.Core.Helpers;
using GardaRen.Droid.Activities;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using SQLite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GardaRen.Tests
{
    // Inicia o app como o host/ faz: a aplicação Android na pasta de dados, a atividade de entrada (Setup, App, AppStart).
    // O banco pode ser preenchido antes, como a sincronização o deixaria.
    public sealed class Aplicativo
    {
        private static readonly Dictionary<MemberInfo, object> _globalInicial = Estaticos(typeof(Global)).ToDictionary(m => m, Valor);

        public string Pasta { get; private set; }

        public string CaminhoBanco => Path.Combine(Pasta, "files", "GardaRen.db3");

        public MvxAndroidViewPresenter Presenter => AndroidHost.Presenter;

        public MvxAndroidViewPresenter.Tela Topo => Presenter.Topo;

        public static async Task<Aplicativo> Iniciar(Func<SQLiteAsyncConnection, Task> dados = null, string pasta = null)
        {
            var app = new Aplicativo { Pasta = pasta ?? Directory.CreateTempSubdirectory("gardaren").FullName };
            Mvx.ClearAll();
            UserDialogs.Limpar();
            foreach (var m in _globalInicial)
            {
                Atribuir(m.Key, m.Value);
            }
            if (dados != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(app.CaminhoBanco));
                await dados(await GardaRen.Core.Database.Database.Abrir(app.CaminhoBanco));
            }
            AndroidHost.Iniciar(app.Pasta, typeof(SplashScreen).Assembly);
            AndroidHost.AbrirLauncher();
            await app.Esperar(() => app.Topo?.ViewModel != null);
            return app;
        }

        // Reinicia o app na mesma pasta, como ao abrir de novo.
        public Task<Aplicativo> Reiniciar() => Iniciar(null, Pasta);

        public T Tela<T>() where T : class, IMvxViewModel => Presenter.Pilha.Select(t => t.ViewModel).OfType<T>().LastOrDefault();

        public async Task<T> Esperar<T>() where T : class, IMvxViewModel
        {
            await Esperar(() => Tela<T>() != null);
            return Tela<T>();
        }

        public async Task Esperar(Func<bool> condicao, int segundos = 10)
        {
            var limite = DateTime.Now.AddSeconds(segundos);
            while (!condicao())
            {
                Assert.True(DateTime.Now < limite, "a tela esperada não apareceu; pilha: " + string.Join(" > ", Presenter.Pilha));
                await Task.Delay(20);
            }
        }

        public SQLiteAsyncConnection Banco => Mvx.Resolve<SQLiteAsyncConnection>();

        private static IEnumerable<MemberInfo> Estaticos(Type tipo) =>
            tipo.GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.CanWrite).Cast<MemberInfo>()
                .Concat(tipo.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => !f.IsLiteral && !f.IsInitOnly));

        private static object Valor(MemberInfo m) => m is PropertyInfo p ? p.GetValue(null) : ((FieldInfo)m).GetValue(null);

        private static void Atribuir(MemberInfo m, object valor)
        {
            if (m is PropertyInfo p)
            {
                p.SetValue(null, valor);
            }
            else
            {
                ((FieldInfo)m).SetValue(null, valor);
            }
        }
    }
}
