/*
 * Bank account with a name, BSB and number. Each is a property backed by a private field whose
 * setter calls the base OnPropertyChanged only when the value differs.
 */
using System;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models.PaymentDetail
{
    public class BankAccount : BaseModel
    {
        private string _accountName;

        public string AccountName
        {
            get { return _accountName; }
            set
            {
                // The comparison is ordinal, so a change in letter case counts as a change.
                // Setting the same text again, or null over null, raises nothing.
                if (string.Equals(_accountName, value, StringComparison.Ordinal))
                    return;

                _accountName = value;
                OnPropertyChanged(nameof(AccountName));
            }
        }

        private string _Bsb;
        public string Bsb
        {
            get { return _Bsb; }
            set
            {
                if (string.Equals(_Bsb, value, StringComparison.Ordinal))
                    return;

                _Bsb = value;
                OnPropertyChanged(nameof(Bsb));
            }
        }

        private string _AccountNumber;

        public string AccountNumber
        {
            get { return _AccountNumber; }
            set
            {
                if (string.Equals(_AccountNumber, value, StringComparison.Ordinal))
                    return;

                _AccountNumber = value;
                OnPropertyChanged(nameof(AccountNumber));
            }
        }
    }
}
