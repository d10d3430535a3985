/*
 * Edits the new policy holder's address and returns the result to the screen that opened it
 * through Close. Prepare stores the value from Address.Clone(), and Initialize loads the list of
 * state codes through DataCall. Update runs Validate, which sets one bound error message per
 * checked field. The screen closes with the edited Address only when every check passes; otherwise
 * it stays open with the errors shown.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class DependantTransferCoverUpdateAddressViewModel : BaseViewModel<Address, Address>
    {
        private readonly IMvxNavigationService _navigationService;

        public DependantTransferCoverUpdateAddressViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.UpdateAddress;

        public override string Subtitle => Resources.PleaseEnterAddressOfNewPolicyHolder;

        public override string ScreenName
            => "dependant_transfer_cover_update_address";

        Address _address;

        public Address Address
        {
            get => _address;
            private set
            {
                if (Equals(_address, value))
                    return;

                _address = value;
                RaisePropertyChanged(() => Address);
            }
        }

        string _line1ErrorMessage;

        public string Line1ErrorMessage
        {
            get => _line1ErrorMessage;
            private set
            {
                if (string.Equals(_line1ErrorMessage, value, System.StringComparison.Ordinal))
                    return;

                _line1ErrorMessage = value;
                RaisePropertyChanged(() => Line1ErrorMessage);
            }
        }

        string _line2ErrorMessage;

        public string Line2ErrorMessage
        {
            get => _line2ErrorMessage;
            private set
            {
                if (string.Equals(_line2ErrorMessage, value, System.StringComparison.Ordinal))
                    return;

                _line2ErrorMessage = value;
                RaisePropertyChanged(() => Line2ErrorMessage);
            }
        }

        string _suburbErrorMessage;

        public string SuburbErrorMessage
        {
            get => _suburbErrorMessage;
            private set
            {
                if (string.Equals(_suburbErrorMessage, value, System.StringComparison.Ordinal))
                    return;

                _suburbErrorMessage = value;
                RaisePropertyChanged(() => SuburbErrorMessage);
            }
        }

        string _stateErrorMessage;

        public string StateErrorMessage
        {
            get => _stateErrorMessage;
            private set
            {
                if (string.Equals(_stateErrorMessage, value, System.StringComparison.Ordinal))
                    return;

                _stateErrorMessage = value;
                RaisePropertyChanged(() => StateErrorMessage);
            }
        }

        string _postcodeErrorMessage;

        public string PostcodeErrorMessage
        {
            get => _postcodeErrorMessage;
            private set
            {
                if (string.Equals(_postcodeErrorMessage, value, System.StringComparison.Ordinal))
                    return;

                _postcodeErrorMessage = value;
                RaisePropertyChanged(() => PostcodeErrorMessage);
            }
        }

        /// <summary>
        /// The second street line is shown only when its localized label is not blank.
        /// </summary>
        public bool ShowStreetAddressLine2
            => !string.IsNullOrWhiteSpace(Resources.StreetAddressLine2);

        IList<string> _stateCodes;

        public IList<string> StateCodes
        {
            get => _stateCodes;
            private set
            {
                if (Equals(_stateCodes, value))
                    return;

                _stateCodes = value;
                RaisePropertyChanged(() => StateCodes);
            }
        }

        /// <summary>
        /// The false argument blocks concurrent executions, so a second Update does not start while
        /// one is still running.
        /// </summary>
        public IMvxAsyncCommand UpdateCommand
            => new MvxAsyncCommand(Update, null, false);

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(Address parameter)
        {
            // The edits are made on the value returned by Clone, and that value is the one handed
            // back by Update.
            Address = parameter.Clone();
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // The state codes are fetched through the base class's DataCall wrapper, and the
            // result is assigned only after the call completes.
            var stateCodes = await DataCall(
                ct => DataService.GetStateCodes(ct));
            StateCodes = stateCodes;
        }

        private async Task Update()
        {
            // When validation fails the screen stays open, and the error messages it set remain on
            // display.
            if (Validate())
                await _navigationService.Close(this, Address);
        }

        /// <summary>
        /// Requires exactly four ASCII digits and nothing else. "2000" passes, while "200", "20000"
        /// and " 2000" all fail.
        /// </summary>
        private const string PostcodePattern = "^[0-9]{4}$";

        private bool Validate()
        {
            bool isValid = true;

            // Clearing the old messages first means a field that has since been corrected loses
            // its earlier error.
            Line1ErrorMessage = null;
            SuburbErrorMessage = null;
            PostcodeErrorMessage = null;
            StateErrorMessage = null;

            // Each check runs even after an earlier one has failed, so every field's error appears
            // at the same time.
            if (string.IsNullOrWhiteSpace(Address.Line1))
            {
                Line1ErrorMessage = Resources.Required;
                isValid = false;
            }

            if (string.IsNullOrWhiteSpace(Address.Suburb))
            {
                SuburbErrorMessage = Resources.Required;
                isValid = false;
            }

            // A blank postcode shows only the Required message. The format message appears only
            // when something was entered but does not match the pattern.
            if (string.IsNullOrWhiteSpace(Address.Postcode))
            {
                PostcodeErrorMessage = Resources.Required;
                isValid = false;
            }
            else if (!Regex.IsMatch(Address.Postcode, PostcodePattern, RegexOptions.None, System.TimeSpan.FromSeconds(2)))
            {
                PostcodeErrorMessage = Resources.PostcodeRequirementsDescription;
                isValid = false;
            }

            if (string.IsNullOrWhiteSpace(Address.StateCode))
            {
                StateErrorMessage = Resources.Required;
                isValid = false;
            }

            return isValid;
        }
    }
}
