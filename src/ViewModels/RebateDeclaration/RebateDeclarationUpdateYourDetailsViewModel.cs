/*
 * Collects and checks the policy holder's personal details, home and postal addresses and phone
 * number, editing the RebateDeclarationData passed in by navigation in place. Initialize loads
 * state codes and rebate declaration details, then binds each section either to the model's
 * existing object or to a new empty one it attaches to the model, so edits made through the bound
 * properties land directly on the model. Update runs Validate, which resets the error messages,
 * sets one for each failing field and decides whether the postal address is kept or removed,
 * before Close returns the model. Prepare must run first, because Initialize reads and writes
 * _model.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration
{
    public class RebateDeclarationUpdateYourDetailsViewModel : BaseViewModel<RebateDeclarationData, RebateDeclarationData>
    {
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Set only by Prepare and never defaulted, so Initialize and Validate rely on Prepare
        /// having received a non-null model.
        /// </summary>
        private RebateDeclarationData _model;
        private RebateDeclarationPerson _details;
        private RebateDeclarationDetails _rebateDeclarationDetails;
        private Address _homeAddress;
        private Address _postalAddress;
        /// <summary>
        /// When true, Validate skips the postal fields and removes the postal address from the
        /// model. When false, the postal fields are checked and kept.
        /// </summary>
        private bool _postalAddressAsHomeAddress;
        private PhoneNumber _phoneNumber;
        private IList<string> _stateCodes;
        /// <summary>
        /// Each of these messages is null while its field passes. Validate resets all eight before
        /// checking again.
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
        public override string ScreenName => "rebate_declaration_update_your_details";

        public RebateDeclarationPerson Details
        {
            get => _details;
            set
            {
                if (Equals(_details, value))
                {
                    return;
                }

                _details = value;
                RaisePropertyChanged(() => Details);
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
                RaisePropertyChanged(() => RebateDeclarationDetails);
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
                RaisePropertyChanged(() => HomeAddress);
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
                RaisePropertyChanged(() => PostalAddress);
            }
        }

        public bool PostalAddressAsHomeAddress
        {
            get => _postalAddressAsHomeAddress;
            set
            {
                if (_postalAddressAsHomeAddress == value)
                {
                    return;
                }

                _postalAddressAsHomeAddress = value;
                RaisePropertyChanged(() => PostalAddressAsHomeAddress);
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
                RaisePropertyChanged(() => PhoneNumber);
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
                RaisePropertyChanged(() => StateCodes);
            }
        }

        public string HomeLine1ErrorMessage
        {
            get => _homeLine1ErrorMessage;
            private set
            {
                if (string.Equals(_homeLine1ErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _homeLine1ErrorMessage = value;
                RaisePropertyChanged(() => HomeLine1ErrorMessage);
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
                RaisePropertyChanged(() => HomeSuburbErrorMessage);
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
                RaisePropertyChanged(() => HomePostcodeErrorMessage);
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
                RaisePropertyChanged(() => HomeStateErrorMessage);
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
                RaisePropertyChanged(() => PostalLine1ErrorMessage);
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
                RaisePropertyChanged(() => PostalSuburbErrorMessage);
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
                RaisePropertyChanged(() => PostalPostcodeErrorMessage);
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
                RaisePropertyChanged(() => PostalStateErrorMessage);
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
                RaisePropertyChanged(() => PhoneNumberErrorText);
            }
        }

        /// <summary>
        /// The null-conditional access makes missing rebate settings count as false, so in that
        /// case no phone number is copied from the fetched details.
        /// </summary>
        private bool PrefillMemberData => GlobalSettings.RebateSettings?.PrefillMemberData ?? false;

        public RebateDeclarationUpdateYourDetailsViewModel(
            IMvxNavigationService navigationService,
            IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(RebateDeclarationData parameter)
        {
            // Stored as given, with no null fallback. Callers must pass a model, because
            // Initialize and Validate write to it without checking.
            _model = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            var stateCodes = await DataCall(DataService.GetStateCodes);
            StateCodes = stateCodes;

            // These details are fetched on every Initialize and replace whatever details the model
            // already held.
            var rebateDeclarationDetails = await DataCall(DataService.GetRebateDeclarationDetails);
            RebateDeclarationDetails = rebateDeclarationDetails;
            _model.RebateDeclarationDetails = RebateDeclarationDetails;

            // Reusing the model's object lets a member who returns to this step see what they
            // typed before. Otherwise a new empty person is created and attached, so later edits
            // are stored on the model.
            if (_model.PolicyHolder != null)
            {
                Details = _model.PolicyHolder;
            }
            else
            {
                Details = new RebateDeclarationPerson();
                _model.PolicyHolder = Details;
            }

            if (_model.HomeAddress != null)
            {
                HomeAddress = _model.HomeAddress;
            }
            else
            {
                HomeAddress = new Address();
                _model.HomeAddress = HomeAddress;
            }

            // Worked out before the null handling below, so it reflects the incoming model. A
            // missing postal address, or one whose Formatted text is blank (for example "  "),
            // starts the toggle on. After the next block the model always holds a PostalAddress
            // object, so moving this line later would always start the toggle off.
            PostalAddressAsHomeAddress = _model.PostalAddress == null || string.IsNullOrWhiteSpace(_model.PostalAddress.Formatted);

            if (_model.PostalAddress != null)
            {
                PostalAddress = _model.PostalAddress;
            }
            else
            {
                PostalAddress = new Address();
                _model.PostalAddress = PostalAddress;
            }

            if (_model.PhoneNumber != null)
            {
                PhoneNumber = _model.PhoneNumber;
            }
            else
            {
                PhoneNumber = new PhoneNumber();
                _model.PhoneNumber = PhoneNumber;

                // Prefill happens only when the model had no phone number, so a number entered
                // earlier is never overwritten. Only Number is copied onto the new object; the
                // fetched PhoneNumber instance is not shared with the model.
                if (PrefillMemberData)
                {
                    if (RebateDeclarationDetails?.PhoneNumber != null)
                    {
                        PhoneNumber.Number = RebateDeclarationDetails.PhoneNumber.Number;
                    }
                }
            }
        }

        public IMvxAsyncCommand UpdateCommand => new MvxAsyncCommand(Update);

        private async Task Update()
        {
            // Close runs only when Validate returns true. On failure the screen stays open showing
            // the bound error messages.
            if (Validate())
            {
                await Close(_model);
            }
        }

        private bool Validate()
        {
            // Every check runs instead of stopping at the first failure, so each invalid field
            // shows its message at once.
            var valid = true;

            // The person's error texts live on the RebateDeclarationPerson object and the address
            // ones on this view model. Both sets are cleared so messages from an earlier attempt
            // vanish for fields that are now filled.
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

            if (!Details.DateOfBirth.HasValue)
            {
                Details.DateOfBirthErrorText = Resources.Required;
                valid = false;
            }

            // Home address fields are checked whatever the toggle says, because the home address
            // is always sent.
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

            // A blank postcode gets the Required message, and only a non-blank one reaches the
            // format check, so a field shows at most one message. The pattern demands exactly four
            // digits, so "2000" passes while "200" or "20a0" gets PostcodeRequirementsDescription.
            // The two-second timeout makes IsMatch throw RegexMatchTimeoutException instead of
            // running without limit.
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

            // Runs whether or not earlier checks failed, so after every attempt the model's postal
            // address follows the toggle.
            if (!PostalAddressAsHomeAddress)
            {
                // Reattaches the bound postal address, undoing a null left by an earlier attempt
                // made with the toggle on.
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

                // Uses the same blank-then-four-digit order as the home postcode.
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
                // The caller receives no postal address even if postal fields were typed. The
                // PostalAddress object stays on the view model, so turning the toggle off and
                // submitting again restores what was typed.
                _model.PostalAddress = null;
            }

            return valid;
        }
    }
}
