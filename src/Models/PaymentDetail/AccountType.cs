/*
 * Unknown is 0, so an unset AccountType reads as Unknown.
 */
namespace Fusion.MobileHealthFund.Core.Models.PaymentDetail
{
    public enum AccountType
    {
        Unknown,        
        BankAccount,
        CreditCard,
        Payroll,
        Invoice,
        BankSwitchAccount
    }
}
