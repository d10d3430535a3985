/*
 * Step 1 of the dependant transfer flow wraps the Person from Prepare in a new
 * TransferCoverDetails, and the view binds phone and email to it. Next awaits IsValid, which runs
 * the phone check, possibly through a service call, and the email check. It forwards the details
 * to DependantTransferCoverAddressViewModel only when both checks pass. The error message
 * properties are how results reach the view, and a blank message means that field passed.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Essentials;


namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class DependantTransferCoverPersonDetailsViewModel : BaseViewModel<Person>
    {
        private readonly IMvxNavigationService _navigationService;

        public DependantTransferCoverPersonDetailsViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => DeviceInfo.Platform != DevicePlatform.Unknown ? Resources.TransferDependantPolicyHolderDetails : Resources.TransferCover;

        public override string Subtitle => Resources.PleaseEnterDetailsOfNewPolicyHolder; 

        public override string ScreenName => "dependant_transfer_cover_details";

        public override string BackButtonText => Resources.Back;

        public override string[] Steps => StepsHelper.DependantTransferCover;

        public override int CurrentStep => 1;

        TransferCoverDetails _transferCover;
        public TransferCoverDetails TransferCoverDetails
        {
            get => _transferCover;
            private set
            {
                if (Equals(_transferCover, value))
                    return;

                _transferCover = value;
                // FullName is derived from these details, so it is announced along with them.
                RaisePropertyChanged(() => FullName);
                RaisePropertyChanged(() => TransferCoverDetails);
            }
        }
        
        /// <summary>
        /// Null when the wrapped Person is null; reading it before Prepare(parameter) throws.
        /// </summary>
        public string FullName => TransferCoverDetails.Person?.FullName;

        private string _phoneNumberErrorMessage;
        public string PhoneNumberErrorMessage
        {
            get => _phoneNumberErrorMessage;
            private set
            {
                if(string.Equals(_phoneNumberErrorMessage, value, StringComparison.Ordinal)) return;

                _phoneNumberErrorMessage = value;
                RaisePropertyChanged(() => PhoneNumberErrorMessage);
            }
        }

        private string _emailErrorMessage;
        public string EmailErrorMessage
        {
            get => _emailErrorMessage;
            private set
            {
                if(string.Equals(_emailErrorMessage, value, StringComparison.Ordinal)) return;

                _emailErrorMessage = value;
                RaisePropertyChanged(() => EmailErrorMessage);
            }
        }

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next, null, true);

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(Person parameter)
        {
            // Each Prepare starts a fresh details object, which later steps fill in and pass
            // along.
            TransferCoverDetails = new TransferCoverDetails
            {
                Person = parameter
            };
        }
        private async Task Next()
        {
            if (await IsValid())
            {
                await _navigationService.Navigate<DependantTransferCoverAddressViewModel, TransferCoverDetails>(TransferCoverDetails);
            }
        }

        private async Task<bool> IsValid()
        {
            // Both checks run before their results are combined, so phone and email messages show
            // together; writing them as one && expression would skip the email check whenever the
            // phone fails.
            var isPhoneNumberValid = await IsPhoneNumberValid();
            var isEmailValid = IsEmailValid();
            return isPhoneNumberValid && isEmailValid;
        }

        private async Task<bool> IsPhoneNumberValid()
        {
            // The result is judged by whether a message was set, so it is reset to empty first and
            // an untouched message means valid.
            PhoneNumberErrorMessage = string.Empty;
            if (string.IsNullOrWhiteSpace(TransferCoverDetails.PhoneNumber))
            {
                PhoneNumberErrorMessage = Resources.PleaseEnterAPhoneNumber;
            }
            else
            {
                try
                {
                    // The number is checked by the data service; only an explicit
                    // IsValidForCountry of false rejects it.
                    var phoneNumberValidationResult = await DataCall(ct => DataService.ValidatePhoneNumber(new PhoneNumber { Number = TransferCoverDetails.PhoneNumber }, ct));
                    if (!phoneNumberValidationResult.IsValidForCountry)
                    {
                        PhoneNumberErrorMessage = Resources.PleaseEnterAValidPhoneNumber;
                    }
                }
                catch
                {
                    //swallow as we still want to use the entered value
                }
            }
            return string.IsNullOrWhiteSpace(PhoneNumberErrorMessage);
        }

        private bool IsEmailValid()
        {
            EmailErrorMessage = string.Empty;
            // Email is optional: blank passes without a message.
            if (!string.IsNullOrWhiteSpace(TransferCoverDetails.Email))
            {
                if (!IsValidEmail(TransferCoverDetails.Email))
                {
                    EmailErrorMessage = Resources.PleaseEnterAValidEmail;
                }
            }

            return string.IsNullOrWhiteSpace(EmailErrorMessage);
        }

        private bool IsValidEmail(string email)
        {
            var emailRegex = @"^([\w.%+\-]+)@([\w\-]+\.[\w\-]+(?:\.[\w\-]+)*)$";
            return Regex.IsMatch(email, emailRegex, RegexOptions.None, TimeSpan.FromSeconds(2));
        }
    }
}
