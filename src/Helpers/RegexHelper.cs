using System;
using System.Text.RegularExpressions;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    /// <summary>
    /// A class containing common regex expressions
    /// </summary>
    public class RegexHelper
    {
        /// <summary>
        /// Regex string to limit the bank account name to a to z and certain characters
        /// </summary>
        public static string BankAccountNamePattern = "^[a-zA-Z`'&]+(?:[ '&`-][a-zA-Z`'&]+)*$";

        /// <summary>
        /// Validates a payment amount (regex string) to limit 2 decimal points and 6 digits
        /// </summary>
        public static Regex PaymentAmountRegex = new Regex("^(\\d{0,6}(\\.\\d{0,2})?|\\.?\\d{1,2})$", RegexOptions.None, System.TimeSpan.FromSeconds(2));
    }
}
