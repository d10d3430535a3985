// Stands for MvvmCross's view-model layer (MvxNotifyPropertyChanged, MvxViewModel, IMvxViewModel*, MvxApplication,
// MvxAppStart, view-model requests and loader, presentation hints, bundles).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Navigation.EventArguments;

namespace MvvmCross.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises for the named property; with no name, for the calling member.</summary>
        public Task RaisePropertyChanged([CallerMemberName] string whichProperty = "") =>
            RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression u ? u.Operand : property.Body;
            return RaisePropertyChanged(((MemberExpression)body).Member.Name);
        }

        public Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            PropertyChanged?.Invoke(this, changedArgs);
            return Task.CompletedTask;
        }

        /// <summary>Stores value and raises the change; false (and no event) when the value is unchanged.</summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }

    /// <summary>Lifecycle the navigation service and the presenter drive.</summary>
    public interface IMvxViewModel
    {
        void Prepare();
        Task Initialize();
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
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

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        protected MvxViewModel() { }

        public virtual void Prepare() { }
        public virtual Task Initialize() => Task.CompletedTask;
        public virtual void ViewCreated() { }
        public virtual void ViewAppearing() { }
        public virtual void ViewAppeared() { }
        public virtual void ViewDisappearing() { }
        public virtual void ViewDisappeared() { }

        /// <summary>When the view is finishing, a navigation still awaiting this view model's result gets default.</summary>
        public virtual void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing) MvxNavigationService.CompleteWithDefault(this);
        }
    }

    public interface IMvxApplication
    {
        void Initialize();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize() { }

        /// <summary>The public, concrete classes of the application's assembly.</summary>
        protected IEnumerable<Type> CreatableTypes() =>
            GetType().Assembly.GetTypes().Where(t => t.IsClass && t.IsPublic && !t.IsAbstract && !t.ContainsGenericParameters);

        /// <summary>Makes T the app start (built on first resolve); also registers this application if nothing is.</summary>
        protected void RegisterCustomAppStart<TAppStart>() where TAppStart : IMvxAppStart
        {
            if (!Mvx.IoCProvider.CanResolve<IMvxApplication>()) Mvx.IoCProvider.RegisterSingleton<IMvxApplication>(this);
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, TAppStart>();
        }
    }

    public interface IMvxAppStart
    {
        bool IsStarted { get; }
        Task StartAsync(object hint = null);
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        protected IMvxApplication Application { get; }
        protected IMvxNavigationService NavigationService { get; }
        public bool IsStarted { get; private set; }

        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        public async Task StartAsync(object hint = null)
        {
            IsStarted = true;
            await NavigateToFirstViewModel(hint);
        }

        protected abstract Task NavigateToFirstViewModel(object hint = null);
    }

    /// <summary>Asks the presenter to change what is shown (e.g. close some screens).</summary>
    public class MvxPresentationHint
    {
    }

    /// <summary>Extra values passed along with a navigation; this code always passes null.</summary>
    public interface IMvxBundle
    {
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest() { }
        public MvxViewModelRequest(Type viewModelType) { ViewModelType = viewModelType; }

        public Type ViewModelType { get; set; }
    }

    /// <summary>A request that carries an already built view model.</summary>
    public class MvxViewModelInstanceRequest : MvxViewModelRequest
    {
        public MvxViewModelInstanceRequest(Type viewModelType) : base(viewModelType) { }

        public MvxViewModelInstanceRequest(IMvxViewModel viewModelInstance) : base(viewModelInstance.GetType())
        {
            ViewModelInstance = viewModelInstance;
        }

        public IMvxViewModel ViewModelInstance { get; set; }
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null);
        IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null);
    }

    /// <summary>
    /// Builds view models through the container and prepares them; Initialize is left to the navigation
    /// service, which awaits it before the screen is shown.
    /// </summary>
    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null)
        {
            if (Existing(request) is { } existing) return existing;
            var viewModel = Build(request);
            viewModel.Prepare();
            return viewModel;
        }

        public IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null)
        {
            if (Existing(request) is { } existing) return existing;
            var viewModel = Build(request);
            viewModel.Prepare();
            if (viewModel is IMvxViewModel<TParameter> withParameter) withParameter.Prepare(param);
            return viewModel;
        }

        /// <summary>An instance request that already carries its view model is used as it is.</summary>
        static IMvxViewModel Existing(MvxViewModelRequest request) => (request as MvxViewModelInstanceRequest)?.ViewModelInstance;

        static IMvxViewModel Build(MvxViewModelRequest request)
        {
            if (request?.ViewModelType == null || !typeof(IMvxViewModel).IsAssignableFrom(request.ViewModelType))
                throw new ArgumentException($"Not a view model type: {request?.ViewModelType}");
            return (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(request.ViewModelType);
        }
    }
}
