using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models.PaymentDetail
{
    public class UpdateContributionAccountResponse
    {

        /// <summary>
        /// Benefit account is updated : 
        /// - True : update Success
        /// - false : no update
        /// </summary>
        public bool BenefitAccountUpdated { get; set; }

        /// <summary>
        /// Message when apply credit card in year 2019
        /// </summary>
        public string AcceptMessage { get; set; }

        /// <summary>
        /// Contribution account email Address
        /// </summary>
        public IList<string> ReceiptSentTo { get; set; }

        /// <summary>
        /// Message to show on message screen  base on current membership status
        /// </summary>
        public Information Information { get; set; }

        /// <summary>
        /// True when the server will apply the account change later instead of straight away.
        /// </summary>
        public bool DelayedUpdate { get; set; }
    }
}
