/*
 * Second step of the feedback flow. Prepare receives the Feedback object from the selection
 * screen, and Title is chosen from that object's Type. NextCommand checks that a message was
 * entered, then passes the same object on to FeedbackSummaryViewModel. Because Title depends on
 * Model, the Model setter also raises a change for Title.
 */
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Feedback
{
    [AllowAnonymousAccess]
    public class FeedbackMessageViewModel : BaseViewModel<Models.Feedback>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        private Models.Feedback _model;

        public FeedbackMessageViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title
        {
            get
            {
                // Before Prepare runs, Model is null, so the switch gets null and falls to
                // default, giving an empty title; FeedbackType.None lands there too.
                switch (Model?.Type)
                {
                    case FeedbackType.Suggestion:
                        return Resources.FeatureSuggestion;
                    case FeedbackType.Issue:
                        return Resources.SomethingNotWorking;
                    case FeedbackType.General:
                        return Resources.GeneralFeedback;
                    default:
                        return string.Empty;
                }
            }
        }

        public override string ScreenName => "feedback_message";

        public override string[] Steps => StepsHelper.FeedBack;

        public override int CurrentStep => 2;

        public override string Subtitle => Resources.WriteFeedback;

        public Models.Feedback Model
        {
            get => _model;
            private set
            {
                if (Equals(_model, value))
                {
                    return;
                }

                _model = value;
                // Title is computed rather than stored, so bound views must be told to read it
                // again whenever Model is replaced.
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => Model);
            }
        }

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        public override void Prepare(Models.Feedback parameter)
        {
            Model = parameter;
        }

        private async Task Next()
        {
            // A null model, a null message or a message of only spaces sets ErrorText and keeps
            // the user on this screen.
            if (string.IsNullOrWhiteSpace(Model?.Message))
            {
                ErrorText = Resources.PleaseEnterAMessage;
                return;
            }

            // The same instance goes on, so the summary sees both the type picked earlier and the
            // message held in Model.
            await _navigationService.Navigate<FeedbackSummaryViewModel, Models.Feedback>(Model);
        }
    }
}
