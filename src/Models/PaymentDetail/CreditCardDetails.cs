namespace Fusion.MobileHealthFund.Core.Models.PaymentDetail
{
    /// <summary>
    /// Card details entered or scanned when adding a card; expiry month and year are kept as text.
    /// </summary>
    public class CreditCardDetails
    {
        /// <summary>
        /// Card holder name in Creddit Card object
        /// </summary>
        public string CardHolderName { get; set; }

        /// <summary>
        /// Card number in Credit Card object
        /// </summary>
        public string CardNumber { get; set; }

        /// <summary>
        /// Card expiry date month in Credit Card object
        /// </summary>
        public string CreditCardExpiryMonth { get; set; }

        /// <summary>
        /// Career expiry date year in Credit Card object
        /// </summary>
        public string CreditCardExpiryYear { get; set; }

        /// <summary>
        /// Expiry as read by the card scanner, kept apart from the month and year fields.
        /// </summary>
        public string CreditCardExpiryDateFromScan { get; set; }

        /// <summary>
        /// Credit Card scan permission
        /// - True : Permission Denine
        /// - False : Permission Grant
        /// </summary>
        public bool ScanPermissionDenied { get; set; }
    }
}
