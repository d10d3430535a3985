/*
 * Card shown for an account: the holder name and masked number. Each setter compares ordinally and
 * calls OnPropertyChanged only when the text changes.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models.PaymentDetail
{
    public class CreditCard : BaseModel
    {
        private string _cardHolderName;
        public string CardHolderName
        {
            get { return _cardHolderName; }
            set
            {
                if (string.Equals(_cardHolderName, value, StringComparison.Ordinal))
                    return;

                _cardHolderName = value;
                OnPropertyChanged(nameof(CardHolderName));
            }
        }

        private string _maskedCardNumber;
        public string MaskedCardNumber
        {
            get { return _maskedCardNumber; }
            set
            {
                // Assigning identical text, or null over null, raises no change.
                if (string.Equals(_maskedCardNumber, value, StringComparison.Ordinal))
                    return;

                _maskedCardNumber = value;
                OnPropertyChanged(nameof(MaskedCardNumber));
            }
        }
    }
}
