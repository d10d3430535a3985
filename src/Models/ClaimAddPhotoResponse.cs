namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// Result returned after a photo claim is submitted.
    /// </summary>
    public class ClaimAddPhotoResponse
    {
        public string ReferenceNumber { get; set; }

        /// <summary>
        /// True if receipt was sent to member. False if there was a problem sending the confirmation
        /// receipt.
        /// </summary>
        public bool ReceiptSentToMember { get; set; }
    }
}
