/*
 * Step 4 of the dependant transfer flow reviews the TransferCoverDetails assembled by earlier
 * steps and submits it. Each Update command opens an edit screen with the current value and awaits
 * its result. A non-null result is written back into the same details object. Submit first
 * enforces consent when the setting asks for it, then builds a TransferCoverRequest and sends it
 * through DataCall for the person's id. On success it opens DependantTransferCoverSuccessViewModel
 * with the Person.
 */
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Essentials;


namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class DependantTransferCoverSummaryViewModel : BaseViewModel<TransferCoverDetails>
    {
        private readonly IMvxNavigationService _navigationService;

        public DependantTransferCoverSummaryViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => DeviceInfo.Platform != DevicePlatform.Unknown ? Resources.TransferDependantReviewCover : Resources.TransferCover;

        public override string Subtitle => Resources.TransferDependantReviewCover;

        public override string ScreenName => "dependant_transfer_cover_summary";

        public override string BackButtonText => Resources.Back;

        public override string[] Steps => StepsHelper.DependantTransferCover;

        public override int CurrentStep => 4;

        public override string NextButtonText => Resources.RequestCover;

        TransferCoverDetails _transferCoverDetails;
        public TransferCoverDetails TransferCoverDetails
        {
            get => _transferCoverDetails;
            private set
            {
                if (Equals(_transferCoverDetails, value))
                    return;

                _transferCoverDetails = value;
                RaisePropertyChanged(() => TransferCoverDetails);
            }
        }

        /// <summary>
        /// Each command is built anew on every read.
        /// </summary>
        public IMvxAsyncCommand UpdatePhoneNumberCommand => new MvxAsyncCommand(UpdatePhoneNumber);
        public IMvxAsyncCommand UpdateEmailCommand => new MvxAsyncCommand(UpdateEmail);
        public IMvxAsyncCommand UpdateAddressCommand => new MvxAsyncCommand(UpdateAddress);
        public IMvxAsyncCommand UpdateCoverTypeCommand => new MvxAsyncCommand(UpdateCoverType);
        public IMvxAsyncCommand UpdateCoverStartDateCommand => new MvxAsyncCommand(UpdateCoverStartDate);
        public IMvxAsyncCommand SubmitCommand => new MvxAsyncCommand(Submit);

        private bool _hasAcceptedConsent;

        private string _consentErrorMessage;
        /// <summary>
        /// Null settings hide the consent box, and Submit then skips the consent check.
        /// </summary>
        public bool ShowConsent => GlobalSettings.DependantManagementSettings?.ShowTransferDependantConsent ?? false;
        public bool HasAcceptedConsent
        {
            get => _hasAcceptedConsent;
            set
            {
                if (_hasAcceptedConsent == value)
                    return;

                _hasAcceptedConsent = value;
                // Runs before the notification so ticking the box clears any consent error in the
                // same change.
                OnHasAcceptedConsentChanged();
                RaisePropertyChanged(() => HasAcceptedConsent);
            }
        }

        public string ConsentErrorMessage
        {
            get => _consentErrorMessage;
            set
            {
                if (string.Equals(_consentErrorMessage, value, System.StringComparison.Ordinal))
                    return;

                _consentErrorMessage = value;
                RaisePropertyChanged(() => ConsentErrorMessage);
            }
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(TransferCoverDetails parameter)
        {
            TransferCoverDetails = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

        }

        private async Task UpdatePhoneNumber()
        {
            // The edit screen returns a string; a null result leaves the current phone number
            // untouched.
            var response = await _navigationService.Navigate<DependantTransferCoverUpdatePhoneViewModel, string, string>(TransferCoverDetails.PhoneNumber);
            if (response != null)
            {
                TransferCoverDetails.PhoneNumber = response;
            }
        }

        private async Task UpdateEmail()
        {
            var response = await _navigationService.Navigate<DependantTransferCoverUpdateEmailViewModel, string, string>(TransferCoverDetails.Email);
            if (response != null)
            {
                TransferCoverDetails.Email = response;
            }
        }

        private async Task UpdateAddress()
        {
            // The returned Address replaces the reference held by the details, rather than copying
            // fields into it.
            var response = await _navigationService.Navigate<DependantTransferCoverUpdateAddressViewModel, Address, Address>(TransferCoverDetails.Address);
            if (response != null)
            {
                TransferCoverDetails.Address = response;
            }
        }

        private async Task UpdateCoverType()
        {
            var response = await _navigationService.Navigate<DependantTransferCoverUpdateCoverTypeViewModel, string, string>(TransferCoverDetails.CoverType);
            if (response != null)
            {
                TransferCoverDetails.CoverType = response;
            }
        }

        private async Task UpdateCoverStartDate()
        {
            // Only a non-null date is written back, so the start date cannot be cleared to null
            // from this screen.
            var response = await _navigationService.Navigate<DependantTransferCoverUpdateCoverStartViewModel, System.DateTime?, System.DateTime?>(TransferCoverDetails.CoverStartDate);
            if (response != null)
            {
                TransferCoverDetails.CoverStartDate = response;
            }
        }

        private async Task Submit()
        {
            // Without consent nothing is sent; only the error message is set.
            if (ShowConsent && !HasAcceptedConsent)
                ConsentErrorMessage = Resources.IProvideConsentTransferDependantContactErrorMessage;
            else
            {
                // Copies the reviewed values; Address is passed by reference, not copied.
                var transferCoverRequest = new TransferCoverRequest
                {
                    GivenName = TransferCoverDetails.Person.GivenName,
                    Surname = TransferCoverDetails.Person.Surname,
                    PhoneNumber = TransferCoverDetails.PhoneNumber,
                    EmailAddress = TransferCoverDetails.Email,
                    Address = TransferCoverDetails.Address,
                    StartDate = TransferCoverDetails.CoverStartDate,
                    CoverType = TransferCoverDetails.CoverType
                };
                
                // SubmitSuccess and SubmitError are passed to DataCall as callbacks for the
                // outcome of the request.
                await DataCall(ct => DataService.SubmitTransferCoverRequest(TransferCoverDetails.Person.PersonId,
                    transferCoverRequest, ct), SubmitSuccess, SubmitError, true);
            }
        }

        private async Task SubmitSuccess()
        {
            await _navigationService.Navigate<DependantTransferCoverSuccessViewModel, Person>(TransferCoverDetails.Person);
        }

        private async Task SubmitError(System.Exception e)
        {
        }

        public void OnHasAcceptedConsentChanged()
        {
            if (HasAcceptedConsent)
            {
                // Only ticking clears the message; unticking leaves any existing message as it is.
                ConsentErrorMessage = "";
            }
        }
    }
}
