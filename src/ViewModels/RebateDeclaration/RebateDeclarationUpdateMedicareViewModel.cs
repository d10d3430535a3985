/*
 * Collects and validates Medicare card details for a rebate declaration and returns them in the
 * passed-in RebateDeclarationData. Prepare fills the editable string fields from any details
 * already on the data object. Initialize fetches MedicareDetails from the data service and sets
 * the fixed list of card colours. Update runs Validate, which clears every error message, checks
 * every field and sets a message for each one that fails. Only when every check passes does Update
 * replace the data object's MedicareDetails with a new instance built from the fields and close
 * with that object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration
{
    public class RebateDeclarationUpdateMedicareViewModel : BaseViewModel<RebateDeclarationData, RebateDeclarationData>
    {
        private readonly IMvxNavigationService _navigationService;
        private RebateDeclarationData _model;

        public override string Title => Resources.UpdateMedicareCardDetails;

        public override string Subtitle => Resources.PleaseConfirmYourMedicareCardDetails;

        public override string ScreenName { get; } = "rebate_declaration_update_medicare";

        /// <summary>
        /// Held as typed; spaces are allowed and are removed before checking.
        /// </summary>
        private string _cardNumber;
        public string CardNumber
        {
            get => _cardNumber;
            set
            {
                if (string.Equals(_cardNumber, value, StringComparison.Ordinal)) return;
                _cardNumber = value;
                RaisePropertyChanged(() => CardNumber);
            }
        }

        private string _cardNumberErrorMessage;
        public string CardNumberErrorMessage
        {
            get => _cardNumberErrorMessage;
            set
            {
                if (string.Equals(_cardNumberErrorMessage, value, StringComparison.Ordinal)) return;
                _cardNumberErrorMessage = value;
                RaisePropertyChanged(() => CardNumberErrorMessage);
            }
        }

        /// <summary>
        /// Kept as a string for binding, although MedicareDetails stores it as an int; Prepare
        /// converts it with ToString and Update parses it back.
        /// </summary>
        private string _referenceNumber;
        public string ReferenceNumber
        {
            get => _referenceNumber;
            set
            {
                if (string.Equals(_referenceNumber, value, StringComparison.Ordinal)) return;
                _referenceNumber = value;
                RaisePropertyChanged(() => ReferenceNumber);
            }
        }

        private string _referenceNumberErrorMessage;
        public string ReferenceNumberErrorMessage
        {
            get => _referenceNumberErrorMessage;
            set
            {
                if (string.Equals(_referenceNumberErrorMessage, value, StringComparison.Ordinal)) return;
                _referenceNumberErrorMessage = value;
                RaisePropertyChanged(() => ReferenceNumberErrorMessage);
            }
        }

        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        private string _nameErrorMessage;
        public string NameErrorMessage
        {
            get => _nameErrorMessage;
            set
            {
                if (string.Equals(_nameErrorMessage, value, StringComparison.Ordinal)) return;
                _nameErrorMessage = value;
                RaisePropertyChanged(() => NameErrorMessage);
            }
        }

        private string _expiryDate;
        public string ExpiryDate
        {
            get => _expiryDate;
            set
            {
                if (string.Equals(_expiryDate, value, StringComparison.Ordinal)) return;
                _expiryDate = value;
                RaisePropertyChanged(() => ExpiryDate);
            }
        }

        private string _expiryDateErrorMessage;
        public string ExpiryDateErrorMessage
        {
            get => _expiryDateErrorMessage;
            set
            {
                if (string.Equals(_expiryDateErrorMessage, value, StringComparison.Ordinal)) return;
                _expiryDateErrorMessage = value;
                RaisePropertyChanged(() => ExpiryDateErrorMessage);
            }
        }

        private string _cardColour;
        public string CardColour
        {
            get => _cardColour;
            set
            {
                if (string.Equals(_cardColour, value, StringComparison.Ordinal)) return;
                _cardColour = value;
                RaisePropertyChanged(() => CardColour);
            }
        }

        private string _cardColourErrorMessage;
        public string CardColourErrorMessage
        {
            get => _cardColourErrorMessage;
            set
            {
                if (string.Equals(_cardColourErrorMessage, value, StringComparison.Ordinal)) return;
                _cardColourErrorMessage = value;
                RaisePropertyChanged(() => CardColourErrorMessage);
            }
        }

        /// <summary>
        /// Confirms that everyone on the policy is eligible for Medicare; it is only enforced when
        /// ShowMedicareCoveredAcceptance is true.
        /// </summary>
        private bool _hasAccepted;
        public bool HasAccepted
        {
            get => _hasAccepted;
            set
            {
                if (_hasAccepted == value) return;
                _hasAccepted = value;
                RaisePropertyChanged(() => HasAccepted);
            }
        }

        private string _hasAcceptedErrorMessage;
        public string HasAcceptedErrorMessage
        {
            get => _hasAcceptedErrorMessage;
            set
            {
                if (string.Equals(_hasAcceptedErrorMessage, value, StringComparison.Ordinal)) return;
                _hasAcceptedErrorMessage = value;
                RaisePropertyChanged(() => HasAcceptedErrorMessage);
            }
        }

        /// <summary>
        /// Reads _model, so Prepare must have run with non-null data; the acceptance is asked for
        /// on every policy that is not single.
        /// </summary>
        public bool ShowMedicareCoveredAcceptance => !_model.IsSingle;

        /// <summary>
        /// Holds the details fetched in Initialize and is kept apart from the editable fields,
        /// which Prepare fills from the passed-in data instead.
        /// </summary>
        private MedicareDetails _medicareDetails;
        public MedicareDetails MedicareDetails
        {
            get => _medicareDetails;
            private set
            {
                if (Equals(_medicareDetails, value)) return;
                _medicareDetails = value;
                RaisePropertyChanged(() => MedicareDetails);
            }
        }

        /// <summary>
        /// Missing rebate settings count as false, which hides the colour picker and makes
        /// CardColour optional in Validate.
        /// </summary>
        public bool ShowMedicareCardColour => GlobalSettings.RebateSettings?.CaptureMedicareCardColour ?? false;

        private IList<string> _medicareCardColours;
        public IList<string> MedicareCardColours
        {
            get => _medicareCardColours;
            private set
            {
                if (Equals(_medicareCardColours, value)) return;
                _medicareCardColours = value;
                RaisePropertyChanged(() => MedicareCardColours);
            }
        }

        private bool PrefillMemberData => GlobalSettings.RebateSettings?.PrefillMemberData ?? false;

        public RebateDeclarationUpdateMedicareViewModel(IMvxNavigationService navigationService, IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(RebateDeclarationData parameter)
        {
            _model = parameter;

            // Nothing is prefilled when the data has no MedicareDetails, so every field stays null
            // and Validate reports it as missing.
            if (_model?.MedicareDetails != null)
            {
                CardNumber = _model.MedicareDetails.CardNumber;
                ReferenceNumber = _model.MedicareDetails.ReferenceNumber?.ToString();
                Name = _model.MedicareDetails.Name;
                ExpiryDate = _model.MedicareDetails.ExpiryDate;
                CardColour = _model.MedicareDetails.CardColour;
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // get medicare details
            var medicareDetails = await DataCall<MedicareDetails>(DataService.GetRebateMedicareDetails);
            // The fetched details go only to MedicareDetails and do not overwrite the fields set
            // by Prepare.
            MedicareDetails = medicareDetails;
            // The colour options are fixed here rather than fetched.
            MedicareCardColours = new List<string> { "Green", "Blue", "Yellow" };
        }

        #region Commands

        public IMvxAsyncCommand UpdateCommand => new MvxAsyncCommand(Update);

        private async Task Update()
        {
            if (Validate())
            {
                // int.Parse is reached only after Validate has accepted ReferenceNumber as an
                // integer from 1 to 9. A new MedicareDetails replaces the old one on the shared
                // data object, so the caller receives the edited values through Close.
                _model.MedicareDetails = new MedicareDetails
                {
                    CardNumber = CardNumber,
                    ReferenceNumber = int.Parse(ReferenceNumber),
                    Name = Name,
                    ExpiryDate = ExpiryDate,
                    CardColour = CardColour
                };
                await Close(_model);
            }
        }

        /// <summary>
        /// Every check runs even after one fails, so all field errors show together; the messages
        /// are reset first so that errors fixed since the last attempt disappear.
        /// </summary>
        private bool Validate()
        {
            var valid = true;

            // reset validation error messages
            CardNumberErrorMessage = string.Empty;
            ReferenceNumberErrorMessage = string.Empty;
            NameErrorMessage = string.Empty;
            ExpiryDateErrorMessage = string.Empty;
            CardColourErrorMessage = string.Empty;
            HasAcceptedErrorMessage = string.Empty;

            if (string.IsNullOrWhiteSpace(CardNumber))
            {
                valid = false;
                CardNumberErrorMessage = Resources.PleaseEnterAValidMedicareCardNumber;
            }
            else
            {
                // Spaces are stripped before the length test, so "2123 45670 1" is accepted as ten
                // digits.
                var trimmedCardNumber = CardNumber.Replace(" ", "");
                if (trimmedCardNumber.Length != 10 || !trimmedCardNumber.All(c => char.IsNumber(c)))
                {
                    valid = false;
                    CardNumberErrorMessage = Resources.PleaseEnterAValidMedicareCardNumber;
                }
                else if (!ValidateMedicareNumber(trimmedCardNumber))
                {
                    valid = false;
                    CardNumberErrorMessage = Resources.PleaseEnterAValidMedicareCardNumber;
                }
            }

            if (string.IsNullOrWhiteSpace(ReferenceNumber))
            {
                valid = false;
                ReferenceNumberErrorMessage = Resources.PleaseEnterAValidReferenceNumber;
            }
            else
            {
                // Must be a single value from 1 to 9, parsed with the invariant culture, so "09"
                // passes as 9 while "0" and "10" fail.
                if (!int.TryParse(ReferenceNumber, NumberStyles.Integer, CultureInfo.InvariantCulture,
                        out var refNumber) || refNumber < 1 || refNumber > 9)
                {
                    valid = false;
                    ReferenceNumberErrorMessage = Resources.PleaseEnterAValidReferenceNumber;
                }
            }

            if (string.IsNullOrWhiteSpace(Name))
            {
                NameErrorMessage = Resources.PleaseEnterAValidMedicareCardName;
                valid = false;
            }
            else
            {
                // The name format is checked only when a regex is configured; without one any
                // non-blank name passes. A match running past the two-second timeout throws
                // RegexMatchTimeoutException instead of returning.
                if (!string.IsNullOrWhiteSpace(GlobalSettings.RebateSettings?.MedicareCardNameRegexValidation)
                    && !Regex.IsMatch(Name, GlobalSettings.RebateSettings.MedicareCardNameRegexValidation, RegexOptions.None, TimeSpan.FromSeconds(2)))
                {
                    NameErrorMessage = Resources.PleaseEnterAValidMedicareCardName;
                    valid = false;
                }
            }

            // ValidateExpiryDate returns an empty string when the date is acceptable, and
            // otherwise the message to show.
            var expiryDateErrorText = ValidateExpiryDate(ExpiryDate);
            if (!string.IsNullOrWhiteSpace(expiryDateErrorText))
            {
                ExpiryDateErrorMessage = expiryDateErrorText;
                valid = false;
            }

            // The colour is required only when the setting shows the picker; otherwise any value,
            // including none, passes.
            var cardColourErrorText = !ShowMedicareCardColour
                ? string.Empty
                : string.IsNullOrWhiteSpace(CardColour)
                    ? Resources.PleaseSelectACardColour
                    : string.Empty;
            if (!string.IsNullOrWhiteSpace(cardColourErrorText))
            {
                CardColourErrorMessage = cardColourErrorText;
                valid = false;
            }

            if (ShowMedicareCoveredAcceptance && !HasAccepted)
            {
                HasAcceptedErrorMessage = "All persons on the policy need to be eligible for Medicare to apply for the rebate.";
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Expects MM/YYYY. The checks before Split require exactly seven characters with a slash
        /// and no dot, so "03/2030" passes them while "3/2030" (six characters) and "03.2030" fail.
        /// </summary>
        private string ValidateExpiryDate(string expiryDate)
        {
            if (string.IsNullOrWhiteSpace(expiryDate))
                return Resources.PleaseEnterAValidMedicareExpiryDate;

            if (expiryDate.Contains("."))
                return Resources.PleaseEnterAValidMedicareExpiryDate;

            if (!expiryDate.Contains("/"))
                return Resources.PleaseEnterAValidMedicareExpiryDate;

            if (expiryDate.Length != 7)
                return Resources.PleaseEnterAValidMedicareExpiryDate;

            // Only the first two parts are read; a value with two slashes such as "1/1/111" still
            // parses as month 1 and year 1, and is then rejected as past.
            var split = expiryDate.Split('/');

            // NumberStyles.Integer also allows surrounding whitespace and a leading sign, so "
            // 3/2030" reaches the month check as 3.
            if (!int.TryParse(split[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var month))
                return Resources.PleaseEnterAValidMedicareExpiryDate;
            if (month > 12 || month < 1)
                return Resources.PleaseEnterAValidMedicareExpiryDate;

            if (!int.TryParse(split[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var year))
                return Resources.PleaseEnterAValidMedicareExpiryDate;
            // Keeps the year inside what DateTime accepts, so the constructor below cannot throw;
            // "3/20300" fits seven characters, but year 20300 is rejected here, as is year 0.
            if (year < DateTime.MinValue.Year || year > DateTime.MaxValue.Year)
                return Resources.PleaseEnterAValidMedicareExpiryDate;

            // A card is valid through the last day of its expiry month: 03/2030 gives 31 Mar 2030,
            // compared with today.
            var expiry = new DateTime(year, month, DateTime.DaysInMonth(year, month));
            // Uses the local date, so a card expiring in the current month is still accepted until
            // that month ends.
            if (expiry.Date.CompareTo(DateTime.Now.Date) < 0)
                return Resources.PleaseEnterAValidMedicareExpiryDate;

            return string.Empty;
        }

        /// <summary>
        /// Checks the Medicare check digit. The first digit must be 2–6, the first eight digits are
        /// weighted 1,3,7,9,1,3,7,9, and the weighted sum mod 10 must equal the ninth digit; later
        /// digits are not checked. For 2123456701 the sum is 2+3+14+27+4+15+42+63 = 170, and 170
        /// mod 10 = 0, which matches the ninth digit 0.
        /// </summary>
        private bool ValidateMedicareNumber(string medicareNo)
        {
            // Any character outside ASCII 0–9 is dropped here. Validate's char.IsNumber also
            // admits other Unicode digits, and dropping them shortens the string so it fails the
            // length test.
            medicareNo = Regex.Replace(medicareNo, "[^0-9 ]", "", RegexOptions.None, TimeSpan.FromSeconds(2)).Replace(" ", "");

            // Validate only passes ten-digit strings, so the eleven-digit case is not reached from
            // there.
            if (medicareNo.Length == 10 || medicareNo.Length == 11)
            {
                var medicareMatch = Regex.Match(
                    medicareNo,
                    @"^([2-6]\d{7})(\d)", RegexOptions.None, TimeSpan.FromSeconds(2));

                if (medicareMatch.Success)
                {
                    var num = medicareMatch.Groups[1].Value;
                    var check = int.Parse(medicareMatch.Groups[2].Value);
                    var weights = new[] { 1, 3, 7, 9, 1, 3, 7, 9 };
                    var weightedSum = 0;
                    for (var i = 0; i < weights.Length; i++)
                    {
                        weightedSum += int.Parse(num[i].ToString()) * weights[i];
                    }

                    return weightedSum % 10 == check;
                }
            }

            return false;
        }
        #endregion
    }
}
