using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    /// <summary>
    /// This class validates the Medicare card number and expirty date. 
    /// <para>Refer to: https://www.humanservices.gov.au/organisations/resources/reference-material-sections</para>
    /// </summary>
    public class MedicareDetailValidator
    {
        /// <summary>
        /// To validate the Medicare number and individual refernce number as identifiers when making a claim with Medicare or others.
        /// <para>Refer to: https://www.humanservices.gov.au/individuals/services/medicare/medicare-card </para>
        /// </summary>
        /// <param name="medicareNo">The raw medicare number.</param>
        /// <returns>True if the medicare number is valid otherwise false.</returns>
        public bool ValidateMedicareNumber(string medicareNo)
        {
            //Remove punctuation
            medicareNo = Regex.Replace(medicareNo, "[^0-9 ]",string.Empty, RegexOptions.None, TimeSpan.FromSeconds(2))
                .Replace(" ", string.Empty);

            //Confirm correct the length of the string
            if (medicareNo.Length == 10 || medicareNo.Length == 11)
            {
                //Test that the number matches the corresponding regular expression
                //The first number is between 2 and 6, next 7 digits are numerical and the last, optional digit is between 0 - 9
                var regExResult = Regex.Match(medicareNo, "^([2-6]\\d{7})(\\d)", RegexOptions.None, TimeSpan.FromSeconds(2));

                // After the clean-up only ASCII digits remain, e.g. "2123 45670 1" becomes
                // "2123456701". The pattern has no end anchor: group 2 is the ninth digit, the
                // check digit, and digits ten and eleven count only toward the length.
                if (regExResult.Success)
                {
                    //Extract the first 8 digits in order to carry out modulus 10
                    string firstEightDigits = regExResult.Groups[1].Value;
                    // Cannot fail, since the clean-up leaves only 0-9.
                    int lastSignificantDigit = int.Parse(regExResult.Groups[2].Value);

                    //The weights for the modulus 10
                    var modulusWeights = new int[8] { 1, 3, 7, 9, 1, 3, 7, 9 };
                    int sum = 0;

                    //The the actual sum of the modulus
                    for (int i = 0; i < modulusWeights.Length; i++)
                    {
                        // Example for 21234567: 2*1+1*3+2*7+3*9+4*1+5*3+6*7+7*9 = 170, and 170 %
                        // 10 = 0, so the ninth digit must be 0.
                        sum += int.Parse(firstEightDigits[i].ToString()) * modulusWeights[i];
                    }

                    //The calculated check digit
                    return (sum % 10) == lastSignificantDigit;
                }
            }

            // Reached for lengths other than 10 or 11 digits, or a first digit outside 2-6.
            return false;
        }

        /// <summary>
        /// To validate the Medicare expiry date against the today's date. 
        /// </summary>
        /// <param name="expiryDate">The raw string input</param>
        /// <returns>Validation message if failed otherwise empty.</returns>
        public string ValidateExpiryDate(string expiryDate)
        {
            //They must supply a value

            if (string.IsNullOrWhiteSpace(expiryDate))
            {
                // Every failure returns this same message; success returns string.Empty, never
                // null, so callers test for empty.
                return global::Fusion.MobileHealthFund.Core.Resources.PleaseEnterAValidMedicareExpiryDate;
            }

            //Get the tokenised dates
            if (expiryDate.Contains("."))
            {
                return global::Fusion.MobileHealthFund.Core.Resources.PleaseEnterAValidMedicareExpiryDate;
            }

            if (expiryDate.Contains("/") == false)
            {
                return global::Fusion.MobileHealthFund.Core.Resources.PleaseEnterAValidMedicareExpiryDate;
            }

            // Only MM/yyyy of exactly seven characters gets through, e.g. "03/2027"; "3/2027"
            // fails on length.
            if (expiryDate.Length == 7)
            {
                string[] explodedDate = expiryDate.Split('/');

                if (int.TryParse(explodedDate[0], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int month))
                {
                    if (month > 12 || month < 1)
                    {
                        return global::Fusion.MobileHealthFund.Core.Resources.PleaseEnterAValidMedicareExpiryDate;
                    }

                    if (int.TryParse(explodedDate[1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int year))
                    {
                        // The 9998 cap keeps AddMonths(1) below from passing DateTime.MaxValue
                        // when the month is December.
                        if (year < 1 || year > 9998)
                        {
                            return global::Fusion.MobileHealthFund.Core.Resources.PleaseEnterAValidMedicareExpiryDate;
                        }

                        //Sanity check against the date now - expiry is on the last day of the month, so we must (as long as it is still the month now)
                        //allow them to supply the year and month number.
                        var expiryDateValue = new DateTime(year, month, 1).AddMonths(1).AddDays(-1).Date;

                        // Expiry is the last day of the given month: "03/2027" becomes 31 March
                        // 2027 and is accepted through that day by the device's local date.
                        if (expiryDateValue.CompareTo(DateTime.Now.Date) < 0)
                        {
                            return global::Fusion.MobileHealthFund.Core.Resources.PleaseEnterAValidMedicareExpiryDate;
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                    else
                    {
                        return global::Fusion.MobileHealthFund.Core.Resources.PleaseEnterAValidMedicareExpiryDate;
                    }
                }
                else
                {
                    return global::Fusion.MobileHealthFund.Core.Resources.PleaseEnterAValidMedicareExpiryDate;
                }
            }
            else
            {
                return global::Fusion.MobileHealthFund.Core.Resources.PleaseEnterAValidMedicareExpiryDate;
            }
        }
    }
}
