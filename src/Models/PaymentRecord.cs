/*
 * Pairs an amount with a date. The record is valid when the amount is positive or the date differs
 * from DateTime.MinValue, and ToString shows only the parts that are set.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class PaymentRecord
    {
        public double Amount { get; set; }
        public DateTime Date { get; set; }

        public bool IsValid()
        {
            return Amount > 0 || IsValidDate();
        }

        bool IsValidDate()
        {
            return Date != DateTime.MinValue;
        }

        public string ToString(string dateFormat)
        {
            // Amount 12.5 with a date gives "$12.50 on " followed by the formatted date, and 12.5
            // with no date gives "$12.50". With neither set, it falls back to object.ToString,
            // which returns the type name.
            if (Amount > 0 && IsValidDate())
            {
                return $"${Amount:0.00} on {Date.ToString(dateFormat)}";
            }
            if (Amount > 0)
            {
                return $"${Amount:0.00}";
            }
            if (IsValidDate())
            {
                return $"On {Date.ToString(dateFormat)}";
            }
            return base.ToString();
        }

        override public string ToString()
        {
            // The parameterless form uses the day, short month name and four-digit year.
            return ToString("d MMM yyyy");
        }
    }
}
