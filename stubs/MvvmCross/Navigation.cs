// Stands for MvvmCross's navigation service (IMvxNavigationService, MvxNavigationService, URL routes through
// IMvxNavigationFacade and [assembly: MvxNavigation]) and the view presenter it drives (IMvxViewPresenter).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Navigation.EventArguments
{
    /// <summary>Details of a navigation handed to the loader; this code always passes none.</summary>
    public interface IMvxNavigateEventArgs
    {
    }
}

namespace MvvmCross.Views
{
    /// <summary>
    /// Shows and closes screens; registered in the container by the host. Show receives an
    /// MvxViewModelInstanceRequest whose view model is already prepared and initialised. The presenter drives
    /// the view lifecycle (ViewAppearing, ... ViewDestroy(true) when a screen goes away for good).
    /// </summary>
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }
}

namespace MvvmCross.Navigation
{
    /// <summary>Turns a matched URL (its named regex groups in currentParameters) into a request, or null.</summary>
    public interface IMvxNavigationFacade
    {
        Task<MvxViewModelRequest> BuildViewModelRequest(string url, IDictionary<string, string> currentParameters);
    }

    /// <summary>Routes URLs matching UriRegex (case-insensitive) to the facade type.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class MvxNavigationAttribute : Attribute
    {
        public MvxNavigationAttribute(Type viewModelOrFacade, string uriRegex)
        {
            ViewModelOrFacade = viewModelOrFacade;
            UriRegex = uriRegex;
        }

        public Type ViewModelOrFacade { get; }
        public string UriRegex { get; }
    }

    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel;
        Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>;
        Task<TResult> Navigate<TViewModel, TResult>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModelResult<TResult>;
        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>;
        Task<bool> Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<bool> Navigate<TParameter>(Type viewModelType, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<bool> Navigate(IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<bool> Navigate(MvxViewModelRequest request, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<bool> Navigate(string url, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<bool> CanNavigate(string url);
        Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default);
        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default);
        Task<bool> ChangePresentation(MvxPresentationHint hint, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Builds view models through the loader, awaits their Initialize, then hands them to the registered
    /// IMvxViewPresenter. A result navigation waits until the view model is closed: with Close(vm, result) it
    /// returns the result; closed any other way (Close(vm), ViewDestroy(true), a cancelled source) it returns
    /// default.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        static readonly ConcurrentDictionary<IMvxViewModel, TaskCompletionSource<object>> Pending =
            new(ReferenceEqualityComparer.Instance);
        static int _pendingResults;

        /// <summary>Screens still starting (Initialize), and whether they closed themselves meanwhile.</summary>
        static readonly ConcurrentDictionary<IMvxViewModel, bool> Starting = new(ReferenceEqualityComparer.Instance);

        readonly IMvxViewModelLoader _viewModelLoader;

        public MvxNavigationService(IMvxViewModelLoader viewModelLoader)
        {
            _viewModelLoader = viewModelLoader;
        }

        /// <summary>How many navigations are now waiting for a screen to give back its result.</summary>
        public static int PendingResults => Volatile.Read(ref _pendingResults);

        static IMvxViewPresenter Presenter => Mvx.IoCProvider.Resolve<IMvxViewPresenter>();

        public Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
            => Navigate(typeof(TViewModel), presentationBundle, cancellationToken);

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
            => Navigate(typeof(TViewModel), param, presentationBundle, cancellationToken);

        public Task<TResult> Navigate<TViewModel, TResult>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModelResult<TResult>
            => ShowForResult<TResult>((IMvxViewModelResult<TResult>)Load(typeof(TViewModel)), cancellationToken);

        public Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
            => ShowForResult<TResult>((IMvxViewModelResult<TResult>)Load(typeof(TViewModel), param), cancellationToken);

        public Task<bool> Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            => Show(_viewModelLoader.LoadViewModel(new MvxViewModelRequest(viewModelType), null));

        public Task<bool> Navigate<TParameter>(Type viewModelType, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            => Show(Load(viewModelType, param));

        public Task<bool> Navigate(IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            => Show(viewModel);

        public Task<bool> Navigate(MvxViewModelRequest request, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            => Show(_viewModelLoader.LoadViewModel(request, null));

        /// <summary>False when no route matches the URL or its facade gives no request.</summary>
        public async Task<bool> Navigate(string url, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            var request = await BuildRequest(url);
            return request != null && await Navigate(request, presentationBundle, cancellationToken);
        }

        public Task<bool> CanNavigate(string url) => Task.FromResult(Routes().Any(r => Regex.IsMatch(url, r.UriRegex, RegexOptions.IgnoreCase)));

        /// <summary>Closes the screen; a navigation awaiting its result gets default.</summary>
        public async Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
        {
            Starting.TryUpdate(viewModel, true, false);
            var closed = await Presenter.Close(viewModel);
            CompleteWithDefault(viewModel);
            return closed;
        }

        /// <summary>Closes the screen, then gives result to the navigation awaiting it.</summary>
        public async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default)
        {
            Pending.TryRemove(viewModel, out var source);
            source ??= viewModel.CloseCompletionSource;
            // Detached first, so the view model's own ViewDestroy cannot cancel it while the screen closes.
            viewModel.CloseCompletionSource = null;
            var closed = await Presenter.Close(viewModel);
            source?.TrySetResult(result);
            return closed;
        }

        public Task<bool> ChangePresentation(MvxPresentationHint hint, CancellationToken cancellationToken = default)
            => Presenter.ChangePresentation(hint);

        /// <summary>Ends a pending result navigation for viewModel with default (called from Close and ViewDestroy).</summary>
        internal static void CompleteWithDefault(IMvxViewModel viewModel)
        {
            if (Pending.TryRemove(viewModel, out var source)) source.TrySetResult(null);
        }

        IMvxViewModel Load(Type viewModelType) => _viewModelLoader.LoadViewModel(new MvxViewModelRequest(viewModelType), null);

        IMvxViewModel Load<TParameter>(Type viewModelType, TParameter param) =>
            _viewModelLoader.LoadViewModel(new MvxViewModelRequest(viewModelType), param, null);

        /// <summary>
        /// Shows the screen once it has started. A screen that closed itself while starting is not
        /// shown, as MvvmCross, which shows it first, would have closed it again.
        /// </summary>
        static async Task<bool> Show(IMvxViewModel viewModel)
        {
            Starting[viewModel] = false;
            await viewModel.Initialize();
            if (Starting.TryRemove(viewModel, out var closed) && closed)
            {
                return false;
            }
            return await Presenter.Show(new MvxViewModelInstanceRequest(viewModel));
        }

        async Task<TResult> ShowForResult<TResult>(IMvxViewModelResult<TResult> viewModel, CancellationToken cancellationToken)
        {
            var source = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            viewModel.CloseCompletionSource = source;
            Pending[viewModel] = source;
            var waiting = false;
            try
            {
                using (cancellationToken.Register(() => source.TrySetCanceled()))
                {
                    await Show(viewModel);
                    waiting = true;
                    Interlocked.Increment(ref _pendingResults);
                    return await source.Task is TResult result ? result : default;
                }
            }
            catch (OperationCanceledException)
            {
                return default;
            }
            finally
            {
                Pending.TryRemove(new KeyValuePair<IMvxViewModel, TaskCompletionSource<object>>(viewModel, source));
                if (waiting) Interlocked.Decrement(ref _pendingResults);
            }
        }

        static IEnumerable<MvxNavigationAttribute> Routes() =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => a.GetCustomAttributes(typeof(MvxNavigationAttribute), false).Cast<MvxNavigationAttribute>());

        /// <summary>The first route whose regex matches builds the request from the URL's named groups.</summary>
        static async Task<MvxViewModelRequest> BuildRequest(string url)
        {
            foreach (var route in Routes())
            {
                var regex = new Regex(route.UriRegex, RegexOptions.IgnoreCase);
                var match = regex.Match(url ?? string.Empty);
                if (!match.Success) continue;

                var parameters = regex.GetGroupNames()
                    .Where(name => !int.TryParse(name, out _) && match.Groups[name].Success)
                    .ToDictionary(name => name, name => match.Groups[name].Value);
                var facade = Mvx.IoCProvider.TryResolve(route.ViewModelOrFacade, out var registered)
                    ? (IMvxNavigationFacade)registered
                    : (IMvxNavigationFacade)Mvx.IoCProvider.IoCConstruct(route.ViewModelOrFacade);
                return await facade.BuildViewModelRequest(url, parameters);
            }
            return null;
        }
    }
}
