/*
 * Shows why a cover change cannot go ahead, with the title and message picked from the error type
 * in the UpdateCoverErrorHelper it receives. Prepare maps each known error type to localised text,
 * and GoToPolicy opens the policy screen.
 */
using Fusion.MobileHealthFund.Core.Models.ChangeCover;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership.UpdateCover
{
    public class UpdateCoverErrorViewModel : BaseViewModel<UpdateCoverErrorHelper>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        
        public override string Title => Resources.UpdateYourCover;
        /// <summary>
        /// A new command is built on each read of the property.
        /// </summary>
        public IMvxAsyncCommand GoToPolicyCommand => new MvxAsyncCommand(GoToPolicy);
        public override bool CanAccess => false;
        
        private string _errorTitle;
        public string ErrorTitle
        {
            get => _errorTitle;
            private set
            {
                if (string.Equals(_errorTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _errorTitle = value;
                RaisePropertyChanged(() => ErrorTitle);
            }
        }

        private string _errorSubTitle;
        public string ErrorSubTitle
        {
            get => _errorSubTitle;
            private set
            {
                if (string.Equals(_errorSubTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _errorSubTitle = value;
                RaisePropertyChanged(() => ErrorSubTitle);
            }
        }

        public UpdateCoverErrorViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }
        
        public override void Prepare(UpdateCoverErrorHelper parameter)
        {
            // The switch has no default branch, so an error type other than these three leaves
            // both ErrorTitle and ErrorSubTitle null.
            switch (parameter.UpdateCoverErrorType)
            {
                case UpdateCoverErrorType.Suspended:
                    ErrorTitle = Resources.ChangeCoverErrorSuspendedTitle;
                    ErrorSubTitle = Resources.ChangeCoverErrorSuspendedMessage;
                    break;
                case UpdateCoverErrorType.UpdateCoverInProcess:
                    ErrorTitle = Resources.ACoverUpdateIsCurrentlyBeingProcessed;
                    // A missing in-process date gives null here, which string.Format inserts as an
                    // empty string. In the custom format, "/" is replaced by the current culture's
                    // date separator.
                    ErrorSubTitle = string.Format(Resources.ACoverUpdateIsCurrentlyBeingProcessedMessage, parameter.UpdateCoverBeingInProcessDate?.ToString("dd/MM/yyyy"));
                    break;
                case UpdateCoverErrorType.CanNotUpdateForThisPeriod:
                    ErrorTitle = Resources.YourCoverCanNotBeUpdatedForThisPeriod;
                    ErrorSubTitle = Resources.YourCoverCanNotBeUpdatedForThisPeriodMessage;
                    break;
            }
        }

        private async Task GoToPolicy()
        {
            // This only navigates to the policy screen; this view model stays open.
            await _navigationService.Navigate<PolicyViewModel>();
        }
    }
}
