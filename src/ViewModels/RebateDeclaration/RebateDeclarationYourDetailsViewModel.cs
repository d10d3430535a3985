/*
 * Collects the policy holder's name, gender, date of birth, home and postal addresses and phone
 * number for one step of the rebate declaration flow. Prepare must run before Initialize and
 * Steps, because they read the shared RebateDeclarationData that it stores and that is passed on
 * to the next step. Initialize fills each section either from what that object already holds or
 * from a new instance, optionally prefilled from server data fetched through DataCall. The bound
 * properties point at the same instances the model holds, so edits in the view write straight into
 * the shared object. NextCommand runs Validate, which clears and then sets per-field error
 * strings, and moves on only when every check passes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration
{
    public class RebateDeclarationYourDetailsViewModel : BaseViewModel<RebateDeclarationData>
    {
        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// Shared flow data set in Prepare and forwarded by Next; Steps, Initialize and Validate
        /// all dereference it, so Prepare has to run first.
        /// </summary>
        private RebateDeclarationData _model;
        private RebateDeclarationPerson _details;
        private RebateDeclarationDetails _rebateDeclarationDetails;
        private Address _homeAddress;
        private Address _postalAddress;
        /// <summary>
        /// When true, Validate skips every postal check and removes the postal address from the
        /// model.
        /// </summary>
        private bool _postalAddressAsHomeAddress;
        private PhoneNumber _phoneNumber;
        private IList<string> _stateCodes;

        /// <summary>
        /// Each error field is null when its input is valid and holds a resource message after a
        /// failed check in Validate.
        /// </summary>
        private string _homeLine1ErrorMessage;
        private string _homeSuburbErrorMessage;
        private string _homePostcodeErrorMessage;
        private string _homeStateErrorMessage;

        private string _postalLine1ErrorMessage;
        private string _postalSuburbErrorMessage;
        private string _postalPostcodeErrorMessage;
        private string _postalStateErrorMessage;

        private string _phoneNumberErrorText;

        public override string Title => Resources.RebateDeclaration;
        public override string Subtitle => "Please confirm your details";
        public override string ScreenName => "rebate_declaration_your_details";
        public override string[] Steps => StepsHelper.RebateDeclaration(_model.IsSingle, GlobalSettings.RebateSettings.ShowPolicyDetailsStep, GlobalSettings.RebateSettings.ShowMedicareDetailsBeforeIncomeTier);
        /// <summary>
        /// The step number moves by one with the policy details setting: 5 when that step is shown,
        /// 4 when it is not.
        /// </summary>
        public override int CurrentStep => GlobalSettings.RebateSettings.ShowPolicyDetailsStep ? 5 : 4;

        public RebateDeclarationPerson Details
        {
            get => _details;
            set
            {
                // Skips the notification when Equals reports no change, so assigning the current
                // instance again raises nothing.
                if (Equals(_details, value))
                {
                    return;
                }

                _details = value;
                this.RaisePropertyChanged();
            }
        }

        public RebateDeclarationDetails RebateDeclarationDetails
        {
            get => _rebateDeclarationDetails;
            private set
            {
                if (Equals(_rebateDeclarationDetails, value))
                {
                    return;
                }

                _rebateDeclarationDetails = value;
                this.RaisePropertyChanged();
            }
        }

        public Address HomeAddress
        {
            get => _homeAddress;
            private set
            {
                if (Equals(_homeAddress, value))
                {
                    return;
                }

                _homeAddress = value;
                this.RaisePropertyChanged();
            }
        }

        public Address PostalAddress
        {
            get => _postalAddress;
            private set
            {
                if (Equals(_postalAddress, value))
                {
                    return;
                }

                _postalAddress = value;
                this.RaisePropertyChanged();
            }
        }

        public bool PostalAddressAsHomeAddress
        {
            get => _postalAddressAsHomeAddress;
            set
            {
                if (Equals(_postalAddressAsHomeAddress, value))
                {
                    return;
                }

                _postalAddressAsHomeAddress = value;
                this.RaisePropertyChanged();
            }
        }

        public PhoneNumber PhoneNumber
        {
            get => _phoneNumber;
            private set
            {
                if (Equals(_phoneNumber, value))
                {
                    return;
                }

                _phoneNumber = value;
                this.RaisePropertyChanged();
            }
        }

        public IList<string> StateCodes
        {
            get => _stateCodes;
            private set
            {
                if (Equals(_stateCodes, value))
                {
                    return;
                }

                _stateCodes = value;
                this.RaisePropertyChanged();
            }
        }

        public string HomeLine1ErrorMessage
        {
            get => _homeLine1ErrorMessage;
            private set
            {
                // Ordinal comparison treats null and null as equal, so clearing an already clear
                // message raises no event, while going from null to a message or back does.
                if (string.Equals(_homeLine1ErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _homeLine1ErrorMessage = value;
                this.RaisePropertyChanged();
            }
        }

        public string HomeSuburbErrorMessage
        {
            get => _homeSuburbErrorMessage;
            private set
            {
                if (string.Equals(_homeSuburbErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _homeSuburbErrorMessage = value;
                this.RaisePropertyChanged();
            }
        }

        public string HomePostcodeErrorMessage
        {
            get => _homePostcodeErrorMessage;
            private set
            {
                if (string.Equals(_homePostcodeErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _homePostcodeErrorMessage = value;
                this.RaisePropertyChanged();
            }
        }

        public string HomeStateErrorMessage
        {
            get => _homeStateErrorMessage;
            private set
            {
                if (string.Equals(_homeStateErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _homeStateErrorMessage = value;
                this.RaisePropertyChanged();
            }
        }

        public string PostalLine1ErrorMessage
        {
            get => _postalLine1ErrorMessage;
            private set
            {
                if (string.Equals(_postalLine1ErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _postalLine1ErrorMessage = value;
                this.RaisePropertyChanged();
            }
        }

        public string PostalSuburbErrorMessage
        {
            get => _postalSuburbErrorMessage;
            private set
            {
                if (string.Equals(_postalSuburbErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _postalSuburbErrorMessage = value;
                this.RaisePropertyChanged();
            }
        }

        public string PostalPostcodeErrorMessage
        {
            get => _postalPostcodeErrorMessage;
            private set
            {
                if (string.Equals(_postalPostcodeErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _postalPostcodeErrorMessage = value;
                this.RaisePropertyChanged();
            }
        }

        public string PostalStateErrorMessage
        {
            get => _postalStateErrorMessage;
            private set
            {
                if (string.Equals(_postalStateErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _postalStateErrorMessage = value;
                this.RaisePropertyChanged();
            }
        }

        public string PhoneNumberErrorText
        {
            get => _phoneNumberErrorText;
            private set
            {
                if (string.Equals(_phoneNumberErrorText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _phoneNumberErrorText = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Evaluates to false when RebateSettings is null; it gates every copy of server data into
        /// a newly created section below.
        /// </summary>
        public bool PrefillMemberData => GlobalSettings.RebateSettings?.PrefillMemberData ?? false;

        public RebateDeclarationYourDetailsViewModel(
            IMvxNavigationService navigationService,
            IBvmConstructor bvmConstructor
        ) : base(bvmConstructor)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(RebateDeclarationData parameter)
        {
            // A null parameter yields a blank model, so the step can open without earlier data and
            // Initialize creates each section from scratch.
            _model = parameter ?? new RebateDeclarationData();
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // State codes are loaded on every initialization, before any section is filled.
            StateCodes = await DataCall(DataService.GetStateCodes);
            // The server details are fetched only when the model lacks them, then cached on the
            // model, so returning to this step reuses the stored copy instead of calling the
            // service again.
            if (_model.RebateDeclarationDetails == null)
            {
                RebateDeclarationDetails = await DataCall(DataService.GetRebateDeclarationDetails);
                _model.RebateDeclarationDetails = RebateDeclarationDetails;
                // The commencement date is copied only when the server supplies one and the model
                // has none, so a value already set in the model is kept.
                if (RebateDeclarationDetails?.DatePremiumReductionToCommence != null && !_model.DatePremiumReductionToCommence.HasValue)
                {
                    _model.DatePremiumReductionToCommence = RebateDeclarationDetails.DatePremiumReductionToCommence;
                }
            }
            else
            {
                RebateDeclarationDetails = _model.RebateDeclarationDetails;
            }

            #region Details

            // Reusing the model's person keeps whatever was entered on an earlier visit when the
            // user navigates back.
            if (_model.PolicyHolder != null)
            {
                Details = _model.PolicyHolder;
            }
            else
            {
                Details = new RebateDeclarationPerson();
                // The new instance is attached to the model before prefilling, so prefilled values
                // and later edits reach the model through the same reference.
                _model.PolicyHolder = Details;
                // Only given name, surname, gender and date of birth are copied from the server
                // person; it also needs PrefillMemberData to be on.
                if (PrefillMemberData && RebateDeclarationDetails?.PolicyHolder != null)
                {
                    Details.GivenName = RebateDeclarationDetails.PolicyHolder.GivenName;
                    Details.Surname = RebateDeclarationDetails.PolicyHolder.Surname;
                    Details.Gender = RebateDeclarationDetails.PolicyHolder.Gender;
                    Details.DateOfBirth = RebateDeclarationDetails.PolicyHolder.DateOfBirth;
                }
            }

            #endregion

            #region Home Address

            if (_model.HomeAddress != null)
            {
                HomeAddress = _model.HomeAddress;
            }
            else
            {
                // Same pattern as the person: a new empty address is attached to the model, then
                // all seven address fields are copied when prefill is on and the server has a home
                // address.
                HomeAddress = new Address();
                _model.HomeAddress = HomeAddress;
                if (PrefillMemberData && RebateDeclarationDetails?.HomeAddress != null)
                {
                    HomeAddress.Line1 = RebateDeclarationDetails.HomeAddress.Line1;
                    HomeAddress.Line2 = RebateDeclarationDetails.HomeAddress.Line2;
                    HomeAddress.Line3 = RebateDeclarationDetails.HomeAddress.Line3;
                    HomeAddress.Suburb = RebateDeclarationDetails.HomeAddress.Suburb;
                    HomeAddress.Postcode = RebateDeclarationDetails.HomeAddress.Postcode;
                    HomeAddress.StateCode = RebateDeclarationDetails.HomeAddress.StateCode;
                    HomeAddress.CountryCode = RebateDeclarationDetails.HomeAddress.CountryCode;
                }
            }

            #endregion

            #region Postal Address

            if (_model.PostalAddress != null)
            {
                PostalAddress = _model.PostalAddress;
            }
            else
            {
                PostalAddress = new Address();
                _model.PostalAddress = PostalAddress;
                // The PostalAddressPrefilled flag limits this block to one run per model. Validate
                // sets the model's postal address to null when the home address is used, so a
                // later visit lands in this else branch again; the flag stops the server postal
                // address from reappearing then.
                if (PrefillMemberData && !_model.PostalAddressPrefilled)
                {
                    _model.PostalAddressPrefilled = true;
                    // Starts as true when the server has no postal address, meaning the home
                    // address is used for post.
                    PostalAddressAsHomeAddress = RebateDeclarationDetails?.PostalAddress == null;
                    if (RebateDeclarationDetails?.PostalAddress != null)
                    {
                        PostalAddress.Line1 = RebateDeclarationDetails.PostalAddress.Line1;
                        PostalAddress.Line2 = RebateDeclarationDetails.PostalAddress.Line2;
                        PostalAddress.Line3 = RebateDeclarationDetails.PostalAddress.Line3;
                        PostalAddress.Suburb = RebateDeclarationDetails.PostalAddress.Suburb;
                        PostalAddress.Postcode = RebateDeclarationDetails.PostalAddress.Postcode;
                        PostalAddress.StateCode = RebateDeclarationDetails.PostalAddress.StateCode;
                        PostalAddress.CountryCode = RebateDeclarationDetails.PostalAddress.CountryCode;
                    }
                }
            }

            // Whatever was set above, the flag is recomputed from the postal address's Formatted
            // text: blank or whitespace text means the home address is used. The result therefore
            // follows the address content on every visit, not only on the first prefill.
            PostalAddressAsHomeAddress = PostalAddress == null || string.IsNullOrWhiteSpace(PostalAddress.Formatted);

            #endregion

            #region Phone Number

            if (_model.PhoneNumber != null)
            {
                PhoneNumber = _model.PhoneNumber;
            }
            else
            {
                // A new phone number is attached to the model, and only its Number is copied from
                // the server when prefill is on.
                PhoneNumber = new PhoneNumber();
                _model.PhoneNumber = PhoneNumber;
                if (PrefillMemberData && RebateDeclarationDetails?.PhoneNumber != null)
                {
                    PhoneNumber.Number = RebateDeclarationDetails.PhoneNumber.Number;
                }
            }

            #endregion
        }

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        /// <summary>
        /// Navigation happens only after a successful Validate and always passes the same model
        /// instance forward. A single declaration goes straight to review; any other goes to the
        /// step for the other people on the policy.
        /// </summary>
        private async Task Next()
        {
            if (Validate())
            {
                if (_model.IsSingle)
                {
                    await _navigationService.Navigate<RebateDeclarationReviewViewModel, RebateDeclarationData>(_model);
                }
                else
                {
                    await _navigationService.Navigate<RebateDeclarationOtherPeopleViewModel, RebateDeclarationData>(_model);
                }
            }
        }

        /// <summary>
        /// Every error is cleared first so messages from an earlier attempt vanish. The checks then
        /// run without stopping early, so all failing fields show their messages at once and the
        /// result is false if any one fails.
        /// </summary>
        private bool Validate()
        {
            var valid = true;

            Details.GivenNameErrorText = null;
            Details.SurnameErrorText = null;
            Details.GenderErrorText = null;
            Details.DateOfBirthErrorText = null;
            HomeLine1ErrorMessage = null;
            HomeSuburbErrorMessage = null;
            HomePostcodeErrorMessage = null;
            HomeStateErrorMessage = null;
            PostalLine1ErrorMessage = null;
            PostalSuburbErrorMessage = null;
            PostalPostcodeErrorMessage = null;
            PostalStateErrorMessage = null;

            // IsNullOrWhiteSpace makes a name of only spaces count as missing, the same as null or
            // empty.
            if (string.IsNullOrWhiteSpace(Details.GivenName))
            {
                Details.GivenNameErrorText = Resources.Required;
                valid = false;
            }

            if (string.IsNullOrWhiteSpace(Details.Surname))
            {
                Details.SurnameErrorText = Resources.Required;
                valid = false;
            }

            if (string.IsNullOrWhiteSpace(Details.Gender))
            {
                Details.GenderErrorText = Resources.Required;
                valid = false;
            }

            // Date of birth is checked only for presence; any non-null value passes.
            if (Details.DateOfBirth == null)
            {
                Details.DateOfBirthErrorText = Resources.Required;
                valid = false;
            }

            if (string.IsNullOrWhiteSpace(HomeAddress.Line1))
            {
                HomeLine1ErrorMessage = Resources.Required;
                valid = false;
            }

            if (string.IsNullOrWhiteSpace(HomeAddress.Suburb))
            {
                HomeSuburbErrorMessage = Resources.Required;
                valid = false;
            }

            // A postcode must be present and then be exactly four ASCII digits: "3000" passes,
            // while "300", "30000" and "3000 " fail with the requirements message instead of
            // Required. In .NET, "$" also matches before a final newline, so "3000\n" passes. The
            // two-second timeout makes Regex throw RegexMatchTimeoutException if the match runs
            // longer than that.
            if (string.IsNullOrWhiteSpace(HomeAddress.Postcode))
            {
                HomePostcodeErrorMessage = Resources.Required;
                valid = false;
            }
            else if (!Regex.IsMatch(HomeAddress.Postcode, "^[0-9]{4}$", RegexOptions.None, TimeSpan.FromSeconds(2)))
            {
                HomePostcodeErrorMessage = Resources.PostcodeRequirementsDescription;
                valid = false;
            }

            if (string.IsNullOrWhiteSpace(HomeAddress.StateCode))
            {
                HomeStateErrorMessage = Resources.Required;
                valid = false;
            }

            // The postal instance is written back to the model here because an earlier Validate
            // with the flag on may have set the model's copy to null. The PostalAddress property
            // still holds the user's text, so turning the flag off and validating again restores
            // it.
            if (!PostalAddressAsHomeAddress)
            {
                _model.PostalAddress = PostalAddress;
                if (string.IsNullOrWhiteSpace(PostalAddress.Line1))
                {
                    PostalLine1ErrorMessage = Resources.Required;
                    valid = false;
                }

                if (string.IsNullOrWhiteSpace(PostalAddress.Suburb))
                {
                    PostalSuburbErrorMessage = Resources.Required;
                    valid = false;
                }

                // The postal postcode follows the same two-stage rule as the home postcode:
                // Required when blank, then the requirements message when it is not exactly four
                // digits.
                if (string.IsNullOrWhiteSpace(PostalAddress.Postcode))
                {
                    PostalPostcodeErrorMessage = Resources.Required;
                    valid = false;
                }
                else if (!Regex.IsMatch(PostalAddress.Postcode, "^[0-9]{4}$", RegexOptions.None, TimeSpan.FromSeconds(2)))
                {
                    PostalPostcodeErrorMessage = Resources.PostcodeRequirementsDescription;
                    valid = false;
                }

                if (string.IsNullOrWhiteSpace(PostalAddress.StateCode))
                {
                    PostalStateErrorMessage = Resources.Required;
                    valid = false;
                }
            }
            else
            {
                // Nulling the model's postal address tells later steps that no separate postal
                // address exists. The PostalAddress property keeps its instance and values, so
                // they are not lost if the user turns the flag off again.
                _model.PostalAddress = null;
            }
            return valid;
        }
    }
}
