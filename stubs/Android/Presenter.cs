// Stand-in for MvvmCross.Platforms.Android.Presenters (MvvmCross 6.2 Android view presenter): plain, no XML is read.
// Shows each view model in the activity, fragment or dialog fragment of the view assemblies that presents it, runs the
// Android lifecycle, and keeps the stack of screens shown.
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

        // One shown screen: its view (activity or fragment), view model, and the activity's title.
        public class Tela
        {
            public object View { get; internal set; }
            public IMvxViewModel ViewModel { get; internal set; }
            public FragmentActivity Activity { get; internal set; }
            public MvxFragmentPresentationAttribute Apresentacao { get; internal set; }
            public string Titulo => Activity?.Title;

            public override string ToString() => $"{View.GetType().Name} ({ViewModel?.GetType().Name}) \"{Titulo}\"";
        }

        public List<Tela> Pilha { get; } = new List<Tela>();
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
            var tela = Pilha.LastOrDefault(t => t.ViewModel == viewModel);
            if (tela == null)
            {
                return Task.FromResult(false);
            }
            if (tela.View is Activity activity)
            {
                Fechar(activity);
            }
            else
            {
                FecharFragment(tela);
            }
            return Task.FromResult(true);
        }

        public bool Mostra(IMvxViewModel viewModel) => Pilha.Any(t => t.ViewModel == viewModel);

        // The view whose generic view model type (or, failing that, whose name: FooViewModel → FooFragment/FooActivity/FooView) matches.
        private Type ViewDe(Type viewModelType)
        {
            var tipo = _views.FirstOrDefault(t => ViewModelDe(t) == viewModelType)
                ?? _views.FirstOrDefault(t => new[] { "Fragment", "Activity", "View" }.Any(s => t.Name == viewModelType.Name.Replace("ViewModel", s)));
            return tipo ?? throw new InvalidOperationException($"Nenhuma view apresenta o view model {viewModelType.FullName}.");
        }

        private static Type ViewModelDe(Type view)
        {
            for (var t = view; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericArguments().Length == 1 && typeof(IMvxViewModel).IsAssignableFrom(t.GetGenericArguments()[0]))
                {
                    return t.GetGenericArguments()[0];
                }
            }
            return null;
        }

        internal Activity AbrirActivity(Type tipo, IMvxViewModel viewModel, Intent intent)
        {
            var anterior = (Activity)Pilha.LastOrDefault(t => t.View is Activity)?.View;
            if (anterior != null)
            {
                if (anterior.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    Fechar(anterior, false);
                }
                else
                {
                    anterior.Pausar();
                }
            }
            var activity = (Activity)Activator.CreateInstance(tipo);
            activity.Intent = intent;
            if (activity is IVistaMvx vista)
            {
                vista.ViewModel = viewModel;
            }
            var tela = new Tela { View = activity, ViewModel = viewModel, Activity = activity as FragmentActivity };
            Pilha.Add(tela);
            activity.Criar(null);
            if (Pilha.Contains(tela))
            {
                Mostrado?.Invoke(this, tela);
            }
            return activity;
        }

        private void MostrarFragment(Type tipo, IMvxViewModel viewModel)
        {
            var apresentacao = tipo.GetCustomAttributes<MvxFragmentPresentationAttribute>().FirstOrDefault() ?? new MvxFragmentPresentationAttribute();
            var host = Host(apresentacao.ActivityHostViewModelType);
            var fragmento = (Fragment)Activator.CreateInstance(tipo);
            ((IVistaMvx)fragmento).ViewModel = viewModel;
            var tela = new Tela { View = fragmento, ViewModel = viewModel, Activity = host, Apresentacao = apresentacao };
            if (apresentacao is MvxDialogFragmentPresentationAttribute dialogo)
            {
                var dialogFragment = (DialogFragment)fragmento;
                dialogFragment.Cancelable = dialogo.Cancelable;
                Pilha.Add(tela);
                dialogFragment.Show(host.SupportFragmentManager, tipo.Name);
            }
            else
            {
                var container = host.FindViewById<ViewGroup>(apresentacao.FragmentContentId);
                foreach (var antiga in NoContainer(host, apresentacao.FragmentContentId).ToList())
                {
                    if (apresentacao.AddToBackStack)
                    {
                        ((Fragment)antiga.View).Ocultar();
                    }
                    else
                    {
                        ((Fragment)antiga.View).Destruir();
                        Pilha.Remove(antiga);
                    }
                }
                Pilha.Add(tela);
                fragmento.Criar(host.SupportFragmentManager, container);
            }
            if (Pilha.Contains(tela))
            {
                Mostrado?.Invoke(this, tela);
            }
        }

        // The host activity of that view model: the one shown, or, as MvvmCross does, a new one shown first.
        private FragmentActivity Host(Type hostViewModelType)
        {
            var tela = Pilha.LastOrDefault(t => t.View is FragmentActivity && (hostViewModelType == null || t.ViewModel?.GetType() == hostViewModelType));
            if (tela != null)
            {
                return tela.Activity;
            }
            if (hostViewModelType == null)
            {
                throw new InvalidOperationException("Nenhuma activity aberta para hospedar o fragment.");
            }
            Show(new MvxViewModelRequest(hostViewModelType));
            return Pilha.Last(t => t.View is FragmentActivity && t.ViewModel?.GetType() == hostViewModelType).Activity;
        }

        private IEnumerable<Tela> NoContainer(FragmentActivity host, int containerId) =>
            Pilha.Where(t => t.Activity == host && t.View is Fragment f && !(f is DialogFragment) && t.Apresentacao?.FragmentContentId == containerId);

        private void FecharFragment(Tela tela)
        {
            var fragmento = (Fragment)tela.View;
            Pilha.Remove(tela);
            fragmento.Destruir();
            var anterior = NoContainer(tela.Activity, tela.Apresentacao.FragmentContentId).LastOrDefault();
            if (anterior != null && !(fragmento is DialogFragment) && ((Fragment)anterior.View).View == null)
            {
                ((Fragment)anterior.View).Reexibir(tela.Activity.FindViewById<ViewGroup>(tela.Apresentacao.FragmentContentId));
            }
        }

        // Finishes the activity: its fragments and dialogs go with it; the one below comes back.
        internal void Fechar(Activity activity, bool retomarAnterior = true)
        {
            var tela = Pilha.LastOrDefault(t => t.View == activity);
            if (tela == null)
            {
                return;
            }
            Pilha.RemoveAll(t => t.Activity == activity && t != tela);
            Pilha.Remove(tela);
            activity.Pausar();
            activity.Destruir();
            var abaixo = Pilha.LastOrDefault(t => t.View is Activity);
            if (retomarAnterior && abaixo != null)
            {
                ((Activity)abaixo.View).Retomar();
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
            if (topo?.Apresentacao?.AddToBackStack != true || Pilha.Last(t => t.View is Activity).View != activity)
            {
                return false;
            }
            FecharFragment(topo);
            return true;
        }
    }
}
