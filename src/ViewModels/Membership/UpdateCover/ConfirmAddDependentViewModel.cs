/*
 * Yes-or-no confirmation dialog that returns a bool to whoever navigated to it.
 * ConfirmClickedCommand closes the view model with the chosen answer through the navigation
 * service. If the view goes away without an answer, ViewDestroy cancels the pending result.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership.UpdateCover
{
    public class ConfirmAddDependentViewModel : BaseViewModel, IMvxViewModelResult<bool>
    {
        readonly IMvxNavigationService _navigationService;

        public ConfirmAddDependentViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title { get { return ""; } }

        public override bool CanAccess { get { return false; } }

        public IMvxAsyncCommand<bool> ConfirmClickedCommand { get { return new MvxAsyncCommand<bool>(ConfirmClicked); } }

        /// <summary>
        /// The navigation service uses this source to deliver the result, and the caller's await
        /// ends when the source completes or is cancelled.
        /// </summary>
        private TaskCompletionSource<object> _closeCompletionSource;
        public TaskCompletionSource<object> CloseCompletionSource
        {
            get { return _closeCompletionSource; }
            set
            {
                if (Equals(_closeCompletionSource, value))
                    return;
                _closeCompletionSource = value;
                RaisePropertyChanged(nameof(CloseCompletionSource));
            }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Only a finishing view with a still-pending result is cancelled, so dismissing the
            // dialog never leaves the caller waiting forever. base.ViewDestroy runs in every case.
            if (viewFinishing && CloseCompletionSource != null
                            && !CloseCompletionSource.Task.IsCompleted
                            && !CloseCompletionSource.Task.IsFaulted)
            {
                CloseCompletionSource?.TrySetCanceled();
            }

            base.ViewDestroy(viewFinishing);
        }

        private async Task ConfirmClicked(bool yes)
        {
            await _navigationService.Close(this, yes);
        }
    }
}
