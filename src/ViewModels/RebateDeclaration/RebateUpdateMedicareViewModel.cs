/*
 * Collects and checks a member's Medicare card details for the rebate declaration, then submits
 * them. Prepare copies the passed details into the editable fields but leaves the card number
 * blank, so it has to be typed again. Initialize then replaces MedicareDetails with the copy
 * fetched from DataService, without touching those fields, and sets the fixed colour list. Update
 * runs Validate, which sets a message on each failing field. Only when every check passes does it
 * build a new MedicareDetails from the fields, send it, and close with it after logging an
 * analytics event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Fusion.MobileHealthFund.Core.Constants;
using Fusion.MobileHealthFund.Core.Extensions;
using Fusion.MobileHealthFund.Core.Models;

namespace Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration
{
    public class RebateUpdateMedicareViewModel : BaseViewModel<MedicareDetails, MedicareDetails>
    {
        private readonly IMvxNavigationService _navigationService;
        private bool _isSingle;

        public override string Title => Resources.UpdateMedicareCardDetails;

        public override string Subtitle => Resources.PleaseConfirmYourMedicareCardDetails;

        public override string ScreenName => "rebate_update_medicare";

        private string _cardNumber;

        public string CardNumber
        {
            get => _cardNumber;
            set
            {
                // The comparison is ordinal, so a change in letter case alone is still treated as
                // a change and raised.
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
        
        private MedicareDetails _medicareDetails;
        
        /// <summary>
        /// Holds the passed details first, then the fetched ones after Initialize, and finally the
        /// object built by Update. UpdateSuccessful closes with whichever one is held at that
        /// point.
        /// </summary>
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
        /// Off when RebateSettings or its flag is missing. When it is on, Validate requires a
        /// colour to be chosen.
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
        public RebateUpdateMedicareViewModel(IMvxNavigationService navigationService, IBvmConstructor bvmConstructor) 
            : base(bvmConstructor)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(MedicareDetails parameter)
        {
            // A null parameter is stored as it is and leaves every editable field unset.
            MedicareDetails = parameter;
            
            if (MedicareDetails != null)
            {
                // The card number is always cleared instead of prefilled, so Validate fails until
                // the user enters one.
                CardNumber = "";
                // A null reference number on the model becomes a null string, which Validate
                // rejects as blank.
                ReferenceNumber = MedicareDetails.ReferenceNumber?.ToString();
                Name = MedicareDetails.Name;
                ExpiryDate = MedicareDetails.ExpiryDate;
                CardColour = MedicareDetails.CardColour;
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            
            // The fetched result overwrites the details stored by Prepare, but the editable fields
            // are not refilled from it.
            var rebateDetails = await DataCall(DataService.GetRebateMedicareDetails);

            MedicareDetails = rebateDetails;

            // The colour choices are the three fixed names given here and are set after the fetch.
            MedicareCardColours = new List<string> {"Green", "Blue", "Yellow"};
        }

        public IMvxAsyncCommand UpdateCommand => new MvxAsyncCommand(Update);
        
        private async Task Update()
        {
            if (Validate())
            {
                // The reference number is parsed without a guard because Validate has already
                // accepted it only as a whole number from 1 to 9. The card number is stored as
                // typed, spaces included.
                MedicareDetails = new MedicareDetails
                {
                    CardNumber = CardNumber,
                    ReferenceNumber = int.Parse(ReferenceNumber),
                    Name = Name,
                    ExpiryDate = ExpiryDate,
                    CardColour = CardColour
                };
                
                // The same object is sent to the service and later returned by UpdateSuccessful
                // when the screen closes.
                await base.DataCall(ct => DataService.UpdateRebateMedicareDetails(MedicareDetails, ct),
                    UpdateSuccessful);
            }
        }

        private async Task UpdateSuccessful()
        {
            AnalyticsService.LogEvent("rebate_update_medicare_successful");

            await Close(MedicareDetails);
        }

        private bool Validate()
        {
            // Every field is checked even after an earlier one fails, so the view can show all the
            // messages at once. The four messages cleared below are reset before the checks run.
            var isValid = true;

            CardNumberErrorMessage = string.Empty;
            ReferenceNumberErrorMessage = string.Empty;
            NameErrorMessage = string.Empty;
            ExpiryDateErrorMessage = string.Empty;
                
            if (string.IsNullOrWhiteSpace(CardNumber))
            {
                isValid = false;
                CardNumberErrorMessage = Resources.PleaseEnterAValidMedicareCardNumber;
            }
            else
            {
                // Spaces are removed before checking, so "2123 45670 1" counts as the ten digits
                // 2123456701.
                var medicareCardNumber = CardNumber.Replace(" ", "");

                // Length and characters are checked before the checksum. char.IsNumber also
                // accepts non-ASCII numerals, but ValidateMedicareNumber strips anything outside 0
                // to 9, so such input then fails that method's length test.
                if (medicareCardNumber.Length != 10 || !medicareCardNumber.All(c => char.IsNumber(c)))
                {
                    isValid = false;
                    CardNumberErrorMessage = Resources.PleaseEnterAValidMedicareCardNumber;
                }
                else if (!ValidateMedicareNumber(medicareCardNumber))
                {
                    isValid = false;
                    CardNumberErrorMessage = Resources.PleaseEnterAValidMedicareCardNumber;
                }
            }

            if (string.IsNullOrWhiteSpace(ReferenceNumber))
            {
                isValid = false;
                ReferenceNumberErrorMessage = Resources.PleaseEnterAValidReferenceNumber;
            }
            else
            {
                // The value is parsed with the invariant culture and must lie from 1 to 9, so "0",
                // "10" and "a" all fail.
                if (!int.TryParse(ReferenceNumber, System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out int value) || value < 1 || value > 9)
                {
                    isValid = false;
                    ReferenceNumberErrorMessage = Resources.PleaseEnterAValidReferenceNumber;
                }
            }

            // A blank name fails outright. Otherwise, when RebateSettings supplies a pattern, the
            // name must match it, and after two seconds Regex.IsMatch throws
            // RegexMatchTimeoutException instead of returning.
            if (string.IsNullOrWhiteSpace(Name))
            {
                NameErrorMessage = Resources.PleaseEnterAValidMedicareCardName;
                isValid = false;
            }
            else if (!string.IsNullOrWhiteSpace(GlobalSettings.RebateSettings?.MedicareCardNameRegexValidation) &&
                     !Regex.IsMatch(Name, GlobalSettings.RebateSettings.MedicareCardNameRegexValidation,
                         RegexOptions.None, TimeSpan.FromSeconds(2)))
            {
                NameErrorMessage = Resources.PleaseEnterAValidMedicareCardName;
                isValid = false;
            }
            
            // An empty result means the date is valid. Any other value is the message to show.
            var dateError = ValidateExpiryDate(ExpiryDate);

            if (!string.IsNullOrWhiteSpace(dateError))
            {
                ExpiryDateErrorMessage = dateError;
                isValid = false;
            }

            // A card colour is required only when ShowMedicareCardColour is on.
            var medicareCardColourError = ShowMedicareCardColour && string.IsNullOrWhiteSpace(CardColour) ? 
                Resources.PleaseSelectACardColour : string.Empty;

            if (!string.IsNullOrWhiteSpace(medicareCardColourError))
            {
                CardColourErrorMessage = medicareCardColourError;
                isValid = false;
            }

            if (!HasAccepted)
            {
                HasAcceptedErrorMessage = Resources.YouMustDeclareTheAboveIsCorrect;
                isValid = false;
            }
            
            return isValid;
        }

        /// <summary>
        /// Expects a seven-character month/year string such as 03/2030, containing a slash and no
        /// dot, whose month has not fully passed. Success returns an empty string, and every
        /// failing path returns the same invalid-date message.
        /// </summary>
        private string ValidateExpiryDate(string expiryDate)
        {
            if (string.IsNullOrWhiteSpace(expiryDate))
            {
                return Resources.PleaseEnterAValidMedicareExpiryDate;
            }

            // A dot is rejected outright, so "03.2030" fails even though it is seven characters
            // long.
            if (expiryDate.Contains('.'))
            {
                return Resources.PleaseEnterAValidMedicareExpiryDate;
            }
            
            if (!expiryDate.Contains('/'))
            {
                return Resources.PleaseEnterAValidMedicareExpiryDate;
            }
            
            // Length 7 alone does not fix the slash position; "1/20271" splits to month 1 and year
            // 20271, which the year range check rejects.
            if (expiryDate.Length == 7)
            {
                var expiryDateParts = expiryDate.Split('/');

                if (int.TryParse(expiryDateParts[0], System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out int month))
                {
                    if (month > 12 || month < 1)
                    {
                        return Resources.PleaseEnterAValidMedicareExpiryDate;
                    }
                
                    if (int.TryParse(expiryDateParts[1], System.Globalization.NumberStyles.Integer,
                        System.Globalization.CultureInfo.InvariantCulture, out int year))
                    {
                        // This range check keeps the DateTime constructor from throwing on years
                        // outside 1 to 9999.
                        if (year < DateTime.MinValue.Year || year > DateTime.MaxValue.Year)
                        {
                            return Resources.PleaseEnterAValidMedicareExpiryDate;
                        }

                        // The number of days in the month gives the last day:
                        // 02/2028 becomes 29 Feb 2028.
                        var dateObj = new DateTime(year, month, DateTime.DaysInMonth(year, month)).Date;
                        // Only dates are compared, not times. A card whose month is the current
                        // month still passes, because that month's last day is not yet before
                        // today, while last month's card fails.
                        var datePassed = dateObj.CompareTo(DateTime.Now.Date) < 0;

                        if (datePassed)
                        {
                            return Resources.PleaseEnterAValidMedicareExpiryDate;
                        }

                        return string.Empty;
                    }
                }

                // Reached when either the month or the year part fails to parse as an integer.
                return Resources.PleaseEnterAValidMedicareExpiryDate;
            }

            // Any length other than seven ends here.
            return Resources.PleaseEnterAValidMedicareExpiryDate;
        }

        /// <summary>
        /// Applies the Medicare checksum. The first digit must be 2 to 6, the first eight digits
        /// are weighted and summed, and the ninth digit must equal that sum modulo 10. Digits after
        /// the ninth are not checked.
        /// </summary>
        private bool ValidateMedicareNumber(string medicareNo)
        {
            // Removes characters other than digits and spaces, then the spaces. Input coming from
            // Validate is already ten plain digits, so nothing changes in that case.
            medicareNo = Regex.Replace(medicareNo, "[^0-9 ]", "", RegexOptions.None, TimeSpan.FromSeconds(2))
                .Replace(" ", ""); //strip invalid values
            
            // Ten or eleven digits are allowed, and whatever follows the ninth digit has no effect
            // on the result.
            if (medicareNo.Length == 10 ||  medicareNo.Length == 11)
            {
                // The pattern is anchored only at the start, so a leading 0, 1, 7, 8 or 9 fails.
                // It splits the first nine digits into the eight-digit base and the check digit.
                var match = Regex.Match(medicareNo, @"^([2-6]\d{7})(\d)", RegexOptions.None, TimeSpan.FromSeconds(2));
                
                if (match.Success)
                {
                    //8 digit meidcare card number (without individual reference number)
                    var baseNumber = match.Groups[1].Value; 
                    
                    //check digit
                    var checkDigit = int.Parse(match.Groups[2].Value);

                    //Multiply each of the first eight digits of the Medicare card number by 1, 3, 7, 9, 1, 3, 7, 9 respectively, add up the resulting eight numbers and divide by 10. 

                    var checkList = new[] {1, 3, 7, 9, 1, 3, 7, 9};
                    var sum = 0;

                    // For 2123456701 the weighted digits are 2, 3, 14, 27, 4, 15, 42 and 63, which
                    // total 170. Since 170 % 10 is 0 and the ninth digit is 0, the number passes.
                    for (int i = 0; i < checkList.Length; i++)
                        sum = sum + (int.Parse(baseNumber[i].ToString()) * checkList[i]);

                    // If the remainder of this calculation is equal to the check digit(the nineth digit of the Medicare number), then the Medicare card number is mathematically valid.
                    
                    return sum % 10 == checkDigit;
                }
            }

            // Any other length, or a first digit outside 2 to 6, is treated as invalid.
            return false;
        }
    }
}
