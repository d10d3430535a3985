/*
 * Shows a yes/no confirmation and hands the answer back as a bool to the screen that navigated
 * here through MvvmCross. ConfirmClickedCommand closes with the tapped answer.
 */
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Extensions;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership.UpdateCover
{
    public class ConfirmSwitchCoverViewModel : BaseViewModel, IMvxViewModelResult<bool>
    {
        IMvxNavigationService _navigationService;
        public ConfirmSwitchCoverViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }
        /// <summary>
        /// Set through IMvxViewModelResult by the navigation service, which completes it with the
        /// value passed to Close.
        /// </summary>
        private TaskCompletionSource<object> _closeCompletionSource;
        public IMvxAsyncCommand<bool> ConfirmClickedCommand => new MvxAsyncCommand<bool>(ConfirmClicked);

        public override string Title => "";
        public override bool CanAccess => false;
        public TaskCompletionSource<object> CloseCompletionSource
        {
            get => _closeCompletionSource;
            set
            {
                if (Equals(_closeCompletionSource, value)) return;
                _closeCompletionSource = value;
                RaisePropertyChanged(() => CloseCompletionSource);
            }
        }

        private async Task ConfirmClicked(bool yes)
        {
            await _navigationService.Close(this, yes);
        }
        public override void ViewDestroy(bool viewFinishing = true)
        {
            // If the view finishes while the result is still pending, cancelling keeps a waiting
            // caller from hanging.
            if (viewFinishing && CloseCompletionSource != null && !CloseCompletionSource.Task.IsCompleted && !CloseCompletionSource.Task.IsFaulted)
                CloseCompletionSource?.TrySetCanceled();
            base.ViewDestroy(viewFinishing);
        }
    }
}
