// Stands for the CreditCardValidator library: card brand detection from the number, written from
// public card numbering rules (issuer prefix ranges, lengths and the Luhn checksum).
using System.Linq;

namespace CreditCardValidator
{
    public enum CardIssuer
    {
        Unknown,
        Visa,
        MasterCard,
        AmericanExpress,
        DinersClub,
        Discover,
        JCB
    }

    public static class CreditCardBrandExtensions
    {
        // Issuer prefix ranges (inclusive, compared on the first digits) and valid lengths.
        static readonly (CardIssuer Brand, int From, int To, int[] Lengths)[] Rules =
        {
            (CardIssuer.Visa, 4, 4, new[] { 13, 16, 19 }),
            (CardIssuer.MasterCard, 51, 55, new[] { 16 }),
            (CardIssuer.MasterCard, 2221, 2720, new[] { 16 }),
            (CardIssuer.AmericanExpress, 34, 34, new[] { 15 }),
            (CardIssuer.AmericanExpress, 37, 37, new[] { 15 }),
            (CardIssuer.DinersClub, 300, 305, new[] { 14, 15, 16, 17, 18, 19 }),
            (CardIssuer.DinersClub, 36, 36, new[] { 14, 15, 16, 17, 18, 19 }),
            (CardIssuer.DinersClub, 38, 38, new[] { 14, 15, 16, 17, 18, 19 }),
            (CardIssuer.Discover, 6011, 6011, new[] { 16, 17, 18, 19 }),
            (CardIssuer.Discover, 644, 649, new[] { 16, 17, 18, 19 }),
            (CardIssuer.Discover, 65, 65, new[] { 16, 17, 18, 19 }),
            (CardIssuer.JCB, 3528, 3589, new[] { 16, 17, 18, 19 })
        };

        /// <summary>
        /// Brand of a complete card number: the prefix and the length must fit a brand and the
        /// Luhn checksum must hold, otherwise Unknown. Spaces are ignored.
        /// </summary>
        public static CardIssuer CreditCardBrand(this string cardNumber)
        {
            var digits = Digits(cardNumber);
            if (digits == null || !Luhn(digits))
            {
                return CardIssuer.Unknown;
            }

            return Match(digits, true);
        }

        /// <summary>Brand from the prefix alone, for a number still being typed. Spaces are ignored.</summary>
        public static CardIssuer CreditCardBrandIgnoreLength(this string cardNumber)
        {
            var digits = Digits(cardNumber);
            return digits == null ? CardIssuer.Unknown : Match(digits, false);
        }

        static CardIssuer Match(string digits, bool checkLength)
        {
            foreach (var rule in Rules)
            {
                var width = rule.From.ToString().Length;
                if (digits.Length < width)
                {
                    continue;
                }

                var prefix = int.Parse(digits.Substring(0, width));
                if (prefix >= rule.From && prefix <= rule.To
                    && (!checkLength || rule.Lengths.Contains(digits.Length)))
                {
                    return rule.Brand;
                }
            }

            return CardIssuer.Unknown;
        }

        // The number without spaces, or null when it is empty or has anything but digits and spaces.
        static string Digits(string cardNumber)
        {
            var digits = (cardNumber ?? string.Empty).Replace(" ", string.Empty);
            return digits.Length > 0 && digits.All(c => c >= '0' && c <= '9') ? digits : null;
        }

        // Luhn: from the rightmost digit, every second digit is doubled (minus 9 when over 9);
        // the sum must be a multiple of 10.
        static bool Luhn(string digits)
        {
            var sum = 0;
            for (var i = 0; i < digits.Length; i++)
            {
                var d = digits[digits.Length - 1 - i] - '0';
                if (i % 2 == 1)
                {
                    d *= 2;
                    if (d > 9)
                    {
                        d -= 9;
                    }
                }
                sum += d;
            }

            return sum % 10 == 0;
        }
    }
}
