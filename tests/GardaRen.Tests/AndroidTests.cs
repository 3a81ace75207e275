/*
 * Drives every concrete fragment and activity in the Android assembly through the real navigation
 * service and checks that each one is shown with its view model, then checks an input mask on a
 * text field. ViewModelDe maps a view type to its view model, ParametroDe finds the parameter and
 * result types that view model declares, Preenchido builds a parameter with nested model objects,
 * and Abrir calls the matching generic Navigate overload through reflection. Pages that exist only
 * inside a pager go through AbrirPagina instead. Failures are collected per screen, so a single
 * run reports every screen that did not open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Support.V4.App;
using Android.Widget;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using GardaRen.Droid;
using GardaRen.Droid.Fragments;
using MvvmCross;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xunit;

namespace GardaRen.Tests
{
    public class AndroidTests
    {
        // O view model da tela: o do tipo genérico, ou pelo nome (FooFragment → FooViewModel), como o presenter procura.
        private static Type ViewModelDe(Type view)
        {
            // The name lookup replaces every "Fragment" in the view's name and searches only the
            // Core assembly, so FooFragment gives FooViewModel and a name with no match gives
            // null.
            var porNome = typeof(HomeViewModel).Assembly.GetTypes().FirstOrDefault(t => t.Name == view.Name.Replace("Fragment", "ViewModel"));
            // Walks from the view up its base types, and the first generic type whose single
            // argument is an IMvxViewModel wins over the name match.
            for (var t = view; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericArguments().Length == 1 && typeof(IMvxViewModel).IsAssignableFrom(t.GetGenericArguments()[0]))
                {
                    return t.GetGenericArguments()[0];
                }
            }
            return porNome;
        }

        // Os tipos de IMvxViewModel<TParameter> ou IMvxViewModel<TParameter, TResult> que a tela implementa.
        private static Type[] ParametroDe(Type viewModel) => viewModel.GetInterfaces().Where(i => i.Name.StartsWith("IMvxViewModel`"))
            .Select(i => i.GetGenericArguments()).OrderByDescending(a => a.Length).FirstOrDefault() ?? new Type[0];

        // Um parâmetro novo com os objetos do modelo que ele aponta também novos, como uma tela os passa adiante.
        private static object Preenchido(Type tipo, int nivel)
        {
            // Needs a public parameterless constructor, or Activator throws; the exception then
            // surfaces as a failure for that screen.
            var objeto = Activator.CreateInstance(tipo);
            // Only read-write, non-indexed properties are considered.
            foreach (var p in tipo.GetProperties().Where(p => p.CanWrite && p.CanRead && p.GetIndexParameters().Length == 0))
            {
                // Fills only classes from GardaRen.Core namespaces that have a parameterless
                // constructor and are still null, so values set by constructors are kept and
                // strings are left alone; with nivel < 2, the root (0) and a child (1) get their
                // properties filled, while a grandchild (2) is created but left as its constructor
                // made it.
                if (nivel < 2 && p.PropertyType.IsClass && p.PropertyType.Namespace?.StartsWith("GardaRen.Core") == true
                    && p.PropertyType.GetConstructor(Type.EmptyTypes) != null && p.GetValue(objeto) == null)
                {
                    p.SetValue(objeto, Preenchido(p.PropertyType, nivel + 1));
                }
            }
            return objeto;
        }

        // Navega como o app navega: com o parâmetro que a tela recebe (um novo, ou o dado aqui quando ela precisa de um).
        private static Task Abrir(Type viewModel, Dictionary<Type, object> parametros)
        {
            var navegacao = Mvx.Resolve<IMvxNavigationService>();
            var tipos = ParametroDe(viewModel);
            // The overload is picked by generic arity: no parameter gives Navigate<TViewModel>
            // (1), a parameter gives 2, and a parameter plus a result gives 3; the first method
            // with that name and arity is used.
            var metodo = typeof(IMvxNavigationService).GetMethods().First(m => m.Name == "Navigate" && m.GetGenericArguments().Length == tipos.Length + 1);
            var argumentos = new List<object>();
            if (tipos.Length > 0)
            {
                // Only tipos[0], the parameter, becomes an argument; a result type adds no
                // argument.
                argumentos.Add(parametros.TryGetValue(viewModel, out var p) ? p : Preenchido(tipos[0], 0));
            }
            // Reflection cannot omit optional parameters, so the argument after the parameter is
            // passed as null and the last one as a default CancellationToken.
            argumentos.Add(null);
            argumentos.Add(default(System.Threading.CancellationToken));
            // Type arguments are the view model followed by the parameter and result types,
            // matching the arity chosen above.
            return (Task)metodo.MakeGenericMethod(new[] { viewModel }.Concat(tipos).ToArray()).Invoke(navegacao, argumentos.ToArray());
        }

        private static async Task AbrirPagina(Aplicativo app, Type pager, Func<IMvxViewModel, IMvxViewModel> pagina, Dictionary<Type, object> parametros)
        {
            // The navigation task is discarded, not awaited; the pager's appearance on the
            // presenter stack is polled for instead.
            _ = Abrir(pager, parametros);
            await app.Esperar(() => app.Presenter.Pilha.Any(t => t.ViewModel?.GetType() == pager));
            // Shows the page view model that the newest pager on the stack already built, through
            // MvxViewModelInstanceRequest, so the page is not created again.
            await app.Presenter.Show(new MvxViewModelInstanceRequest(pagina(app.Presenter.Pilha.Last(t => t.ViewModel?.GetType() == pager).ViewModel)));
        }

        [Fact]
        public async Task CadaTelaDoAndroidAbreComSeuViewModel()
        {
            // The seeded client and product give screens that load people or products some data to
            // show.
            var app = await Aplicativo.Entrar(async db =>
            {
                await ShellTests.Cadastro()(db);
                await db.InsertAsync(new Pessoa { Nome = "Mercado", Cliente = true });
                await db.InsertAsync(new Produto { CdProdutoExterno = 1, Descricao = "Arroz" });
            });
            // Fragments come before activities, because false sorts before true, and each group is
            // ordered by name.
            var telas = typeof(Resource).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && (typeof(Fragment).IsAssignableFrom(t) || typeof(Activity).IsAssignableFrom(t)))
                .OrderBy(t => typeof(Activity).IsAssignableFrom(t)).ThenBy(t => t.Name).ToList();
            // SplashScreen must be the only screen without a view model; a new screen that has
            // none fails here.
            Assert.Equal(new[] { "SplashScreen" }, telas.Where(t => ViewModelDe(t) == null).Select(t => t.Name));
            // These two view models receive the given parameters; every other screen gets a new
            // one from Preenchido.
            var parametros = new Dictionary<Type, object>
            {
                [typeof(UltimasVendasViewModel)] = new RelatorioProdutoPedido { CdPessoa = 1, CdProduto = 1 },
                [typeof(PedidoInternoPagerViewModel)] = new Pedido(),
            };
            // Páginas que o pager constrói e inicia (Inicio): abertas com o view model que o pager preparou.
            var paginas = new Dictionary<Type, (Type Pager, Func<IMvxViewModel, IMvxViewModel> Pagina)>
            {
                [typeof(PedidoNfeViewModel)] = (typeof(PedidoPagerNfeViewModel), p => ((PedidoPagerNfeViewModel)p).First),
                [typeof(UltimoPedidoViewModel)] = (typeof(PedidoPagerViewModel), p => ((PedidoPagerViewModel)p).Third),
            };
            var falhas = new List<string>();
            // Uma tela que fecha sozinha logo (o pagamento POS sem POS no ar) conta como aberta.
            var mostradas = new HashSet<Type>();
            // Records every view type the presenter reports as shown, so a screen that closes
            // itself quickly still counts.
            app.Presenter.Mostrado += (s, t) => mostradas.Add(t.View.GetType());
            foreach (var tela in telas.Where(t => ViewModelDe(t) != null))
            {
                try
                {
                    var abrindo = paginas.TryGetValue(ViewModelDe(tela), out var pagina)
                        ? AbrirPagina(app, pagina.Pager, pagina.Pagina, parametros) : Abrir(ViewModelDe(tela), parametros);
                    // Waits up to 3 seconds for a fault or for the screen to be shown; a timeout
                    // makes Esperar's assertion throw, and the catch records it.
                    await app.Esperar(() => abrindo.IsFaulted || mostradas.Contains(tela), 3);
                    // Rethrows the navigation fault, if any, into the catch.
                    await (abrindo.IsFaulted ? abrindo : Task.CompletedTask);
                }
                catch (Exception e)
                {
                    // Reflection's Invoke wraps exceptions, so the inner exception's message and
                    // the first line of its stack trace are recorded when there is one.
                    falhas.Add(tela.Name + ": " + (e.InnerException ?? e).Message + " " + (e.InnerException ?? e).StackTrace?.Split('\n').FirstOrDefault());
                }
            }
            Assert.True(falhas.Count == 0, string.Join("\n", falhas));
        }

        [Fact]
        public void MascaraFormataAoDigitar()
        {
            // The field is created with a null context.
            var campo = new EditText(null);
            campo.AddTextChangedListener(new Mask(campo, "##/##"));
            // Typing "0125" into the mask "##/##" inserts the slash after the second digit.
            campo.Digitar("0125");
            Assert.Equal("01/25", campo.Text);
        }
    }
}
