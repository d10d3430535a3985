using Acr.UserDialogs;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.PaymentDetail;
using Plugin.PayCards;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    /// <summary>
    /// Helper class to validate and scan Credit Cards
    /// </summary>
    public interface ICreditCardHelper
    {
        /// <summary>
        /// Validates the credit card CVV
        /// </summary>
        /// <returns>The credit card CVV.</returns>
        /// <param name="creditCardCvv">Credit card cvv.</param>
        string ValidateCvv(string creditCardCvv);

        /// <summary>
        /// Validates the credit card expiry date
        /// </summary>
        /// <returns>The credit card expiry date.</returns>
        /// <param name="creditCardExpiryDate">Credit card expiry date.</param>
        string ValidateExpiryDate(string creditCardExpiryDate);

        /// <summary>
        /// Checks the partial card number.
        /// </summary>
        /// <returns>The partial card number.</returns>
        /// <param name="creditCardNumber">Credit card number.</param>
        string ValidatePartialCreditCardNumber(string creditCardNumber);

        /// <summary>
        /// Checks the complete card number presented.
        /// </summary>
        /// <returns>The credit card number complete.</returns>
        /// <param name="creditCardNumber">Credit card number.</param>
        string ValidateCompleteCreditCardNumber(string creditCardNumber);

        /// <summary>
        /// Validates the type of the credit card.
        /// </summary>
        /// <returns>The credit card.</returns>
        /// <param name="creditCardNumber">Credit card number.</param>
        EntryIconType ValidateCreditCardType(string creditCardNumber);

        /// <summary>
        /// Scans the card.
        /// and returns a credit card details model on success
        /// </summary>
        /// <returns>An awaitable credit card details model.</returns>
        /// <param name="_payCardsRecognizerService">IPayCardsRecognizerService.</param>
        /// <param name="_userDialogs">IUserDialogs.</param>
        Task<CreditCardDetails> ScanCard(IPayCardsRecognizerService _payCardsRecognizerService, IUserDialogs _userDialogs);
    }
}
