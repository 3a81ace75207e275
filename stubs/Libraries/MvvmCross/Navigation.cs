// Stand-in for MvvmCross 6.x (MvvmCross.Navigation, MvvmCross.Views): the navigation service, which builds view models
// through the container, prepares and initializes them and hands them to the view presenter; a default presenter.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Navigation
{
    public interface IMvxNavigateEventArgs
    {
        IMvxViewModel ViewModel { get; }
    }

    public interface IMvxNavigationService
    {
        Task Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel;
        Task Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>;
        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter, TResult>;
        Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default);
        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// None of these methods reads its cancellationToken, so cancelling one has no effect on a
    /// navigation or a close here.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly MvxDefaultViewPresenter _defaultPresenter = new MvxDefaultViewPresenter();

        // The presenter registered in the container, or the default one.
        public IMvxViewPresenter Presenter => Mvx.TryResolve(out IMvxViewPresenter presenter) ? presenter : _defaultPresenter;

        public async Task Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
        {
            var viewModel = Build<TViewModel>();
            await Show(viewModel, presentationBundle);
        }

        public async Task Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
        {
            var viewModel = Build<TViewModel>();
            viewModel.Prepare(param);
            await Show(viewModel, presentationBundle);
        }

        // Completes when the view model is closed: with its result, or default(TResult) when closed without one.
        public async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            var viewModel = Build<TViewModel>();
            var closed = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            viewModel.CloseCompletionSource = closed;
            viewModel.Prepare(param);
            await Show(viewModel, presentationBundle);
            var result = await closed.Task;
            return result is TResult value ? value : default;
        }

        public async Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
        {
            var closed = await Presenter.Close(viewModel);
            (viewModel as IMvxCloseCompletion)?.CloseCompletionSource?.TrySetResult(null);
            return closed;
        }

        public async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default)
        {
            var completion = viewModel.CloseCompletionSource;
            viewModel.CloseCompletionSource = null;
            var closed = await Presenter.Close(viewModel);
            completion?.TrySetResult(result);
            return closed;
        }

        private static TViewModel Build<TViewModel>() where TViewModel : IMvxViewModel
        {
            var viewModel = (TViewModel)Mvx.IoCConstruct(typeof(TViewModel));
            MvxViewModelLoader.RunLifecycle(viewModel, new MvxBundle(), null);
            return viewModel;
        }

        private async Task Show(IMvxViewModel viewModel, IMvxBundle presentationBundle)
        {
            await viewModel.Initialize();
            await Presenter.Show(new MvxViewModelInstanceRequest(viewModel, presentationBundle));
        }
    }
}

namespace MvvmCross.Views
{
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> Close(IMvxViewModel viewModel);
    }

    // Keeps the shown view models as a stack and runs their view lifecycle calls.
    public class MvxDefaultViewPresenter : IMvxViewPresenter
    {
        public List<IMvxViewModel> Shown { get; } = new List<IMvxViewModel>();

        public Task<bool> Show(MvxViewModelRequest request)
        {
            var viewModel = (request as MvxViewModelInstanceRequest)?.ViewModelInstance
                ?? new MvxViewModelLoader().LoadViewModel(request, null);
            if (Shown.Count > 0)
            {
                Shown[Shown.Count - 1].ViewDisappearing();
                Shown[Shown.Count - 1].ViewDisappeared();
            }
            Shown.Add(viewModel);
            viewModel.ViewCreated();
            viewModel.ViewAppearing();
            viewModel.ViewAppeared();
            return Task.FromResult(true);
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            var index = Shown.LastIndexOf(viewModel);
            if (index < 0)
                return Task.FromResult(false);
            Shown.RemoveAt(index);
            viewModel.ViewDisappearing();
            viewModel.ViewDisappeared();
            viewModel.ViewDestroy(true);
            if (index == Shown.Count && Shown.Count > 0)
            {
                Shown[Shown.Count - 1].ViewAppearing();
                Shown[Shown.Count - 1].ViewAppeared();
            }
            return Task.FromResult(true);
        }
    }
}
