/*
 * Runs the review step of the feedback flow for a Feedback model received through navigation. For
 * signed-in users it looks up the current person's name in the membership. It allows editing the
 * name only when no name was found, or when no one is signed in. Submit appends device details to
 * the model when the platform is known and sends it, or simulates the send under the UI-test flag.
 * On success it moves to the feedback success screen. The update-name screen returns a new name,
 * which is written back onto the same model.
 */
using MvvmCross.Commands;
using System.Linq;
using Xamarin.Essentials;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Services;
using System;

namespace Fusion.MobileHealthFund.Core.ViewModels.Feedback
{
    [AllowAnonymousAccess]
    public class FeedbackSummaryViewModel : BaseViewModel<Models.Feedback>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        private Models.Feedback _model;
        public Models.Feedback Model
        {
            get => _model;
            private set
            {
                if (Equals(_model, value))
                    return;
                _model = value;
                // SelectedFeedback is derived from Model, so its change is announced together with
                // Model's.
                RaisePropertyChanged(() => SelectedFeedback);
                RaisePropertyChanged(() => Model);
            }
        }

        private bool _isNameEditable;
        public bool IsNameEditable
        {
            get => _isNameEditable;
            private set
            {
                if (_isNameEditable == value)
                    return;
                _isNameEditable = value;
                RaisePropertyChanged();
            }
        }

        public FeedbackSummaryViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title
        {
            get
            {
                return Resources.ReviewFeedback;
            }
        }

        public override string ScreenName
        {
            get
            {
                return "feedback_review";
            }
        }

        public override string[] Steps
        {
            get => StepsHelper.FeedBack;
        }

        public override int CurrentStep
        {
            // The review screen is the third step of the feedback step sequence.
            get => 3;
        }

        public override string Subtitle
        {
            get => Resources.ReviewFeedback;
        }

        public override string NextButtonText
        {
            get => Resources.SubmitFeedback;
        }
        
        public string SelectedFeedback
        {
            get
            {
                // A null model, or a type outside the three listed, yields an empty label.
                switch (Model?.Type)
                {
                    case FeedbackType.Suggestion:
                        return Resources.FeatureSuggestion;
                    case FeedbackType.Issue:
                        return Resources.SomethingNotWorking;
                    case FeedbackType.General:
                        return Resources.GeneralFeedback;
                }

                return string.Empty;
            }
        }

        public IMvxAsyncCommand SubmitCommand
        {
            get { return new MvxAsyncCommand(Submit); }
        }

        public IMvxAsyncCommand ShowUpdateNameCommand
        {
            get { return new MvxAsyncCommand(ShowUpdateName); }
        }

        public override void Prepare(Models.Feedback parameter)
        {
            // No null check is made here, yet MembershipSuccess, Submit and ShowUpdateName all
            // dereference Model.
            Model = parameter;            
        }

        public async override Task Initialize()
        {
            await base.Initialize();
            // Users who are not signed in get an editable name straight away, and no membership
            // call is made.
            if (IsAuthenticated)
            {
                await DataCall(
                    DataService.GetMembership,
                    MembershipSuccess,
                    MembershipFailed
                );
            }
            else
                IsNameEditable = true;
        }

        private async Task MembershipSuccess(Models.Membership membership)
        {
            var personId = await UserSettings.GetPersonId();
            // A null membership, no matching person id or a null full name all give an empty
            // string. That empty name then makes the name editable. For example, when the person
            // id matches no member, Name becomes "" and IsNameEditable becomes true.
            Model.Name = membership?.People?.FirstOrDefault(p => p.PersonId == personId)?.FullName ?? string.Empty;
            IsNameEditable = string.IsNullOrWhiteSpace(Model.Name);
        }

        private async Task MembershipFailed(Exception e)
        {

        }

        private async Task Submit()
        {
            // While the view model reports busy, a repeated tap is ignored.
            if (IsBusy)
                return;

            var platform = DeviceInfo.Platform;
            // On an unknown platform, Model.DeviceInfo is left as it came in.
            if (platform != DevicePlatform.Unknown)
            {
                var deviceModel = DeviceInfo.Model;
                var manufacturer = DeviceInfo.Manufacturer;
                var version = DeviceInfo.VersionString;
                var appVersion = VersionTracking.CurrentVersion;

                // The result is five "label: value" lines joined with the platform's newline.
                Model.DeviceInfo = $"OS Platform: {platform}" + $"{Environment.NewLine}" +
                    "OS Version: " + version + $"{Environment.NewLine}" +
                    "App Version: " + appVersion + $"{Environment.NewLine}" +
                    "Device Model: " + deviceModel + $"{Environment.NewLine}" +
                    "Device Manufacturer: " + manufacturer;
            }

            // Under the UI-test flag, a 10 ms cancellable delay replaces the service call, but the
            // same success navigation follows.
            if (UITestHelper.IsFakeSubmit)
                await DataCall(async ct =>
                {
                    await Task.Delay(10, ct);
                },
                SubmitSuccess);
            else
                await DataCall(ct =>
                {
                    return DataService.SubmitFeedback(Model, ct);
                },
                SubmitSuccess);
        }

        private async Task SubmitSuccess()
        {
            await _navigationService.Navigate<FeedbackSuccessViewModel>();
        }

        private async Task ShowUpdateName()
        {
            // Names filled in from the membership cannot be changed, so the command does nothing
            // then.
            if (!IsNameEditable)
                return;
            var result = await _navigationService.Navigate<FeedbackUpdateNameViewModel, string, string>(Model.Name);
            // A null result leaves the current name in place; any other result, even an empty one,
            // replaces it.
            if (result != null)
                Model.Name = result;
        }
    }
}
