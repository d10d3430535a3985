namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// Result returned after a document is submitted.
    /// </summary>
    public class DocumentSubmissionResponse
    {
        public string ReferenceNumber { get; set; }

        /// <summary>
        /// True if receipt was sent to member. False if there was a problem sending the confirmation
        /// receipt.
        /// </summary>
        public bool ReceiptSentToMember { get; set; }
    }
}
