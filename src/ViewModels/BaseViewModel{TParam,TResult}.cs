/*
 * Base for view models that receive a navigation parameter and return a result through MvvmCross
 * navigation. Its close command and Close method ask the navigation service to close this view
 * model with a result. After that, Close cancels any close completion source still pending.
 */
namespace Fusion.MobileHealthFund.Core.ViewModels
{
    using MvvmCross.Navigation;
    using System.Threading.Tasks;
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;

    public abstract class BaseViewModel<TParam, TResult> : BaseViewModel, IMvxViewModel<TParam, TResult>
    {
        private readonly IMvxNavigationService _navigationService;

        protected BaseViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public abstract void Prepare(TParam parameter);

        private TaskCompletionSource<object>? _closeCompletionSource;

        public TaskCompletionSource<object>? CloseCompletionSource
        {
            get => _closeCompletionSource;
            set
            {
                if (Equals(_closeCompletionSource, value))
                {
                    return;
                }

                _closeCompletionSource = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Closes with default(TResult), so a caller awaiting this screen's result gets the default
        /// value.
        /// </summary>
        public override IMvxAsyncCommand CloseCommand => new MvxAsyncCommand(() => Close(default));

        internal async Task Close(TResult result)
        {
            await _navigationService.Close(this, result);

            // Cancels only a pending source, so a result or fault already set on it by other code
            // is kept.
            if (CloseCompletionSource != null && !CloseCompletionSource.Task.IsCompleted && !CloseCompletionSource.Task.IsFaulted)
            {
                CloseCompletionSource?.TrySetCanceled();
            }
        }
    }
}
