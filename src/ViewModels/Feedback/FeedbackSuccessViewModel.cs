/*
 * Last screen of the feedback flow. When its view appears, it sends the navigation service a
 * CloseViewModelsPresentationHint naming the summary, message and selection view model types.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Feedback
{
    [AllowAnonymousAccess]
    public class FeedbackSuccessViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        public FeedbackSuccessViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.AppFeedback;

        public override string ScreenName => "feedback_complete";

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Built and sent each time the view appears, after base.ViewAppeared has run; the hint
            // lists view model types, not instances.
            var hint = new CloseViewModelsPresentationHint();
            hint.ViewModelTypes.Add(typeof(FeedbackSummaryViewModel));
            hint.ViewModelTypes.Add(typeof(FeedbackMessageViewModel));
            hint.ViewModelTypes.Add(typeof(FeedbackSelectionViewModel));
            _navigationService.ChangePresentation(hint);
        }
    }
}
