/*
 * Benefit account holding a bank account plus two JsonIgnore view values: an
 * update-from-contribution flag and the receipt addresses. Each setter calls OnPropertyChanged
 * only on a real change.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models.PaymentDetail
{
    public class BenefitAccount : BaseModel
    {
        private BankAccount _bankAccount;
        public BankAccount BankAccount
        {
            get { return _bankAccount; }
            set
            {
                // Static Equals treats two nulls as equal and otherwise uses the instance's
                // Equals, so assigning the same object again raises no change.
                if (Equals(_bankAccount, value))
                    return;

                _bankAccount = value;
                OnPropertyChanged(nameof(BankAccount));
            }
        }
        
        private bool _isUpdateFromContributionAccount;
        [JsonIgnore]
        public bool IsUpdateFromContributionAccount
        {
            get { return _isUpdateFromContributionAccount; }
            set
            {
                if (_isUpdateFromContributionAccount == value)
                    return;

                _isUpdateFromContributionAccount = value;
                OnPropertyChanged(nameof(IsUpdateFromContributionAccount));
            }
        }

        private IList<string> _receiptSentTo;
        [JsonIgnore]
        public IList<string> ReceiptSentTo
        {
            get { return _receiptSentTo; }
            set
            {
                // Replacing the list fires a change, but adding to or removing from the same list
                // does not, because the reference stays the same.
                if (Equals(_receiptSentTo, value))
                    return;

                _receiptSentTo = value;
                OnPropertyChanged(nameof(ReceiptSentTo));
            }
        }

    }
}
