// Stand-in for MvvmCross.Platforms.Android.Presenters (MvvmCross 6.2 Android view presenter): plain, no XML is read.
// Shows each view model in the activity, fragment or dialog fragment of the view assemblies that presents it, runs the
// Android lifecycle, and keeps the stack of screens shown (Pilha; event Mostrado).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Presenters
{
    public class MvxAndroidViewPresenter : IMvxViewPresenter
    {
        private readonly List<Type> _views;

        public MvxAndroidViewPresenter(IEnumerable<Assembly> viewAssemblies)
        {
            _views = viewAssemblies.SelectMany(a => a.GetTypes())
                .Where(t => !t.IsAbstract && (typeof(Fragment).IsAssignableFrom(t) || typeof(Activity).IsAssignableFrom(t))).ToList();
        }

        // One shown screen: its view (activity or fragment), its view model, its host activity and that one's title.
        public class Tela
        {
            public object View { get; internal set; }
            public IMvxViewModel ViewModel { get; internal set; }
            public Activity Activity { get; internal set; }
            public string Titulo => Activity?.Title;
            internal MvxFragmentPresentationAttribute Apresentacao { get; set; }

            public override string ToString() => $"{View.GetType().Name} ({ViewModel?.GetType().Name}) \"{Titulo}\"";
        }

        // Copy-on-write: a reader on another thread never sees the stack change under it.
        public List<Tela> Pilha { get; private set; } = new List<Tela>();

        private T Mudar<T>(Func<List<Tela>, T> mudanca)
        {
            lock (_views)
            {
                var nova = new List<Tela>(Pilha);
                var resultado = mudanca(nova);
                Pilha = nova;
                return resultado;
            }
        }
        public Tela Topo => Pilha.LastOrDefault();

        public event EventHandler<Tela> Mostrado;

        public Task<bool> Show(MvxViewModelRequest request)
        {
            var viewModel = (request as MvxViewModelInstanceRequest)?.ViewModelInstance ?? new MvxViewModelLoader().LoadViewModel(request, null);
            var tipo = ViewDe(viewModel.GetType());
            if (typeof(Activity).IsAssignableFrom(tipo))
            {
                AbrirActivity(tipo, viewModel, null);
            }
            else
            {
                MostrarFragment(tipo, viewModel);
            }
            return Task.FromResult(true);
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            var tela = Pilha.LastOrDefault(t => t.ViewModel == viewModel && viewModel != null);
            if (tela?.View is Activity activity)
            {
                Fechar(activity);
            }
            else if (tela != null)
            {
                FecharFragment(tela);
            }
            return Task.FromResult(tela != null);
        }

        // The view whose generic view model type matches, or else by name: FooViewModel → FooFragment / FooActivity / FooView.
        private Type ViewDe(Type viewModelType)
        {
            return _views.FirstOrDefault(t => ViewModelDe(t) == viewModelType)
                ?? _views.FirstOrDefault(t => new[] { "Fragment", "Activity", "View" }.Any(s => t.Name == viewModelType.Name.Replace("ViewModel", s)))
                ?? throw new InvalidOperationException($"Nenhuma view apresenta o view model {viewModelType.FullName}.");
        }

        private static Type ViewModelDe(Type view)
        {
            for (var t = view; t != null; t = t.BaseType)
            {
                var argumentos = t.IsGenericType ? t.GetGenericArguments() : new Type[0];
                if (argumentos.Length == 1 && typeof(IMvxViewModel).IsAssignableFrom(argumentos[0]))
                {
                    return argumentos[0];
                }
            }
            return null;
        }

        internal Activity AbrirActivity(Type tipo, IMvxViewModel viewModel, Intent intent)
        {
            var anterior = (Activity)Pilha.LastOrDefault(t => t.View is Activity)?.View;
            // Here the activity is made directly and its lifecycle starts at once. On Android the
            // system makes an activity itself, later, from the Intent given to StartActivity.
            var activity = (Activity)Activator.CreateInstance(tipo);
            activity.Intent = intent;
            if (activity is IVistaMvx vista)
            {
                vista.ViewModel = viewModel;
            }
            if (anterior != null)
            {
                anterior.Coberta = true;
                if (anterior.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    Fechar(anterior, false);
                }
                anterior.Pausar();
            }
            var tela = new Tela { View = activity, ViewModel = viewModel, Activity = activity };
            Mudar(p => { p.Add(tela); return 0; });
            activity.Criar(null);
            Anuncia(tela);
            return activity;
        }

        private void MostrarFragment(Type tipo, IMvxViewModel viewModel)
        {
            var apresentacao = tipo.GetCustomAttributes<MvxFragmentPresentationAttribute>().FirstOrDefault() ?? new MvxFragmentPresentationAttribute();
            var host = Host(apresentacao.ActivityHostViewModelType);
            var fragmento = (Fragment)Activator.CreateInstance(tipo);
            ((IVistaMvx)fragmento).ViewModel = viewModel;
            var tela = new Tela { View = fragmento, ViewModel = viewModel, Activity = host, Apresentacao = apresentacao };
            if (fragmento is DialogFragment dialogo)
            {
                dialogo.Cancelable = (apresentacao as MvxDialogFragmentPresentationAttribute)?.Cancelable ?? true;
                Mudar(p => { p.Add(tela); return 0; });
                dialogo.Show(host.SupportFragmentManager, tipo.Name);
            }
            else
            {
                // Replaces what the container held: kept below when added to the back stack, gone otherwise.
                foreach (var antiga in NoContainer(host, apresentacao.FragmentContentId))
                {
                    if (apresentacao.AddToBackStack)
                    {
                        ((Fragment)antiga.View).Ocultar();
                    }
                    else
                    {
                        Mudar(p => p.Remove(antiga));
                        ((Fragment)antiga.View).Destruir();
                    }
                }
                // A dialog shown stays on top until it closes.
                Mudar(p => { p.Insert(p.FindLastIndex(t => !(t.View is DialogFragment)) + 1, tela); return 0; });
                fragmento.Criar(host.SupportFragmentManager, host.FindViewById<ViewGroup>(apresentacao.FragmentContentId));
            }
            Anuncia(tela);
        }

        private void Anuncia(Tela tela)
        {
            if (Pilha.Contains(tela))
            {
                Mostrado?.Invoke(this, tela);
            }
        }

        // The host activity of that view model: the one shown, or, as MvvmCross does, a new one shown first.
        private FragmentActivity Host(Type hostViewModelType)
        {
            FragmentActivity Achada() => (FragmentActivity)Pilha.LastOrDefault(t => t.View is FragmentActivity
                && (hostViewModelType == null || t.ViewModel?.GetType() == hostViewModelType))?.View;

            if (Achada() == null && hostViewModelType != null)
            {
                Show(new MvxViewModelRequest(hostViewModelType));
            }
            return Achada() ?? throw new InvalidOperationException("Nenhuma activity aberta para hospedar o fragment.");
        }

        private List<Tela> NoContainer(Activity host, int containerId) => Pilha.Where(t => t.Activity == host && t.View is Fragment
            && !(t.View is DialogFragment) && t.Apresentacao.FragmentContentId == containerId).ToList();

        private void FecharFragment(Tela tela)
        {
            Mudar(p => p.Remove(tela));
            ((Fragment)tela.View).Destruir();
            var anterior = (Fragment)NoContainer(tela.Activity, tela.Apresentacao.FragmentContentId).LastOrDefault()?.View;
            if (anterior != null && anterior.View == null && !(tela.View is DialogFragment))
            {
                anterior.Exibir(tela.Activity.FindViewById<ViewGroup>(tela.Apresentacao.FragmentContentId));
            }
        }

        // Finishes the activity: its fragments and dialogs go with it; the one below comes back.
        internal void Fechar(Activity activity, bool retomarAnterior = true)
        {
            if (Mudar(p => p.RemoveAll(t => t.Activity == activity)) > 0)
            {
                activity.Destruir();
                if (retomarAnterior)
                {
                    ((Activity)Pilha.LastOrDefault(t => t.View is Activity)?.View)?.Retomar();
                }
            }
        }

        // The back key: a dialog gets it first; then the top activity (by default it pops a back-stack fragment or finishes).
        internal void Voltar()
        {
            if (Topo?.View is DialogFragment dialogo)
            {
                dialogo.Dialog.Voltar();
            }
            else
            {
                ((Activity)Pilha.LastOrDefault(t => t.View is Activity)?.View)?.OnBackPressed();
            }
        }

        internal bool VoltarFragment(FragmentActivity activity)
        {
            var topo = Pilha.LastOrDefault(t => t.Activity == activity && t.View is Fragment);
            if (topo?.Apresentacao.AddToBackStack == true)
            {
                FecharFragment(topo);
                return true;
            }
            return false;
        }
    }
}
