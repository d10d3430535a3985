/*
 * Medicare card details, with display strings that hide all but the last four digits of the card
 * number. Formatted joins the masked number, the name line and the expiry line with newlines, and
 * FormattedWeb joins them with <br> tags for HTML.
 */
using System;
using System.Text;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class MedicareDetails
    {
        public string Name { get; set; }

        public string CardNumber { get; set; }

        public int? ReferenceNumber { get; set; }

        public string ExpiryDate { get; set; }

        public string CardColour { get; set; }

        [JsonIgnore]
        public string NameAndReferenceNumber => !ReferenceNumber.HasValue ? Name : $"{ReferenceNumber.Value} - {Name}";

        [JsonIgnore]
        public string Formatted => $"{MaskedCardNumber}\n{NameAndReferenceNumber}\n{string.Format(Resources.ValidToItem, ExpiryDate)}";

        [JsonIgnore]
        public string FormattedWeb => $"{MaskedCardNumber}<br>{NameAndReferenceNumber}<br>{string.Format(Resources.ValidToItem, ExpiryDate)}";

        [JsonIgnore]
        public string MaskedCardNumber => MaskExceptLast4Numbers(CardNumber);

        /// <summary>
        /// Scans from the right, so the first four digits met are the last four of the number;
        /// every earlier digit becomes '•' and non-digits are kept in place. For example, "1234
        /// 56789 1" becomes "•••• ••789 1". Characters are appended in reverse order, so the result
        /// is flipped back at the end.
        /// </summary>
        private static string MaskExceptLast4Numbers(string cardNumber)
        {
            var sb = new StringBuilder(cardNumber.Length);

            var numberOfDigits = 0;
            for (var i = cardNumber.Length - 1; i >= 0; i--)
            {
                var ch = cardNumber[i];

                if (char.IsDigit(ch))
                {
                    sb.Append(numberOfDigits < 4 ? ch : '•');
                    numberOfDigits++;
                }
                else
                    sb.Append(ch);
            }

            var maskedNumber = sb.ToString();
            var rev = maskedNumber.ToCharArray();
            Array.Reverse(rev);

            return new string(rev);
        }
    }
}
