/*
 * Contribution account: an account type serialized by name, a credit card or bank account, and
 * update and description fields. It also holds JsonIgnore view state: benefit-account origin,
 * receipt addresses, finish-page information and a delayed-update flag. Every setter returns early
 * when the value is unchanged; otherwise it stores the value and calls OnPropertyChanged with the
 * property's name. UpdateFromAccount copies all of these from another account through the setters,
 * so only properties whose values differ raise a change.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models.PaymentDetail
{

    public class ContributionAccount : BaseModel
    {
        private AccountType _accountType;
        /// <summary>
        /// AccountType goes over JSON as its enum name, not its number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public AccountType AccountType
        {
            get { return _accountType; }
            set
            {
                if (_accountType == value)
                    return;

                _accountType = value;
                OnPropertyChanged(nameof(AccountType));
            }
        }

        private CreditCard _creditCard;
        public CreditCard CreditCard
        {
            get { return _creditCard; }
            set
            {
                // Reference properties compare with static Equals: the same object, or two nulls,
                // counts as no change.
                if (Equals(_creditCard, value))
                    return;

                _creditCard = value;
                OnPropertyChanged(nameof(CreditCard));
            }
        }

        private BankAccount _bankAccount;
        public BankAccount BankAccount
        {
            get { return _bankAccount; }
            set
            {
                if (Equals(_bankAccount, value))
                    return;

                _bankAccount = value;
                OnPropertyChanged(nameof(BankAccount));
            }
        }

        private bool _canUpdate;
        public bool CanUpdate
        {
            get { return _canUpdate; }
            set
            {
                if (_canUpdate == value)
                    return;

                _canUpdate = value;
                OnPropertyChanged(nameof(CanUpdate));
            }
        }

        private string _description;

        public string Description
        {
            get { return _description; }
            set
            {
                // string.Equals without a comparison argument is ordinal, so this setter is as
                // case-sensitive as the other string setters.
                if (string.Equals(_description, value))
                    return;

                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        private bool _isPassFromBenefitAccount;
        /// <summary>
        /// determine is this account is come from Benefit account
        /// </summary>
        [JsonIgnore]
        public bool IsPassFromBenefitAccount
        {
            get { return _isPassFromBenefitAccount; }
            set
            {
                if (_isPassFromBenefitAccount == value)
                    return;

                _isPassFromBenefitAccount = value;
                OnPropertyChanged(nameof(IsPassFromBenefitAccount));
            }
        }
        
        private IList<string> _receiptSentTo;
        [JsonIgnore]
        public IList<string> ReceiptSentTo
        {
            get { return _receiptSentTo; }
            set
            {
                if (Equals(_receiptSentTo, value))
                    return;

                _receiptSentTo = value;
                OnPropertyChanged(nameof(ReceiptSentTo));
            }
        }

        private Information _information;
        /// <summary>
        /// Determine Information to show on the Finsh page
        /// - Based on membership payment status (Paid to date, Paied in Advance, Membership in Arrear )
        /// </summary>
        [JsonIgnore]
        public Information Information
        {
            get { return _information; }
            set
            {
                if (Equals(_information, value))
                    return;

                _information = value;
                OnPropertyChanged(nameof(Information));
            }
        }
        
        private bool _delayedUpdate;
        [JsonIgnore]
        public bool DelayedUpdate
        {
            get { return _delayedUpdate; }
            set
            {
                if (_delayedUpdate == value)
                    return;

                _delayedUpdate = value;
                OnPropertyChanged(nameof(DelayedUpdate));
            }
        }

        /// <summary>
        /// Copies all nine properties, including the JsonIgnore ones, through their setters in
        /// declaration order. CreditCard, BankAccount, ReceiptSentTo and Information are assigned
        /// by reference, so afterwards both accounts share those objects and a later edit to one
        /// shows in the other. A null otherAccount throws NullReferenceException on the first line.
        /// </summary>
        public void UpdateFromAccount(ContributionAccount otherAccount)
        {
            AccountType = otherAccount.AccountType;
            CreditCard = otherAccount.CreditCard;
            BankAccount = otherAccount.BankAccount;
            CanUpdate = otherAccount.CanUpdate;
            Description = otherAccount.Description;
            IsPassFromBenefitAccount = otherAccount.IsPassFromBenefitAccount;
            ReceiptSentTo = otherAccount.ReceiptSentTo;
            Information = otherAccount.Information;
            DelayedUpdate = otherAccount.DelayedUpdate;
        }
    }
}
