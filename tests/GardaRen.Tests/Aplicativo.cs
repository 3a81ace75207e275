using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Widget;
using GardaRen.Core.Helpers;
using GardaRen.Core.Services;
using GardaRen.Core.ViewModels;
using GardaRen.Droid;
using GardaRen.Droid.Activities;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using SQLite;
using Xunit;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: GardaRen.Tests.LinhaPrincipal]

namespace GardaRen.Tests
{
    // Cada teste roda na linha principal de um app novo, como o código do app roda no Android (antes do teste, o
    // contexto que o xunit adota para as continuações do teste).
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class LinhaPrincipalAttribute : BeforeAfterTestAttribute
    {
        /// <summary>
        /// This runs before every test, so no test inherits the previous one's main line or its
        /// pending work.
        /// </summary>
        public override void Before(MethodInfo methodUnderTest) => Aplicativo.NovaLinhaPrincipal();
    }

    // Inicia o app como o host/ faz: a aplicação Android na pasta de dados, a atividade de entrada (Setup, App, AppStart).
    // O banco pode ser preenchido antes, como a sincronização o deixaria.
    public sealed class Aplicativo
    {
        /// <summary>
        /// The snapshot is taken once, at first use of the class, and written back on every start.
        /// Reference values get the same object back, so changes made inside them stay.
        /// </summary>
        private static readonly Dictionary<MemberInfo, object> _globalInicial = Estaticos(typeof(Global)).ToDictionary(m => m, Valor);

        public string Pasta { get; private set; }

        public string CaminhoBanco => Path.Combine(Pasta, "files", "GardaRen.db3");

        public MvxAndroidViewPresenter Presenter => AndroidHost.Presenter;

        public MvxAndroidViewPresenter.Tela Topo => Presenter.Topo;

        // A linha principal do Android (AndroidHost), nova: a do app anterior para, com a sincronização em segundo plano.
        public static void NovaLinhaPrincipal()
        {
            // The context is set for the calling thread first, then the previous app's sync is
            // stopped.
            SynchronizationContext.SetSynchronizationContext(AndroidHost.NovaLinhaPrincipal());
            PararSincronizacao();
        }

        // Não é async: o contexto do app fica valendo para quem chamou, e as continuações do teste rodam nele.
        public static Task<Aplicativo> Iniciar(Func<SQLiteAsyncConnection, Task> dados = null, string pasta = null)
        {
            if (AndroidHost.LinhaPrincipal == null)
            {
                NovaLinhaPrincipal();
            }
            // This must run before Mvx.ClearAll. Afterwards the previous app's task service can no
            // longer be resolved to stop it.
            PararSincronizacao();
            // The context is set before returning, so the caller's awaits resume on the main line.
            SynchronizationContext.SetSynchronizationContext(AndroidHost.LinhaPrincipal);
            return IniciarNoContexto(dados, pasta);
        }

        private static async Task<Aplicativo> IniciarNoContexto(Func<SQLiteAsyncConnection, Task> dados, string pasta)
        {
            // Yield makes the rest run as a post on the main-line context, not on the caller's
            // stack.
            await Task.Yield();
            // A new temporary folder is used unless one is given; Reiniciar passes the old one.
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
                // The data is written before the app starts, so it is already there on its first
                // read.
                await dados(await GardaRen.Core.Database.Database.Abrir(app.CaminhoBanco));
            }
            AndroidHost.Iniciar(app.Pasta, typeof(SplashScreen).Assembly);
            AndroidHost.AbrirLauncher();
            // The wait lasts until the first screen has its view model, 10 seconds at most.
            await app.Esperar(() => app.Topo?.ViewModel != null);
            return app;
        }

        // Reinicia o app na mesma pasta, como ao abrir de novo.
        public Task<Aplicativo> Reiniciar() => Iniciar(null, Pasta);

        /// <summary>
        /// The snapshot's last match is the topmost instance of T, or null when none is on the
        /// stack.
        /// </summary>
        public T Tela<T>() where T : class, IMvxViewModel => Presenter.Pilha.ToArray().Select(t => t.ViewModel).OfType<T>().LastOrDefault();

        public async Task<T> Esperar<T>() where T : class, IMvxViewModel
        {
            await Esperar(() => Tela<T>() != null);
            return Tela<T>();
        }

        // Inicia o app com os dados e entra pela tela de login como a vendedora 1.
        public static async Task<Aplicativo> Entrar(Func<SQLiteAsyncConnection, Task> dados)
        {
            var app = await Iniciar(dados);
            await app.Entrar();
            return app;
        }

        // Usuário, senha e Entrar na tela de login já mostrada; espera a condição dada ou a tela inicial pronta.
        public async Task Entrar(string usuario = "1", string senha = "abc1", Func<bool> ate = null)
        {
            var tela = (Activity)Topo.View;
            // A menu being set is taken as the login screen ready for typing.
            await Esperar(() => tela.Menu != null);
            tela.FindViewById<EditText>(Resource.Id.TbxUsername).Digitar(usuario);
            tela.FindViewById<EditText>(Resource.Id.TbxPassword).Digitar(senha);
            tela.FindViewById<Button>(Resource.Id.BtnLogin).Clicar();
            await Esperar(ate ?? InicioPronto);
        }

        // A tela inicial terminou o Prepare: ele acaba ligando o timer que verifica o vendedor.
        public bool InicioPronto() => Tela<HomeViewModel>() is HomeViewModel home && ((System.Timers.Timer)Campo(home, "_timerVerificaDeslogar")).Enabled;

        // Um campo privado da tela: o sinal de que ela terminou de carregar, quando ela não mostra outro.
        public static object Campo(object tela, string nome)
        {
            var tipo = tela.GetType();
            // Private fields of a base type aren't found through the derived type, so the loop
            // climbs. An unknown name ends in a null type and throws.
            while (tipo.GetField(nome, BindingFlags.NonPublic | BindingFlags.Instance) == null)
            {
                tipo = tipo.BaseType;
            }
            return tipo.GetField(nome, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tela);
        }

        public async Task Esperar(Func<bool> condicao, int segundos = 10)
        {
            var limite = DateTime.Now.AddSeconds(segundos);
            while (!condicao())
            {
                // The condition is checked before the deadline, so one already true never fails.
                // It is polled every 20 ms.
                Assert.True(DateTime.Now < limite, "a tela esperada não apareceu; pilha: " + string.Join(" > ", Presenter.Pilha));
                await Task.Delay(20);
            }
        }

        public SQLiteAsyncConnection Banco => Mvx.Resolve<SQLiteAsyncConnection>();

        private static void PararSincronizacao()
        {
            if (Mvx.TryResolve<ITaskService>(out var tarefa))
            {
                // Nothing is called when no task service is registered yet, as before the first
                // app.
                tarefa.StartTask(0, null, null, null, null, true);
            }
        }

        /// <summary>
        /// Const and readonly members are left out; they can't be written back.
        /// </summary>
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
