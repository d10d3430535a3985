/*
 * Collects the new policy holder's address as step 2 of the dependant transfer flow by editing the
 * Address inside the TransferCoverDetails given to Prepare. Initialize loads the state codes for
 * the picker. When the prefill setting is on and Line1 is blank, Initialize also copies the
 * member's Home address into that same object. Next runs Validate, which sets one error message
 * per failing field. Only when every check passes does Next forward the same TransferCoverDetails
 * instance to DependantTransferCoverTypeViewModel. Prepare(parameter) has to run before Initialize
 * or any read of Address, because Address reads through the stored details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.Dependant
{
    public class DependantTransferCoverAddressViewModel : BaseViewModel<TransferCoverDetails>
    {
        private readonly IMvxNavigationService _navigationService;
        
        /// <summary>
        /// Shared with the neighbouring steps: edits made here change the instance that Next passes
        /// on, not a copy.
        /// </summary>
        private TransferCoverDetails _transferCoverDetails;

        public DependantTransferCoverAddressViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }
        
        /// <summary>
        /// Known platforms get the step-specific heading; an Unknown platform falls back to the
        /// generic transfer title.
        /// </summary>
        public override string Title => DeviceInfo.Platform != DevicePlatform.Unknown ?  Resources.TransferDependantPolicyHolderAddress : Resources.TransferCover;

        public override string Subtitle => Resources.PleaseEnterAddressOfNewPolicyHolder;

        public override string ScreenName => "dependant_transfer_cover_address";

        public override string BackButtonText => Resources.Back;

        public override string[] Steps => StepsHelper.DependantTransferCover;

        public override int CurrentStep => 2;

        /// <summary>
        /// Returns the reference held by the details, so bound edits land directly in the object
        /// forwarded by Next; reading it before Prepare(parameter) throws NullReferenceException.
        /// </summary>
        public Address Address => _transferCoverDetails.Address;

        private string _line1ErrorMessage;
        public string Line1ErrorMessage
        {
            get => _line1ErrorMessage;
            private set
            {
                // Ordinal comparison skips the change notification when the message is unchanged,
                // including null to null, so the view is not redrawn on every Validate.
                if(string.Equals(_line1ErrorMessage, value, StringComparison.Ordinal)) return;

                _line1ErrorMessage = value;
                RaisePropertyChanged(() => Line1ErrorMessage);
            }
        }

        private string _line2ErrorMessage;
        public string Line2ErrorMessage
        {
            get => _line2ErrorMessage;
            private set
            {
                if(string.Equals(_line2ErrorMessage, value, StringComparison.Ordinal)) return;

                _line2ErrorMessage = value;
                RaisePropertyChanged(() => Line2ErrorMessage);
            }
        }

        private string _suburbErrorMessage;
        public string SuburbErrorMessage
        {
            get => _suburbErrorMessage;
            private set
            {
                if(string.Equals(_suburbErrorMessage, value, StringComparison.Ordinal)) return;

                _suburbErrorMessage = value;
                RaisePropertyChanged(() => SuburbErrorMessage);
            }
        }

        private string _stateErrorMessage;
        public string StateErrorMessage
        {
            get => _stateErrorMessage;
            private set
            {
                if(string.Equals(_stateErrorMessage, value, StringComparison.Ordinal)) return;

                _stateErrorMessage = value;
                RaisePropertyChanged(() => StateErrorMessage);
            }
        }

        private string _postcodeErrorMessage;
        public string PostcodeErrorMessage
        {
            get => _postcodeErrorMessage;
            private set
            {
                if(string.Equals(_postcodeErrorMessage, value, StringComparison.Ordinal)) return;

                _postcodeErrorMessage = value;
                RaisePropertyChanged(() => PostcodeErrorMessage);
            }
        }
        /// <summary>
        /// The second street line appears only when its resource label is non-blank, so an empty
        /// resource hides the field.
        /// </summary>
        public bool ShowStreetAddressLine2 => !string.IsNullOrWhiteSpace(Resources.StreetAddressLine2);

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
        /// A new command is built on each read; true lets Next start again while an earlier run is
        /// still awaiting navigation.
        /// </summary>
        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next, null, true);

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(TransferCoverDetails parameter)
        {
            _transferCoverDetails = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

           var stateCodes = await DataCall(ct => DataService.GetStateCodes(ct));
           StateCodes = stateCodes;
           // Prefill needs the setting to be exactly true, so null settings count as off; the
           // blank Line1 check keeps an address already entered from being overwritten.
           if (GlobalSettings.DependantManagementSettings?.PrefillAddressForTransferDependant == true &&  string.IsNullOrWhiteSpace(Address.Line1))
            {
                var addresses = await DataCall(ct => DataService.GetAddresses(ct));
                // Only the first Home-typed address is used; if there is none, the fields keep
                // whatever they held.
                var homeAddress = addresses.FirstOrDefault(a => a.Type == AddressType.Home);
                if (homeAddress != null)
                {
                    // Values are copied field by field into the existing Address rather than
                    // replacing it, so TransferCoverDetails keeps the same instance the view is
                    // bound to.
                    Address.Line1 = homeAddress.Line1;
                    Address.Line2 = homeAddress.Line2;
                    Address.Suburb = homeAddress.Suburb;
                    Address.StateCode = homeAddress.StateCode;
                    Address.CountryCode = homeAddress.CountryCode;
                    Address.Postcode = homeAddress.Postcode;
                }
           }         
        }

        private async Task Next()
        {
            // On failure nothing navigates and the messages set by Validate stay visible.
            if (Validate())
            {
                await _navigationService.Navigate<DependantTransferCoverTypeViewModel, TransferCoverDetails>(_transferCoverDetails);
            }
        }
        private bool Validate()
        {
            var isValid = true;

            // Clears earlier results first so fields fixed since the last tap lose their messages;
            // Line2 is optional and has no check.
            Line1ErrorMessage = null;
            SuburbErrorMessage = null;
            PostcodeErrorMessage = null;
            StateErrorMessage = null;

            // Each check runs independently, so every failing field gets its message in one pass
            // instead of stopping at the first.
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

            if (string.IsNullOrWhiteSpace(Address.Postcode))
            {
                PostcodeErrorMessage = Resources.Required;
                isValid = false;
            }
            else if (!Regex.IsMatch(Address.Postcode, "^[0-9]{4}$", RegexOptions.None, TimeSpan.FromSeconds(2)))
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
