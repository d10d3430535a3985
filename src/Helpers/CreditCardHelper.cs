/*
 * Validates credit card input typed by the user and fills card details from a camera scan. The
 * brand checks share one flow: reject short or non-digit input, detect the issuer with the
 * CreditCardValidator extensions, and map the issuer to an icon or an error message. Only Visa and
 * MasterCard pass. Every validator returns an empty string when the input is valid and a localized
 * message when it is not. The scan asks for camera permission first, and when permission is
 * refused it returns early with a flag set instead of scanning.
 */
using Acr.UserDialogs;
using CreditCardValidator;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.PaymentDetail;
using Plugin.PayCards;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    public class CreditCardHelper : ICreditCardHelper
    {
        /// <summary>
        /// Fixed set of typographic and punctuation characters exposed for other code to check
        /// input against.
        /// </summary>
        public static char[] InvalidSpecialCharacters = {
            '†', 'ˆ', '‘', '’', '“', '”', '•', '–', '—', '˜', '™',
            '©', '´', '+', '@', '!', '^', '$', '%', '&', '\'', '(', ')', '*', '-',
            ':', ';', '=', '?', '.', '#', '_', ',', '[', ']', '/'
        };

        /// <summary>
        /// Chooses the card icon while the number is being typed, and returns None for anything
        /// that is not clearly Visa or MasterCard. For example, "4111" gives VisaCard, while "41a1"
        /// and "411" give None.
        /// </summary>
        public EntryIconType ValidateCreditCardType(string creditCardNumber)
        {
            if (string.IsNullOrWhiteSpace(creditCardNumber) || creditCardNumber.Length < 4)
                return EntryIconType.None;

            if (creditCardNumber.Any(c => char.IsDigit(c) == false && c != ' '))
                return EntryIconType.None;

            CardIssuer type = CardIssuer.Unknown;

            try
            {
                // Brand detection that ignores length works on a partial number; any exception it
                // throws leaves the issuer as Unknown.
                type = creditCardNumber.CreditCardBrandIgnoreLength();
            }
            catch { }

            switch (type)
            {
                case CardIssuer.Visa: return EntryIconType.VisaCard;
                case CardIssuer.MasterCard: return EntryIconType.MasterCard;
                case CardIssuer.Unknown: return EntryIconType.None;
                default:
                    return EntryIconType.None;
            }
        }

        /// <summary>
        /// Used while the number is still being entered, so an input shorter than four characters
        /// is not yet reported as an error. Spaces are allowed between digit groups.
        /// </summary>
        string ICreditCardHelper.ValidatePartialCreditCardNumber(string creditCardNumber)
        {
            if (string.IsNullOrWhiteSpace(creditCardNumber) || creditCardNumber.Length < 4)
                return string.Empty;

            if (creditCardNumber.Any(c => char.IsDigit(c) == false && c != ' '))
                return Resources.CreditCardTypeErrorMessage; // Credit card may only contain numbers

            CardIssuer type = CardIssuer.Unknown;

            try
            {
                type = creditCardNumber.CreditCardBrandIgnoreLength();
            }
            catch { }


            switch (type)
            {
                case CardIssuer.Visa: return string.Empty;
                case CardIssuer.MasterCard: return string.Empty;
                // An unrecognised prefix asks for a valid number, while a recognised brand other
                // than Visa or MasterCard gets the card-type message.
                case CardIssuer.Unknown: return Resources.PleaseEnterAValidCreditCardNumber;
                default:
                    return Resources.CreditCardTypeErrorMessage; // Please use a valid credit card.
            }
        }

        /// <summary>
        /// Checks the finished number using the length-aware brand check, so a Visa prefix with the
        /// wrong digit count ends up as Unknown and gets the invalid-number message.
        /// </summary>
        string ICreditCardHelper.ValidateCompleteCreditCardNumber(string creditCardNumber)
        {
            if (creditCardNumber.Any(c => char.IsDigit(c) == false && c != ' '))
                return Resources.PleaseEnterAValidCreditCardNumber; // Credit card may only contain numbers

            CardIssuer type = CardIssuer.Unknown;

            try
            {
                type = creditCardNumber.CreditCardBrand();
            }
            catch { }


            switch (type)
            {
                case CardIssuer.Visa: return string.Empty;
                case CardIssuer.MasterCard: return string.Empty;
                case CardIssuer.Unknown: return Resources.PleaseEnterAValidCreditCardNumber;
                default:
                    return Resources.CreditCardTypeErrorMessage; // Please use a valid credit card.
            }
        }

        /// <summary>
        /// The only rejection here is a decimal point; any other content returns an empty string.
        /// </summary>
        string ICreditCardHelper.ValidateCvv(string creditCardCvv)
        {
            if (creditCardCvv.Contains("."))
                return Resources.PleaseEnterAValidCreditCardCVV; // Please enter a valid credit card CVV.

            return string.Empty;
        }

        /// <summary>
        /// Accepts only the exact "MM/YY" shape: five characters, a slash, and a two-digit year
        /// read as 20YY. The card stays valid through the last day of the expiry month. For
        /// example, "07/26" gives month 7 and year 2026, so the expiry date is 2026-07-31. That
        /// passes if today is on or before that date and the date is no more than
        /// MaxAllowedCreditCardExpPeriod years ahead.
        /// </summary>
        string ICreditCardHelper.ValidateExpiryDate(string creditCardExpiryDate)
        {
            if (string.IsNullOrWhiteSpace(creditCardExpiryDate))
                return Resources.PleaseEnterAValidCreditCardExpiredDate; // Please enter a valid date.

            if (creditCardExpiryDate.Contains("."))
                return Resources.PleaseEnterAValidCreditCardExpiredDate; // Please enter a valid date.

            if (creditCardExpiryDate.Contains("/") == false)
                return Resources.PleaseEnterAValidCreditCardExpiredDate; // Please enter a valid date.

            if (creditCardExpiryDate.Length == 5)
            {
                var values = creditCardExpiryDate.Split('/');

                if (int.TryParse(values[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int month))
                {
                    if (month > 12 || month < 1)
                        return Resources.PleaseEnterAValidCreditCardExpiredDate; // Please enter a valid date.

                    string year = $"20{values[1]}";

                    // Rejects a second part that is not two characters, such as "1/234", before
                    // the year is used.
                    if (values[1].Length != 2 || !int.TryParse(year, NumberStyles.Integer, CultureInfo.InvariantCulture, out int yearValue))
                        return Resources.PleaseEnterAValidCreditCardExpiredDate; // Please enter a valid date.

                    // Moving to the first of the next month and stepping back one day gives the
                    // month's last day, which handles 28, 30 and 31 day months and leap years.
                    var expiredDate = new DateTime(yearValue, month, 1).AddMonths(1).AddDays(-1).Date; ;

                    if (expiredDate.CompareTo(DateTime.Now.Date) < 0)
                    {
                        return Resources.PleaseEnterAValidCreditCardExpiredDate; // Please enter a valid date.
                    }

                    if (DateTime.Now.Date.AddYears(FundConfiguration.MaxAllowedCreditCardExpPeriod) < expiredDate)
                    {
                        return Resources.PleaseEnterAValidCreditCardExpiredDate; // Please enter a valid date.
                    }

                    return string.Empty;
                }
                else
                {
                    return Resources.PleaseEnterAValidCreditCardExpiredDate; // Please enter a valid date.
                }
            }
            return Resources.PleaseEnterAValidCreditCardExpiredDate; // Please enter a valid date.
        }

        /// <summary>
        /// The permission status is checked before any request, so an already granted permission
        /// never shows a prompt. When permission is refused, the user can jump to the app settings,
        /// and the result comes back with ScanPermissionDenied set and no card data.
        /// </summary>
        public async Task<CreditCardDetails> ScanCard(IPayCardsRecognizerService _payCardsRecognizerService, IUserDialogs _userDialogs)
        {
            var CreditCardDetails = new CreditCardDetails();

            var result = await Permissions.CheckStatusAsync<Permissions.Camera>();

            if (result != PermissionStatus.Granted)
            {
                result = await Permissions.RequestAsync<Permissions.Camera>();

                if (result != PermissionStatus.Granted)
                {
                    if (await _userDialogs.ConfirmAsync(new ConfirmConfig()
                    {
                        Title = Resources.CameraPermissionsAreRequiredMessage,
                        CancelText = Resources.Cancel,
                        OkText = Resources.Settings
                    }))
                    {
                        AppInfo.ShowSettingsUI();
                    }
                    CreditCardDetails.ScanPermissionDenied = true;
                    return CreditCardDetails;
                }
            }

            // A cancelled scan returns the details object with the permission flag cleared and the
            // card fields untouched. Only non-empty scanned values are copied, so missing parts
            // stay at their defaults.
            try
            {
                CreditCardDetails.ScanPermissionDenied = false;
                PayCard scannedCard = await _payCardsRecognizerService.ScanAsync();

                if (scannedCard != null)
                {
                    if (!string.IsNullOrEmpty(scannedCard.CardNumber))
                        CreditCardDetails.CardNumber = scannedCard.CardNumber;

                    if (!string.IsNullOrEmpty(scannedCard.ExpirationDate))
                        CreditCardDetails.CreditCardExpiryDateFromScan = scannedCard.ExpirationDate;

                    if (!string.IsNullOrEmpty(scannedCard.HolderName))
                        CreditCardDetails.CardHolderName = scannedCard.HolderName;
                }
            }
            catch (TaskCanceledException)
            {
                return CreditCardDetails;
            }

            return CreditCardDetails;
        }
    }
}
