/*
 * Shows the final confirmation of a document submission. Prepare turns the submission response
 * into a reference message. When the view appears, the earlier submission screens are removed from
 * the navigation stack, so back navigation cannot return into the finished flow. Starting another
 * submission opens the selection screen first and only then closes this one.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;

namespace Fusion.MobileHealthFund.Core.ViewModels.SubmitDocument
{
    public class DocumentSuccessViewModel : BaseViewModel<DocumentSubmissionResponse>
    {
        private IMvxNavigationService _navigationService;
        private string _referenceText;
        private int _numberOfDays;

        public override string Title => Resources.SubmitDocument;
        public override string ScreenName => "submit_a_document_complete";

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


        public DocumentSuccessViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            // The processing-time figure comes from global settings at construction, not from the
            // submission response.
            NumberOfDays = GlobalSettings.NumOfBusinessDaysToProcess;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // The hint names every earlier screen of the flow, from selection through summary, and
            // ChangePresentation asks the presenter to close those view models while leaving this
            // screen in place.
            var closeStackPresentationHint = new CloseViewModelsPresentationHint();
            closeStackPresentationHint.ViewModelTypes.Add(typeof(DocumentSummaryViewModel));
            closeStackPresentationHint.ViewModelTypes.Add(typeof(DocumentReferenceViewModel));
            closeStackPresentationHint.ViewModelTypes.Add(typeof(DocumentImagesViewModel));
            closeStackPresentationHint.ViewModelTypes.Add(typeof(DocumentIntroViewModel));
            closeStackPresentationHint.ViewModelTypes.Add(typeof(DocumentSelectionViewModel));
            _navigationService.ChangePresentation(closeStackPresentationHint);
        }

        public IMvxAsyncCommand SubmitAnotherDocumentCommand => new MvxAsyncCommand(SubmitAnotherDocument);
        private async Task SubmitAnotherDocument()
        {
            // The new selection screen is opened before this one is closed, so the order of these
            // two awaits matters.
            await _navigationService.Navigate<DocumentSelectionViewModel>();
            await _navigationService.Close(this);
        }

        public override void Prepare(DocumentSubmissionResponse parameter)
        {
            // Formats the reference number into the localized template. When ReceiptSentToMember
            // is true, a space and the e-mail notice are appended, so the message reads as the
            // formatted reference followed by that notice.
            ReferenceText = string.Format(Resources.DocumentReferenceNumberText, parameter.ReferenceNumber);
            if (parameter.ReceiptSentToMember)
            {
                ReferenceText += $" {Resources.ACopyHasBeenSentToTheEmailAddressProvided}";
            }
        }
    }
}
