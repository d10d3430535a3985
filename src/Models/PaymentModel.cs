/*
 * Holds the state of a card payment: whether it is paid by amount or by date, the amount, the card
 * details, the current and new paid-to dates, the plan and the result. The read-only properties
 * build display text from these values on every read, using formats and messages from Resources.
 * Clone copies a subset of the values into a new instance, and ClearCardInfo blanks the four card
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class PaymentModel
    {
        public bool IsPayByAmount { get; set; }

        public bool IsPayByDate { get; set; }

        public decimal? Amount { get; set; }

        public bool ShowArrears { get; set; }

        public string CardHolderName { get; set; }

        public string CardNumber { get; set; }

        public string CardExpiryDate { get; set; }

        public string CreditCardExpiryMonth
        {
            get
            {
                // Splits the expiry on the slash, so "07/26" gives "07" here and "26" from
                // CreditCardExpiryYear below.
                return CardExpiryDate.Split('/')[0];
            }
        }

        public string CreditCardExpiryYear
        {
            get
            {
                return CardExpiryDate.Split('/')[1];
            }
        }

        public string CurrentPaidInfoText {
            get
            {
                if (Plan == null)
                {
                    return "";
                }

                // Fills the CurrentPaidInfo resource with the paid-to date string and the plan's
                // ContributionText.
                return string.Format(Resources.CurrentPaidInfo, CurrentPayToDateString, Plan.ContributionText);
            }
        }

        public string MaskCardNumber {
            get {
                // Keeps the first four characters and replaces the next eight, so
                // "1234567812345678" becomes "1234 XXXX XXXX 5678".
                var sb = new System.Text.StringBuilder(CardNumber);
                sb.Remove(4, 8);
                sb.Insert(4, " XXXX XXXX ");
                return sb.ToString();
            }
        }

        public string CurrentPayToDateString
        {
            get
            {
                // The plan's DatePaidTo takes precedence, and CurrentPaidToDate is used only when
                // the plan or its date is missing; with neither, the result is "".
                var paidToDate = Plan?.DatePaidTo ?? CurrentPaidToDate;
                if (paidToDate.HasValue)
                {
                    return (Plan?.DatePaidTo ?? CurrentPaidToDate)?.ToString(Resources.PayToDateFormat);
                }

                return "";
            }
        }
        public string CardCVV { get; set; }
        
        public DateTime NewPayToDate { get; set; }

        public string NewPayToDateString
        {
            get
            {
                return NewPayToDate.ToString(Resources.PayToDateFormat);
            }
        }
        public string EmailAddress { get; set; }
        public string MobileNumber { get; set; }
        public Plan Plan { get; set; }

        public DateTime? CurrentPaidToDate { get; set; }

        public Payment.CalculateMaximumPaymentAmountResponse MaximumPaymentAmount { get; set; }

        public PaymentResult PaymentResult { get; set; }

        public bool NeedVerify { get; set; }

        public PaymentModel Clone()
        {
            // ShowArrears, EmailAddress, MobileNumber, CurrentPaidToDate and NeedVerify are not
            // copied, so they keep their defaults in the copy.
            return new PaymentModel
            {
                IsPayByAmount = this.IsPayByAmount,
                IsPayByDate = this.IsPayByDate,
                Amount = this.Amount,
                CardHolderName = this.CardHolderName,
                CardNumber = this.CardNumber,
                CardExpiryDate = this.CardExpiryDate,
                CardCVV = this.CardCVV,
                NewPayToDate = this.NewPayToDate,
                Plan = this.Plan,
                MaximumPaymentAmount = this.MaximumPaymentAmount,
                PaymentResult = this.PaymentResult,
            };
        }

        public void ClearCardInfo()
        {
            // Sets empty strings rather than null, so code reading these fields after clearing
            // gets "".
            CardHolderName = string.Empty;
            CardNumber = string.Empty;
            CardExpiryDate = string.Empty;
            CardCVV = string.Empty;
        }
    }
}
