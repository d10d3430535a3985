namespace Fusion.MobileHealthFund.Core.Models.PaymentDetail
{
    /// <summary>
    /// Determen Necessary infor for updating the contribution account
    /// </summary>
    public class UpdateContributionAccount
    {

        /// <summary>
        /// Account infomation for CBA account, provide all bankAccount need for the update (for most case only need account number)
        /// </summary>
        public BankAccount BankAccount { get; set; }

        /// <summary>
        /// Determine is Benefit account need be updated : Benefis acount need only update if contribution account is changed 
        /// - True : for update
        /// - False : no action need
        /// </summary>
        public bool UpdateBenefitAccount { get; set; }

        /// <summary>
        /// Set when the member has agreed to a change in discount caused by the account change.
        /// </summary>
        public bool HasAcceptedDiscountChange { get; set; }

    }
}
