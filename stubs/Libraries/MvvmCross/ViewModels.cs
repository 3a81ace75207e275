// Stand-in for MvvmCross 6.x (MvvmCross.ViewModels, MvvmCross.Base): property-change base, view models with their
// lifecycle, application / app start, bundles, requests and the view model loader.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Navigation;

namespace MvvmCross.Base
{
    public abstract class MvxMainThreadDispatchingObject
    {
        // There is one thread here: the action runs inline.
        protected void InvokeOnMainThread(Action action, bool maskExceptions = true)
        {
            try
            {
                action();
            }
            catch (Exception ex) when (maskExceptions)
            {
                Console.Error.WriteLine("InvokeOnMainThread: " + ex);
            }
        }
    }

    public interface IMvxJsonConverter
    {
        T DeserializeObject<T>(string inputText);
        object DeserializeObject(Type type, string inputText);
        string SerializeObject(object toSerialise);
    }
}

namespace MvvmCross.ViewModels
{
    public interface IMvxNotifyPropertyChanged : INotifyPropertyChanged
    {
    }

    public abstract class MvxNotifyPropertyChanged : MvxMainThreadDispatchingObject, IMvxNotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body as MemberExpression ?? (property.Body as UnaryExpression)?.Operand as MemberExpression;
            return RaisePropertyChanged(body.Member.Name);
        }

        public virtual Task RaisePropertyChanged([CallerMemberName] string whichProperty = "")
        {
            return RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));
        }

        public virtual Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            // Handlers run synchronously on the calling thread here, unlike MvvmCross, which by
            // default marshals property-change notifications to the main thread.
            PropertyChanged?.Invoke(this, changedArgs);
            return Task.CompletedTask;
        }

        public virtual Task RaiseAllPropertiesChanged()
        {
            return RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }

    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        public MvxObservableCollection()
        {
        }

        public MvxObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        // Adds all items, then tells the listeners once.
        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items.ToList())
                Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle(IDictionary<string, string> data = null)
        {
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }
    }

    public interface IMvxViewModel : INotifyPropertyChanged
    {
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
        void Init(IMvxBundle parameters);
        void ReloadState(IMvxBundle state);
        void SaveState(IMvxBundle state);
        void Start();
        void Prepare();
        Task Initialize();
    }

    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public interface IMvxViewModelResult<TResult> : IMvxViewModel
    {
        TaskCompletionSource<object> CloseCompletionSource { get; set; }
    }

    public interface IMvxViewModel<TParameter, TResult> : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
    {
    }

    internal interface IMvxCloseCompletion
    {
        TaskCompletionSource<object> CloseCompletionSource { get; set; }
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewCreated() { }
        public virtual void ViewAppearing() { }
        public virtual void ViewAppeared() { }
        public virtual void ViewDisappearing() { }
        public virtual void ViewDisappeared() { }
        public virtual void ViewDestroy(bool viewFinishing = true) { }

        public void Init(IMvxBundle parameters) => InitFromBundle(parameters);
        public void ReloadState(IMvxBundle state) => ReloadFromBundle(state);
        public void SaveState(IMvxBundle state) => SaveStateToBundle(state);

        protected virtual void InitFromBundle(IMvxBundle parameters) { }
        protected virtual void ReloadFromBundle(IMvxBundle state) { }
        protected virtual void SaveStateToBundle(IMvxBundle bundle) { }

        public virtual void Start() { }
        public virtual void Prepare() { }
        public virtual Task Initialize() => Task.CompletedTask;
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModelResult<TResult> : MvxViewModel, IMvxViewModelResult<TResult>, IMvxCloseCompletion
    {
        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        // A result view model whose view goes away without a result answers its caller with default(TResult).
        public override void ViewDestroy(bool viewFinishing = true)
        {
            // MvvmCross instead cancels the completion source here when it is not yet done, so an
            // awaiting result navigation there ends with a TaskCanceledException rather than
            // default(TResult).
            if (viewFinishing)
                CloseCompletionSource?.TrySetResult(null);
            base.ViewDestroy(viewFinishing);
        }
    }

    public abstract class MvxViewModel<TParameter, TResult> : MvxViewModelResult<TResult>, IMvxViewModel<TParameter, TResult>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType, IMvxBundle parameterBundle = null, IMvxBundle presentationBundle = null)
        {
            ViewModelType = viewModelType;
            ParameterValues = parameterBundle?.Data ?? new Dictionary<string, string>();
            PresentationValues = presentationBundle?.Data ?? new Dictionary<string, string>();
        }

        public Type ViewModelType { get; set; }
        public IDictionary<string, string> ParameterValues { get; set; }
        public IDictionary<string, string> PresentationValues { get; set; }
    }

    public class MvxViewModelRequest<TViewModel> : MvxViewModelRequest where TViewModel : IMvxViewModel
    {
        public MvxViewModelRequest(IMvxBundle parameterBundle = null, IMvxBundle presentationBundle = null)
            : base(typeof(TViewModel), parameterBundle, presentationBundle)
        {
        }

        public static MvxViewModelRequest GetDefaultRequest() => new MvxViewModelRequest<TViewModel>();
    }

    public class MvxViewModelInstanceRequest : MvxViewModelRequest
    {
        public MvxViewModelInstanceRequest(IMvxViewModel viewModelInstance, IMvxBundle presentationBundle = null)
            : base(viewModelInstance.GetType(), null, presentationBundle)
        {
            ViewModelInstance = viewModelInstance;
        }

        public IMvxViewModel ViewModelInstance { get; set; }
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null);
    }

    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        // Builds (or takes) the view model and runs its lifecycle up to Initialize, which is not awaited here.
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null)
        {
            var viewModel = (request as MvxViewModelInstanceRequest)?.ViewModelInstance ?? (IMvxViewModel)Mvx.IoCConstruct(request.ViewModelType);
            RunLifecycle(viewModel, new MvxBundle(request.ParameterValues), savedState);
            viewModel.Initialize();
            return viewModel;
        }

        internal static void RunLifecycle(IMvxViewModel viewModel, IMvxBundle parameters, IMvxBundle savedState)
        {
            // Init and ReloadState reach only the InitFromBundle and ReloadFromBundle overrides
            // here, while the MvvmCross loader also finds the view model's public methods named
            // Init and ReloadState by reflection and calls them with the bundle's values.
            viewModel.Init(parameters);
            if (savedState != null)
                viewModel.ReloadState(savedState);
            viewModel.Start();
            viewModel.Prepare();
        }
    }

    public interface IMvxApplication
    {
        void Initialize();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        // The app assembly's concrete classes that have a public constructor.
        protected IEnumerable<Type> CreatableTypes()
        {
            Type[] types;
            try
            {
                types = GetType().Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t => t.IsClass && t.IsVisible && !t.IsAbstract && !t.IsGenericTypeDefinition
                && t.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Any());
        }

        protected void RegisterCustomAppStart<TMvxAppStart>() where TMvxAppStart : class, IMvxAppStart
        {
            Mvx.LazyConstructAndRegisterSingleton<IMvxAppStart, TMvxAppStart>();
        }
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        protected IMvxApplication Application { get; }
        protected IMvxNavigationService NavigationService { get; }

        public void Start(object hint = null)
        {
            NavigateToFirstViewModel(hint);
        }

        protected abstract void NavigateToFirstViewModel(object hint = null);
    }
}
