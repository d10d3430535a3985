/*
 * Edits a phone number and returns it to the screen that opened it through Close. Validate is
 * asynchronous because, unlike the email screen, a non-blank number is checked by a DataService
 * call inside the base DataCall wrapper. The screen closes only when no error message is left set.
 */
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class DependantTransferCoverUpdatePhoneViewModel : BaseViewModel<string, string>
    {
        private readonly IMvxNavigationService _navigationService;

        public DependantTransferCoverUpdatePhoneViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.UpdatePhoneNumber;

        public override string ScreenName
            => "dependant_transfer_cover_update_phone";

        string _phoneNumber;

        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                if (string.Equals(_phoneNumber, value, System.StringComparison.Ordinal))
                    return;

                _phoneNumber = value;
                RaisePropertyChanged(() => PhoneNumber);
            }
        }

        string _phoneNumberErrorMessage;

        public string PhoneNumberErrorMessage
        {
            get => _phoneNumberErrorMessage;
            private set
            {
                if (string.Equals(_phoneNumberErrorMessage, value, System.StringComparison.Ordinal))
                    return;

                _phoneNumberErrorMessage = value;
                RaisePropertyChanged(() => PhoneNumberErrorMessage);
            }
        }

        public IMvxAsyncCommand UpdateCommand
            => new MvxAsyncCommand(Update, null, false);

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(string parameter)
        {
            PhoneNumber = parameter;
        }

        private async Task Update()
        {
            if (await Validate())
                await _navigationService.Close(this, PhoneNumber);
        }

        private async Task<bool> Validate()
        {
            // Resetting to empty first clears the previous attempt's error before the checks run
            // again.
            PhoneNumberErrorMessage = string.Empty;
            // A blank number is always rejected and never sent for checking, which differs from
            // the email screen, where blank is allowed.
            if (string.IsNullOrWhiteSpace(PhoneNumber))
            {
                PhoneNumberErrorMessage = Resources.PleaseEnterAPhoneNumber;
            }
            else
            {
                try
                {
                    // Sends the typed text as-is inside a new PhoneNumber; only the
                    // IsValidForCountry flag of the response is read.
                    var response = await DataCall(ct =>
                        DataService.ValidatePhoneNumber(new Models.PhoneNumber { Number = PhoneNumber }, ct));
                    if (!response.IsValidForCountry)
                        PhoneNumberErrorMessage = Resources.PleaseEnterAValidPhoneNumber;
                }
                catch { }
            }

            return string.IsNullOrWhiteSpace(PhoneNumberErrorMessage);
        }
    }
}
