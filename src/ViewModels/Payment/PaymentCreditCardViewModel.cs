/*
 * Collects card details for the payment flow and passes them on in the shared PaymentModel. Each
 * of the four text properties runs its own live check through CreditCardHelper whenever its value
 * changes, then raises its change notice, so error text updates as the user types or as a scan
 * fills fields. Next runs the full check in CardInfoIsValid, which sets every error message before
 * deciding. Only after that check passes are the details copied to the model and the summary step
 * opened. When the model is flagged for verification, ViewAppearing empties the fields so the card
 * must be entered again.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Plugin.PayCards;
using System;
using System.Linq;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using static System.Char;
using static Fusion.MobileHealthFund.Core.Helpers.CreditCardHelper;

namespace Fusion.MobileHealthFund.Core.ViewModels.Payment
{
    public class PaymentCreditCardViewModel : BaseViewModel<PaymentModel>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IPayCardsRecognizerService _payCardsRecognizerService;
        private string _cardHolderName;
        private string _cardNumber;
        private string _cardExpiryDate;
        private string _cardCvv;
        private string _cardHolderNameErrorMessage;
        private string _cardNumberErrorMessage;
        private string _cardExpiryDateErrorMessage;
        private string _cardCvvErrorMessage;
        private PaymentModel _model;
        /// <summary>
        /// Card brand icon derived from the number as it is typed.
        /// </summary>
        private EntryIconType _cardType;

        public PaymentCreditCardViewModel(
            IBvmConstructor bvmConstructor,
            IPayCardsRecognizerService payCardsRecognizerService)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
            _payCardsRecognizerService = payCardsRecognizerService;
        }

        public override string Title => Resources.EnterCreditCard;

        public override string ScreenName => "enter_credit_card";

        /// <summary>
        /// A new command instance is created each time this property is read.
        /// </summary>
        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

        public IMvxAsyncCommand ScanCommand => new MvxAsyncCommand(ScanCard);

        public string CreditCardHolderName
        {
            get => _cardHolderName;
            set
            {
                if (string.Equals(_cardHolderName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cardHolderName = value;
                // The live check runs before the field's own change notice, so the bound error
                // text is already current when the field updates.
                OnCreditCardHolderNameChanged();
                RaisePropertyChanged(() => CreditCardHolderName);
            }
        }

        public string CreditCardNumber
        {
            get => _cardNumber;
            set
            {
                if (string.Equals(_cardNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cardNumber = value;
                OnCreditCardNumberChanged();
                RaisePropertyChanged(() => CreditCardNumber);
            }
        }

        public string CreditCardExpiryDate
        {
            get => _cardExpiryDate;
            set
            {
                if (string.Equals(_cardExpiryDate, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cardExpiryDate = value;
                OnCreditCardExpiryDateChanged();
                RaisePropertyChanged(() => CreditCardExpiryDate);
            }
        }

        public string CreditCardCvv
        {
            get => _cardCvv;
            set
            {
                if (string.Equals(_cardCvv, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cardCvv = value;
                OnCreditCardCvvChanged();
                RaisePropertyChanged(() => CreditCardCvv);
            }
        }

        public string CreditCardHolderNameErrorMessage
        {
            get => _cardHolderNameErrorMessage;
            set
            {
                if (string.Equals(_cardHolderNameErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cardHolderNameErrorMessage = value;
                RaisePropertyChanged(() => CreditCardHolderNameErrorMessage);
            }
        }

        public string CreditCardNumberErrorMessage
        {
            get => _cardNumberErrorMessage;
            set
            {
                if (string.Equals(_cardNumberErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cardNumberErrorMessage = value;
                RaisePropertyChanged(() => CreditCardNumberErrorMessage);
            }
        }

        public string CreditCardExpiryDateErrorMessage
        {
            get => _cardExpiryDateErrorMessage;
            set
            {
                if (string.Equals(_cardExpiryDateErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cardExpiryDateErrorMessage = value;
                RaisePropertyChanged(() => CreditCardExpiryDateErrorMessage);
            }
        }

        public string CreditCardCvvErrorMessage
        {
            get => _cardCvvErrorMessage;
            set
            {
                if (string.Equals(_cardCvvErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cardCvvErrorMessage = value;
                RaisePropertyChanged(() => CreditCardCvvErrorMessage);
            }
        }

        /// <summary>
        /// Set only in Prepare and read by ViewAppearing and Next.
        /// </summary>
        private PaymentModel Model
        {
            get => _model;
            set
            {
                if (Equals(_model, value))
                {
                    return;
                }

                _model = value;
                RaisePropertyChanged(() => Model);
            }
        }

        public EntryIconType CreditCardType
        {
            get => _cardType;
            set
            {
                if (_cardType == value)
                {
                    return;
                }

                _cardType = value;
                RaisePropertyChanged(() => CreditCardType);
            }
        }

        public override string[] Steps => Helpers.StepsHelper.Payment;

        public override int CurrentStep => 3;

        public override string Subtitle => Resources.CardDetails;

        public override void Prepare(PaymentModel parameter)
        {
            base.Prepare();
            Model = parameter;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // This runs on every appearance, so while verifying, all four fields are cleared each
            // time; clearing goes through the setters, so each field's live check reruns on the
            // empty value.
            if (Model.NeedVerify)
            {
                CreditCardHolderName = string.Empty;
                CreditCardCvv = string.Empty;
                CreditCardNumber = string.Empty;
                CreditCardExpiryDate = string.Empty;
            }
        }

        private async Task ScanCard()
        {
            // Each scanned value is applied only when present and through its property, so live
            // validation and card type detection run as if typed. The CVV is never filled from a
            // scan, and a denied scan permission leaves the form untouched.
            var creditCardInfo = await CreditCardHelper.ScanCard(_payCardsRecognizerService, UserDialogs);
            if (creditCardInfo.ScanPermissionDenied)
            {
                return;
            }
            if (!string.IsNullOrEmpty(creditCardInfo.CardNumber))
            {
                CreditCardNumber = creditCardInfo.CardNumber;
            }
            if (!string.IsNullOrEmpty(creditCardInfo.CreditCardExpiryDateFromScan))
            {
                CreditCardExpiryDate = creditCardInfo.CreditCardExpiryDateFromScan;
            }
            if (!string.IsNullOrEmpty(creditCardInfo.CardHolderName))
            {
                CreditCardHolderName = creditCardInfo.CardHolderName;
            }
        }

        private async Task Next()
        {
            if (CardInfoIsValid())
            {
                Model.CardHolderName = CreditCardHolderName;
                // Grouping spaces are stripped before the number is stored; the expiry and CVV are
                // stored as entered.
                Model.CardNumber = CreditCardNumber.Replace(" ", string.Empty);
                Model.CardExpiryDate = CreditCardExpiryDate;
                Model.CardCVV = CreditCardCvv;
                await _navigationService.Navigate<PaymentSummaryViewModel, PaymentModel>(Model);
            }
        }

        private bool CardInfoIsValid()
        {
            // All four fields are checked without returning early so every error shows at once;
            // the result is decided afterwards from the raw values and the messages.
            if (string.IsNullOrWhiteSpace(CreditCardHolderName))
            {
                CreditCardHolderNameErrorMessage = Resources.PleaseEnterACardHolderName;
            }
            else if (CreditCardHolderName.Any(IsNumber))
            {
                // char.IsNumber also matches numeric characters outside 0 to 9, so any of them
                // rejects the name.
                CreditCardHolderNameErrorMessage = Resources.PleaseEnterAValidCardHolderName;
            }
            else
            {
                CreditCardHolderNameErrorMessage = string.Empty;
            }

            if (!string.IsNullOrWhiteSpace(CreditCardNumber))
            {
                // The number is trimmed and its spaces removed before the complete check; an empty
                // or null result from the helper counts as valid in the final checks below.
                var creditCard = CreditCardNumber.Trim().Replace(" ", string.Empty);
                CreditCardNumberErrorMessage = CreditCardHelper.ValidateCompleteCreditCardNumber(creditCard);
            }
            else
            {
                CreditCardNumberErrorMessage = Resources.PleaseEnterACreditCardNumber;
            }

            if (!string.IsNullOrWhiteSpace(CreditCardExpiryDate))
            {
                CreditCardExpiryDateErrorMessage = CreditCardHelper.ValidateExpiryDate(CreditCardExpiryDate);
                // The helper's verdict is replaced when the text is not exactly five characters,
                // so a four-character entry fails even if the helper accepted it.
                if (CreditCardExpiryDate.Length != 5)
                {
                    CreditCardExpiryDateErrorMessage = Resources.PleaseEnterAValidCreditCardExpiredDate;
                }
            }
            else
            {
                CreditCardExpiryDateErrorMessage = Resources.PleaseEnterAnExpiryDate;
            }

            // No branch here clears the CVV message: a value with at least one digit and exactly
            // three characters keeps whatever OnCreditCardCvvChanged last set, so for example 12a
            // passes all three tests.
            if (string.IsNullOrWhiteSpace(CreditCardCvv))
            {
                CreditCardCvvErrorMessage = Resources.PleaseEnterAValidCreditCardCVV;
            }
            else if (CreditCardCvv.All(c => !IsDigit(c)))
            {
                CreditCardCvvErrorMessage = Resources.PleaseEnterAValidCreditCardCVV;
            }
            else if (CreditCardCvv.Count() != 3)
            {
                CreditCardCvvErrorMessage = Resources.PleaseEnterAValidCreditCardCVV;
            }

            // These tests catch only empty values; a whitespace-only field passes them but fails
            // on its error message below.
            if (string.IsNullOrEmpty(CreditCardHolderName) ||
                string.IsNullOrEmpty(CreditCardNumber) ||
                string.IsNullOrEmpty(CreditCardCvv) ||
                string.IsNullOrEmpty(CreditCardExpiryDate))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(CreditCardHolderNameErrorMessage))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(CreditCardNumberErrorMessage))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(CreditCardExpiryDateErrorMessage))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(CreditCardCvvErrorMessage))
            {
                return false;
            }

            return true;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Logged each time the view appears, not only the first time.
            _analyticsService.LogEvent("entered_payment_credit_card_view");
        }

        private void OnCreditCardHolderNameChanged()
        {
            // Unlike the full check, an empty name clears the error here, so the required-name
            // message appears only when Next is pressed.
            if (CreditCardHolderName.Any(IsNumber))
            {
                CreditCardHolderNameErrorMessage = Resources.PleaseEnterAValidCardHolderName;
            }
            else
            {
                CreditCardHolderNameErrorMessage = string.Empty;
            }
        }

        private void OnCreditCardCvvChanged()
        {
            CreditCardCvvErrorMessage = CreditCardHelper.ValidateCvv(CreditCardCvv);
        }

        private void OnCreditCardExpiryDateChanged()
        {
            // Validation waits until five characters are typed; shorter text leaves the previous
            // message in place, including after the field is cleared.
            if (CreditCardExpiryDate.Length == 5)
            {
                CreditCardExpiryDateErrorMessage = CreditCardHelper.ValidateExpiryDate(CreditCardExpiryDate);
            }
        }

        private void OnCreditCardNumberChanged()
        {
            // Card type and the partial check run on the raw text with spaces included, unlike the
            // complete check in CardInfoIsValid, which strips them first.
            CreditCardType = CreditCardHelper.ValidateCreditCardType(CreditCardNumber);
            CreditCardNumberErrorMessage = CreditCardHelper.ValidatePartialCreditCardNumber(CreditCardNumber);
        }
    }
}
