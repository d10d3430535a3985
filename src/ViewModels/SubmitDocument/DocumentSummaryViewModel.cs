/*
 * Drives the review step of the document submission flow. Prepare receives the DocumentSubmission
 * built by the earlier screens, and Initialize fills in the membership id, the person's name and
 * the first e-mail address from the data service. The user can then toggle or edit the receipt
 * e-mail before Submit sends the model. A successful submit stores the response and builds the
 * reference message shown on this screen. ShowSuccess then retitles the screen and closes the
 * earlier flow screens, so this one becomes the end of the flow. For UI tests, submission can be
 * replaced by a delayed canned response.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;

namespace Fusion.MobileHealthFund.Core.ViewModels.SubmitDocument
{
    public class DocumentSummaryViewModel : BaseViewModel<DocumentSubmission>
    {
        private IMvxNavigationService _navigationService;
        private string _title;
        private DocumentSubmission _model;
        private string _referenceText;
        private int _numberOfDays;
        private bool _sendEmail;
        private bool _isSubmitLoading;
        private DocumentSubmissionResponse _documentSubmissionResponse;


        public override string Title => _title;
        public override string ScreenName => "submit_a_document_review";

        /// <summary>
        /// This is step 5 of the shared step list used when the flow starts from document
        /// selection.
        /// </summary>
        public override string[] Steps => StepsHelper.DocumentSubmissionWithDocumentSelection;
        public override int CurrentStep => 5;
        public override string Subtitle => Resources.ReviewDocument;
        public DocumentSubmission Model
        {
            get => _model;
            set
            {
                if (Equals(_model, value)) return;

                _model = value;
                RaisePropertyChanged(() => Model);
            }
        }
        public string ReferenceText
        {
            get => _referenceText;
            private set
            {
                if (string.Equals(_referenceText, value)) return;

                _referenceText = value;
                RaisePropertyChanged(() => ReferenceText);
            }
        }
        public int NumberOfDays
        {
            get => _numberOfDays;
            private set
            {
                if (_numberOfDays == value) return;
                _numberOfDays = value;
                RaisePropertyChanged(() => NumberOfDays);
            }
        }
        public bool SendEmail
        {
            get => _sendEmail;
            set
            {
                if (_sendEmail == value) return;
                _sendEmail = value;

                // The ChangeSendEmailCommand getter builds a new instance on every read, so
                // raising it makes bound views fetch a fresh command when the flag flips.
                RaisePropertyChanged(() => ShowEditEmailAddress);
                RaisePropertyChanged(() => ChangeSendEmailCommand);
                RaisePropertyChanged(() => SendEmail);
            }
        }
        public bool ShowEditEmailAddress => SendEmail;

        public bool IsSubmitLoading
        {
            get => _isSubmitLoading;
            private set
            {
                if (_isSubmitLoading == value) return;

                _isSubmitLoading = value;

                RaisePropertyChanged(() => IsSubmitLoading);
            }
        }

        public DocumentSubmissionResponse DocumentSubmissionResponse
        {
            get => _documentSubmissionResponse;
            private set
            {
                if (Equals(_documentSubmissionResponse, value)) return;

                _documentSubmissionResponse = value;

                RaisePropertyChanged(() => DocumentSubmissionResponse);
            }
        }

        public DocumentSummaryViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _title = Resources.ReviewDocumentSubmission;
            NumberOfDays = GlobalSettings.NumOfBusinessDaysToProcess;
        }

        /// <summary>
        /// Each command property returns a new command on every read, so no command state is kept
        /// between bindings.
        /// </summary>
        public IMvxAsyncCommand SubmitCommand => new MvxAsyncCommand(Submit);
        public IMvxCommand<bool?> ChangeSendEmailCommand => new MvxCommand<bool?>(ChangeSendEmail);

        public IMvxAsyncCommand ShowSuccessCommand => new AnalyticsAsyncCommand(AnalyticsService, "document_submitted_completed", ShowSuccess);
        public IMvxAsyncCommand ShowUpdateEmailAddressCommand => new MvxAsyncCommand(ShowUpdateEmailAddress);
        public IMvxAsyncCommand SubmitAnotherDocumentCommand => new MvxAsyncCommand(SubmitAnotherDocument);

        /// <summary>
        /// Keeps the caller's DocumentSubmission instance, and LoadData and Submit change its
        /// fields in place.
        /// </summary>
        public override void Prepare(DocumentSubmission parameter) => Model = parameter;

        public override async Task Initialize()
        {
            await base.Initialize();
            // LoadData runs through DataCall and writes into Model, so Prepare must have set Model
            // before Initialize runs.
            await DataCall(LoadData);
        }

        private async Task LoadData(CancellationToken cancellationToken)
        {
            var membership =  await DataService.GetMembership(cancellationToken);
            var personId = await UserSettings.GetPersonId();
            // Picks the person whose id matches the stored person id. If none matches, the given
            // name and surname are set to null.
            var person = membership?.People?.FirstOrDefault(p => p.PersonId == personId);
            var emails = await DataService.GetEmailAddresses(cancellationToken);

            Model.MembershipId = membership.MembershipId;
            Model.GivenName = person?.GivenName;
            Model.Surname = person?.Surname;
            // Only the first e-mail address on record is used, and the value is null when none
            // exist.
            Model.EmailAddress = emails?.FirstOrDefault()?.Email;
        }

        private void ChangeSendEmail(bool? send)
        {
            // A null argument toggles the flag (false becomes true), while true or false sets it
            // directly.
            SendEmail = send == null ? !SendEmail : send.Value;
        }

        private async Task Submit()
        {
            // With e-mail off, the address is cleared before sending. With it on, a blank or
            // whitespace-only address stops the submit and shows an error before the loading flag
            // is set.
            if (!SendEmail)
            {
                Model.EmailAddress = string.Empty;
            }
            else if (string.IsNullOrWhiteSpace(Model.EmailAddress))
            {
                ErrorText = Resources.PleaseEnterAnEmailAddress;
                return;
            }

            ErrorText = string.Empty;

            IsSubmitLoading = true;

            // UI test mode swaps the real upload for FakeSubmit, and both paths share the same
            // success and error handlers.
            if (UITestHelper.IsFakeSubmit)
            {
                await DataCall(async (ct) => await FakeSubmit(ct), OnSuccess, OnError);
            }
            else
            {
                await DataCall(async (ct) => await DataService.SubmitDocument(Model, ct), OnSuccess, OnError);
            }

            IsSubmitLoading = false;
        }

        private async Task OnSuccess(DocumentSubmissionResponse response)
        {
            DocumentSubmissionResponse = response;
            // Builds the same message the success screen builds: the formatted reference number,
            // plus a space and the e-mail notice when a receipt was sent.
            ReferenceText = string.Format(Resources.DocumentReferenceNumberText, response.ReferenceNumber);
            if (response.ReceiptSentToMember)
            {
                ReferenceText += $" {Resources.ACopyHasBeenSentToTheEmailAddressProvided}";
            }
            if (DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Unknown)
            {
                //in tests mode calling the event, is needed to check the analytics
                AnalyticsService.LogEvent("document_submitted_completed");
            }
        }

        private async Task OnError(Exception e)
        {
            // A Refit 413 Request Entity Too Large response gets the file-size message. Any other
            // exception, including non-API ones where the cast yields null, gets the generic retry
            // message.
            if ((e as Refit.ApiException)?.StatusCode == System.Net.HttpStatusCode.RequestEntityTooLarge)
            {
                UserDialogs.AlertAsync(Resources.FileTooLargeMessage);
            }
            else
            {
                UserDialogs.AlertAsync(Resources.IssueDuringDocumentSubmissionPleaseTryAgain);
            }
        }
        
        private async Task ShowSuccess()
        {
            // Title reads _title, so the field is changed and the change notice is raised by hand.
            _title = Resources.SubmitDocument;
            await RaisePropertyChanged(() => Title);
            
            // Unlike the success screen's hint, this one leaves the summary itself open and closes
            // only the screens before it.
            var closeStackPresentationHint = new CloseViewModelsPresentationHint();
            closeStackPresentationHint.ViewModelTypes.Add(typeof(DocumentReferenceViewModel));
            closeStackPresentationHint.ViewModelTypes.Add(typeof(DocumentImagesViewModel));
            closeStackPresentationHint.ViewModelTypes.Add(typeof(DocumentIntroViewModel));
            closeStackPresentationHint.ViewModelTypes.Add(typeof(DocumentSelectionViewModel));
            await _navigationService.ChangePresentation(closeStackPresentationHint);
        }

        private async Task ShowUpdateEmailAddress()
        {
            // Opens the e-mail editor with ShouldSaveToMembership false and waits for its string
            // result. A null result leaves the address and the error text untouched.
            var emailAddress = await _navigationService.Navigate<Membership.UpdateEmailAddressViewModel, UpdateEmailModel, string>(new UpdateEmailModel()
            {
                EmailAddress = Model.EmailAddress,
                ShouldSaveToMembership = false
            });
            if (emailAddress != null)
            {
                Model.EmailAddress = emailAddress;
                ErrorText = string.Empty;
            }
        }

        private async Task SubmitAnotherDocument()
        {
            await _navigationService.Navigate<DocumentSelectionViewModel>();
            // On an Unknown platform, as in tests, this view model stays open after navigating.
            if (DeviceInfo.Platform != Xamarin.Essentials.DevicePlatform.Unknown)
            {
                await _navigationService.Close(this);
            }
        }

        private async Task<DocumentSubmissionResponse> FakeSubmit(CancellationToken cancellationToken)
        {
            // Waits four seconds, cancellable through the token, then returns a canned response
            // with the receipt flagged as sent.
            await Task.Delay(4000, cancellationToken);
            return new DocumentSubmissionResponse
            {
                ReceiptSentToMember = true,
                ReferenceNumber = "TestReceiptNumber",
            };
        }
    }
}
