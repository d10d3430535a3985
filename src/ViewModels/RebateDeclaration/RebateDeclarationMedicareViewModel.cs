/*
 * Drives the Medicare card step of the rebate declaration flow. Prepare receives the shared
 * RebateDeclarationData and restores any card details already saved in it. Initialize then fetches
 * the member's Medicare details from the data service, may prefill the fields from them, and sets
 * up the colour choices. The bound string properties hold the user's raw input. NextCommand runs
 * Validate, which fills the per-field error messages. Only when every check passes is a new
 * MedicareDetails written back to the shared model and the flow moved on to the income or
 * your-details screen, depending on the rebate settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration
{
    public class RebateDeclarationMedicareViewModel : BaseViewModel<RebateDeclarationData>
    {
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Shared declaration data passed in by Prepare and handed on to the next screen; Steps,
        /// ShowMedicareCoveredAcceptance and Next all read it, so it must be set before they are
        /// used.
        /// </summary>
        private RebateDeclarationData _model;

        public override string Title => Resources.RebateDeclaration;
        public override string Subtitle => Resources.PleaseConfirmYourMedicareCardDetails;

        public override string ScreenName => "rebate_declaration_medicare";

        public override string[] Steps => StepsHelper.RebateDeclaration(_model.IsSingle, GlobalSettings.RebateSettings.ShowPolicyDetailsStep, GlobalSettings.RebateSettings.ShowMedicareDetailsBeforeIncomeTier);
        /// <summary>
        /// Position of this screen in the step indicator, which shifts with two settings: with
        /// Medicare shown before the income tier and the policy details step enabled the result is
        /// 3, with neither it is 2, and with policy details but Medicare after the income tier it
        /// is 4.
        /// </summary>
        public override int CurrentStep
        {
            get
            {
                if (!GlobalSettings.RebateSettings.ShowMedicareDetailsBeforeIncomeTier)
                {
                    if (GlobalSettings.RebateSettings.ShowPolicyDetailsStep)
                    {
                        return 4;
                    }
                    return 3;
                }
                if (GlobalSettings.RebateSettings.ShowPolicyDetailsStep)
                {
                    return 3;
                }
                return 2;
            }
        }


        private string _cardNumber;
        /// <summary>
        /// The setters below share one pattern: an ordinal comparison skips the change notification
        /// when the value is unchanged, so re-assigning the same text, as Prepare and Initialize
        /// may do, raises nothing.
        /// </summary>
        public string CardNumber
        {
            get => _cardNumber;
            set
            {
                if (string.Equals(_cardNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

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
                if (string.Equals(_cardNumberErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cardNumberErrorMessage = value;
                RaisePropertyChanged(() => CardNumberErrorMessage);
            }
        }

        private string _referenceNumber;
        /// <summary>
        /// Kept as text so the entry field can hold anything typed; Validate checks that it is a
        /// whole number from 1 to 9 before Next parses it into the integer stored on
        /// MedicareDetails.
        /// </summary>
        public string ReferenceNumber
        {
            get => _referenceNumber;
            set
            {
                if (string.Equals(_referenceNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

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
                if (string.Equals(_referenceNumberErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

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
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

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
                if (string.Equals(_nameErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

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
                if (string.Equals(_expiryDate, value, StringComparison.Ordinal))
                {
                    return;
                }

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
                if (string.Equals(_expiryDateErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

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
                if (string.Equals(_cardColour, value, StringComparison.Ordinal))
                {
                    return;
                }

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
                if (string.Equals(_cardColourErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cardColourErrorMessage = value;
                RaisePropertyChanged(() => CardColourErrorMessage);
            }
        }

            /// <summary>
            /// True for any policy that is not single, in which case Validate also requires
            /// HasAccepted.
            /// </summary>
            public bool ShowMedicareCoveredAcceptance => !_model.IsSingle;

        private bool _hasAccepted;
        public bool HasAccepted
        {
            get => _hasAccepted;
            set
            {
                if (_hasAccepted == value)
                {
                    return;
                }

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
                if (string.Equals(_hasAcceptedErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _hasAcceptedErrorMessage = value;
                RaisePropertyChanged(() => HasAcceptedErrorMessage);
            }
        }

        private MedicareDetails _medicareDetails;

        /// <summary>
        /// Holds the details returned by the data service in Initialize, not the user's entries;
        /// the card number on this object may have been blanked when prefilling of it is not
        /// allowed.
        /// </summary>
        public MedicareDetails MedicareDetails
        {
            get => _medicareDetails;
            private set
            {
                if (Equals(_medicareDetails, value))
                {
                    return;
                }

                _medicareDetails = value;
                RaisePropertyChanged(() => MedicareDetails);
            }
        }

        /// <summary>
        /// False when rebate settings are absent; when true, Validate requires a colour and
        /// Initialize defaults it to Green.
        /// </summary>
        public bool ShowMedicareCardColour => GlobalSettings.RebateSettings?.CaptureMedicareCardColour ?? false;

        private IList<string> _medicareCardColours;

        public IList<string> MedicareCardColours
        {
            get => _medicareCardColours;
            private set
            {
                if (Equals(_medicareCardColours, value))
                {
                    return;
                }

                _medicareCardColours = value;
                RaisePropertyChanged(() => MedicareCardColours);
            }
        }

        /// <summary>
        /// Decides whether Initialize copies the fetched details into the editable fields.
        /// </summary>
        public bool PrefillMemberData => GlobalSettings.RebateSettings?.PrefillMemberData ?? false;

        public RebateDeclarationMedicareViewModel(IMvxNavigationService navigationService, IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Restores what the user entered earlier when the shared model already carries Medicare
        /// details, for example on coming back to this screen; the stored reference number is
        /// turned back into text for the field.
        /// </summary>
        public override void Prepare(RebateDeclarationData parameter)
        {
            _model = parameter;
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
            // Fetched on every initialization, even when Prepare has already restored saved
            // entries.
            MedicareDetails = await this.DataCall(DataService.GetRebateMedicareDetails);
            // Without settings, or when number prefilling is not allowed, the fetched card number
            // is cleared so it is not copied into CardNumber below, while the other fetched fields
            // remain usable.
            if (GlobalSettings.RebateSettings == null || !GlobalSettings.RebateSettings.AllowMedicareNumberPrefilling)
            {
                if (!string.IsNullOrWhiteSpace(MedicareDetails?.CardNumber))
                {
                    MedicareDetails.CardNumber = "";
                }
            }
            if (PrefillMemberData)
            {
                // Saved entries from the shared model take priority: the fetched data fills the
                // fields only when Prepare restored nothing.
                if (_model?.MedicareDetails == null && MedicareDetails != null)
                {
                    CardNumber = MedicareDetails.CardNumber;
                    ReferenceNumber = MedicareDetails.ReferenceNumber?.ToString();
                    Name = MedicareDetails.Name;
                    ExpiryDate = MedicareDetails.ExpiryDate;
                    CardColour = MedicareDetails.CardColour;
                }
            }

            // The three choices offered to the colour picker; the default assigned below is the
            // first of them.
            MedicareCardColours = new List<string> { "Green", "Blue", "Yellow" };

            // If no card colour is selected by default it's going to be Green
            if (ShowMedicareCardColour)
            {
                if (string.IsNullOrWhiteSpace(CardColour))
                {
                    CardColour = "Green";
                }
            }
        }

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);
        private async Task Next()
        {
            if (Validate())
            {
                // Validate has already confirmed that the reference number parses as an integer
                // from 1 to 9. The card number is stored as typed, including any spaces that
                // validation removed only for checking.
                _model.MedicareDetails = new MedicareDetails
                {
                    CardNumber = CardNumber,
                    ReferenceNumber = int.Parse(ReferenceNumber),
                    Name = Name,
                    ExpiryDate = ExpiryDate,
                    CardColour = CardColour
                };
                // The flow order setting picks the next screen: the income screen when Medicare
                // details come before the income tier, otherwise the your-details screen.
                if (GlobalSettings.RebateSettings.ShowMedicareDetailsBeforeIncomeTier)
                    await _navigationService.Navigate<RebateDeclarationIncomeViewModel, RebateDeclarationData>(_model);
                else
                    await _navigationService.Navigate<RebateDeclarationYourDetailsViewModel, RebateDeclarationData>(_model);
            }
        }

        /// <summary>
        /// Checks every field instead of stopping at the first failure, so the user sees all
        /// problems at once; the result is true only if no check set valid to false.
        /// </summary>
        private bool Validate()
        {
            bool valid = true;

            // Every message is cleared first so that errors from an earlier attempt disappear once
            // corrected.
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
                // Spaces are allowed in the entered number; for example "2123 45670 1" becomes
                // "2123456701", ten characters, before the length and digit checks.
                string cardNumber = CardNumber.Replace(" ", "");
                // char.IsNumber also accepts digits outside 0–9; ValidateMedicareNumber removes
                // those, leaving fewer than ten characters, so such input still fails there.
                if (cardNumber.Length != 10 || !cardNumber.All((c) => { return char.IsNumber(c); }))
                {
                    valid = false;
                    CardNumberErrorMessage = Resources.PleaseEnterAValidMedicareCardNumber;
                }
                else if (!ValidateMedicareNumber(cardNumber))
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
                // Parsing uses the invariant culture, and only the single values 1 through 9 are
                // accepted; "0", "10" or non-numeric text all give the same message.
                if (!int.TryParse(ReferenceNumber, NumberStyles.Integer, CultureInfo.InvariantCulture, out var referenceNumber)
                    || referenceNumber < 1 || referenceNumber > 9)
                {
                    valid = false;
                    ReferenceNumberErrorMessage = Resources.PleaseEnterAValidReferenceNumber;
                }
            }

            // A name is required; when the settings carry a pattern, the name must also match it,
            // with matching limited to two seconds.
            if (string.IsNullOrWhiteSpace(Name))
            {
                NameErrorMessage = Resources.PleaseEnterAValidMedicareCardName;
                valid = false;
            }
            else if (!string.IsNullOrWhiteSpace(GlobalSettings.RebateSettings?.MedicareCardNameRegexValidation) && !Regex.IsMatch(Name, GlobalSettings.RebateSettings.MedicareCardNameRegexValidation, RegexOptions.None, TimeSpan.FromSeconds(2)))
            {
                NameErrorMessage = Resources.PleaseEnterAValidMedicareCardName;
                valid = false;
            }

            // ValidateExpiryDate returns an empty string for a valid date and the error text
            // otherwise.
            var expiryMessage = ValidateExpiryDate(ExpiryDate);
            if (!string.IsNullOrWhiteSpace(expiryMessage))
            {
                ExpiryDateErrorMessage = expiryMessage;
                valid = false;
            }
            else if (!string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(GlobalSettings.RebateSettings?.MedicareCardNameRegexValidation) && !Regex.IsMatch(Name, GlobalSettings.RebateSettings.MedicareCardNameRegexValidation, RegexOptions.None, TimeSpan.FromSeconds(2)))
            {
                NameErrorMessage = Resources.PleaseEnterAValidMedicareCardName;
                valid = false;
            }

            // A colour is required only when the colour picker is shown.
            var medicareCardColourMessage = ShowMedicareCardColour && string.IsNullOrWhiteSpace(CardColour) ? Resources.PleaseSelectACardColour : string.Empty;
            if (!string.IsNullOrWhiteSpace(medicareCardColourMessage))
            {
                CardColourErrorMessage = medicareCardColourMessage;
                valid = false;
            }

            // Couples and families must confirm that everyone is eligible for Medicare; single
            // policies skip this check.
            if (ShowMedicareCoveredAcceptance && !HasAccepted)
            {
                HasAcceptedErrorMessage = "All persons on the policy need to be eligible for Medicare to apply for the rebate.";
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Accepts only the seven-character form MM/YYYY for a card whose month has not yet ended,
        /// and every other path returns the same error message. For example, "02/2030" passes up to
        /// the end of February 2030, while "2/2030" (six characters) and "02.2030" fail.
        /// </summary>
        private string ValidateExpiryDate(string expiryDate)
        {
            if (string.IsNullOrWhiteSpace(expiryDate))
            {
                return Resources.PleaseEnterAValidMedicareExpiryDate;
            }

            if (expiryDate.Contains("."))
            {
                return Resources.PleaseEnterAValidMedicareExpiryDate;
            }

            if (!expiryDate.Contains("/"))
            {
                return Resources.PleaseEnterAValidMedicareExpiryDate;
            }

            if (expiryDate.Length == 7)
            {
                // Only the first two pieces are read; with the length fixed at seven and a slash
                // present, "02/2030" gives month "02" and year "2030".
                var parts = expiryDate.Split('/');
                if (int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var month))
                {
                    // Months below 1 and above 12 are rejected here, before the DateTime
                    // constructor would throw on them.
                    if (month > 12 || month < 1)
                    {
                        return Resources.PleaseEnterAValidMedicareExpiryDate;
                    }
                    else
                    {
                        if (int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var year))
                        {
                            // The year bounds keep the DateTime constructor below from throwing;
                            // for example, "1/20301" splits into month 1 and year 20301, which is
                            // above 9999 and is rejected here.
                            if (year < DateTime.MinValue.Year || year > DateTime.MaxValue.Year)
                            {
                                return Resources.PleaseEnterAValidMedicareExpiryDate;
                            }

                            // A card is valid through the last day of its expiry month. "02/2030"
                            // becomes 28 Feb 2030 (the last day of that month), so it stays valid
                            // until that date has passed.
                            var expiryDateTime = new DateTime(year, month, DateTime.DaysInMonth(year, month)).Date;
                            // Only a strictly earlier date fails, so on the last day of the expiry
                            // month the card is still accepted.
                            if (expiryDateTime.CompareTo(DateTime.Now.Date) < 0)
                            {
                                return Resources.PleaseEnterAValidMedicareExpiryDate;
                            }

                            return string.Empty;
                        }

                        return Resources.PleaseEnterAValidMedicareExpiryDate;
                    }
                }

                return Resources.PleaseEnterAValidMedicareExpiryDate;
            }

            return Resources.PleaseEnterAValidMedicareExpiryDate;
        }

        /// <summary>
        /// Applies a check-digit rule. After everything but digits is removed, the first digit must
        /// be 2–6, and the ninth digit must equal the weighted sum of the first eight modulo 10,
        /// using the weights 1, 3, 7, 9 repeated. Digits after the ninth are not checked.
        /// </summary>
        private bool ValidateMedicareNumber(string medicareNo)
        {
            medicareNo = Regex.Replace(medicareNo, "[^0-9 ]", "", RegexOptions.None, TimeSpan.FromSeconds(2)).Replace(" ", "");

            // Ten or eleven digits are accepted here, although Validate only calls this with
            // exactly ten.
            if (medicareNo.Length == 10 || medicareNo.Length == 11)
            {
                Match match = Regex.Match(medicareNo, "^([2-6]\\d{7})(\\d)", RegexOptions.None, TimeSpan.FromSeconds(2));
                if (match.Success)
                {
                    string firstEightDigits = match.Groups[1].Value;
                    int checkCharacter = int.Parse(match.Groups[2].Value);

                    int[] weights = { 1, 3, 7, 9, 1, 3, 7, 9 };
                    int checkSum = 0;

                    for (int i = 0; i < weights.Length; i++)
                    {
                        // Worked example for 2123456701: 2·1 + 1·3 + 2·7 + 3·9 + 4·1 + 5·3 + 6·7 +
                        // 7·9 = 170, and 170 mod 10 = 0, which matches the ninth digit 0, so the
                        // number passes.
                        checkSum += int.Parse(firstEightDigits[i].ToString()) * weights[i];
                    }

                    return (checkSum % 10) == checkCharacter;
                }
            }
            return false;
        }
    }
}
