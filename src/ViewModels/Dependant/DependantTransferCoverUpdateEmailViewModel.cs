/*
 * Edits an email address and returns it to the screen that opened it through Close. Prepare seeds
 * the value, and Update closes the screen only if Validate leaves EmailErrorMessage blank.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class DependantTransferCoverUpdateEmailViewModel : BaseViewModel<string, string>
    {
        private readonly IMvxNavigationService _navigationService;

        public DependantTransferCoverUpdateEmailViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.UpdateEmailAddress;

        public override string ScreenName
            => "dependant_transfer_cover_update_email";

        string _emailAddress;

        public string EmailAddress
        {
            get => _emailAddress;
            set
            {
                if (string.Equals(_emailAddress, value, System.StringComparison.Ordinal))
                    return;

                _emailAddress = value;
                RaisePropertyChanged(() => EmailAddress);
            }
        }

        string _emailError;

        public string EmailErrorMessage
        {
            get => _emailError;
            private set
            {
                if (string.Equals(_emailError, value, System.StringComparison.Ordinal))
                    return;

                _emailError = value;
                RaisePropertyChanged(() => EmailErrorMessage);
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
            EmailAddress = parameter;
        }

        private async Task Update()
        {
            if (Validate())
                await _navigationService.Close(this, EmailAddress);
        }

        private bool Validate()
        {
            // Resetting to empty first clears the error from an earlier attempt.
            EmailErrorMessage = string.Empty;
            // A blank address is accepted, and only a non-blank one must match the pattern. So ""
            // or "  " closes the screen, while "abc" shows the error.
            if (!string.IsNullOrWhiteSpace(EmailAddress) && !IsValidEmail(EmailAddress))
                EmailErrorMessage = Resources.PleaseEnterAValidEmail;

            return string.IsNullOrWhiteSpace(EmailErrorMessage);
        }

        private const string EmailRegexPattern = @"^([\w.%+\-]+)@([\w\-]+\.[\w\-]+(?:\.[\w\-]+)*)$";

        private bool IsValidEmail(string email)
        {
            // If a match takes longer than two seconds, Regex throws a timeout exception instead
            // of returning false.
            return (Regex.IsMatch(
                email,
                EmailRegexPattern,
                RegexOptions.None,
                System.TimeSpan.FromSeconds(2)));
        }
    }
}
