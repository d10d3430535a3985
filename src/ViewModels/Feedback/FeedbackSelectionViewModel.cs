/*
 * First step of the feedback flow. One Feedback object is created with the view model. Each of the
 * three selection commands writes its FeedbackType onto that object and at once opens
 * FeedbackMessageViewModel with it. NextCommand does the same navigation without setting a type,
 * and sets ErrorText instead when the type is None. Since every navigation passes the one shared
 * instance, picking another option after coming back changes the Type on the object the message
 * screen already holds.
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
    public class FeedbackSelectionViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Created up front, so Model is never null here and the commands can assign Type without a
        /// check.
        /// </summary>
        private Models.Feedback _model = new Models.Feedback();

        public FeedbackSelectionViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.AppFeedback;

        public override string ScreenName => "feedback_select";

        public override string[] Steps => StepsHelper.FeedBack;

        public override int CurrentStep => 1;

        public override string Subtitle => Resources.SelectOption;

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
                RaisePropertyChanged(() => Model);
            }
        }

        /// <summary>
        /// Each read of these command properties builds a new command object.
        /// </summary>
        public IMvxAsyncCommand SuggestionSelectedCommand => new MvxAsyncCommand(SuggestionSelected);


        public IMvxAsyncCommand IssueSelectedCommand => new MvxAsyncCommand(IssueSelected);

        public IMvxAsyncCommand GeneralSelectedCommand => new MvxAsyncCommand(GeneralSelected);

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        private async Task SuggestionSelected()
        {
            // Type is set before navigating, because the message screen picks its title from Type
            // when Prepare assigns the model.
            Model.Type = FeedbackType.Suggestion;
            await _navigationService.Navigate<FeedbackMessageViewModel, Models.Feedback>(Model);
        }

        private async Task IssueSelected()
        {
            Model.Type = FeedbackType.Issue;
            await _navigationService.Navigate<FeedbackMessageViewModel, Models.Feedback>(Model);
        }

        private async Task GeneralSelected()
        {
            Model.Type = FeedbackType.General;
            await _navigationService.Navigate<FeedbackMessageViewModel, Models.Feedback>(Model);
        }

        private async Task Next()
        {
            // None means no option has been picked, so the user is asked to choose instead of
            // moving on.
            if (Model.Type == FeedbackType.None)
            {
                ErrorText = Resources.PleaseSelectAnOption;
                return;
            }

            await _navigationService.Navigate<FeedbackMessageViewModel, Models.Feedback>(Model);
        }
    }
}
