/*
 * Lets the user edit a payment amount, previews the paid-to date that amount reaches, and returns
 * the edited model to the caller. Prepare works on a clone of the incoming PaymentModel, so the
 * caller sees changes only through the model handed to Close. PaymentAmount holds the raw text
 * from the view. GetAmount parses it, IsAmountValid checks it against MaximumPaymentAmount and
 * fills both error messages, and CalculatePaidToDate asks DataService.GetPaidToDate for the
 * matching date. Update writes the parsed amount and NewPaidTo to the model only after validation
 * passes and a date has arrived.
 */
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.ViewModels.Payment
{
    public class PaymentUpdateAmountViewModel: BaseViewModel<PaymentModel, PaymentModel>
    {
        private IMvxNavigationService _navigationService;
        private IAnalyticsService _analyticsService;
        /// <summary>
        /// Holds the lookup most recently started by CalculatePaidToDate and is cleared at the
        /// start of each run. A finishing call compares its own task against this field to learn
        /// whether it is still the current one.
        /// </summary>
        private Task<DateTime?> _calculatePaidToTask;

        private PaymentModel _model;

        public PaymentModel Model
        {
            get => _model;
            set
            {
                if(Equals(_model, value)) return;
                _model = value;
                RaisePropertyChanged(() => Model);
            }
        }

        public IMvxAsyncCommand UpdateCommand => new AnalyticsAsyncCommand(AnalyticsService, "Payment_update_amount_button_tapped", Update);


        public PaymentUpdateAmountViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.EnterAmount;
        public override string ScreenName => "update_payment_amount";

        /// <summary>
        /// Created with allowConcurrentExecutions set to true, so a new run can start while an
        /// earlier lookup is still awaiting. The task comparison in CalculatePaidToDate handles
        /// that overlap.
        /// </summary>
        public IMvxAsyncCommand CalculatePaidToDateCommand => new MvxAsyncCommand(CalculatePaidToDate, null, true);


        private string _paymentAmount;

        public string PaymentAmount
        {
            get => _paymentAmount;
            set
            {
                if(string.Equals(_paymentAmount, value))
                    return;
                _paymentAmount = value;
                RaisePropertyChanged(() => PaymentAmount);
            }
        }

        private decimal? _amount;

        public decimal? Amount
        {
            get => _amount;
            private set
            {
                if(_amount == value)
                    return;
                _amount = value;
                RaisePropertyChanged(() => Amount);
            }
        }

        private bool _isPaidToDateBusy;

        public bool IsPaidToDateBusy
        {
            get => _isPaidToDateBusy;
            private set
            {
                if(_isPaidToDateBusy == value) return;
                _isPaidToDateBusy = value;
                RaisePropertyChanged(() => IsPaidToDateBusy);
            }
        }

        private DateTime? _newPaidTo;

        public DateTime? NewPaidTo
        {
            get => _newPaidTo;
            private set
            {
                if(_newPaidTo == value)
                    return;
                _newPaidTo = value;
                RaisePropertyChanged(() => NewPaidTo);
            }
        }


        private string _paymentAmountErrorMessage;

        public string PaymentAmountErrorMessage
        {
            get => _paymentAmountErrorMessage;
            private set
            {
                if(string.Equals(_paymentAmountErrorMessage, value))
                    return;
                _paymentAmountErrorMessage = value;
                RaisePropertyChanged(() => PaymentAmountErrorMessage);
            }
        }


        private string _maximumMonthsMessage;

        public string MaximumMonthsMessage
        {
            get => _maximumMonthsMessage;
            private set
            {
                if(string.Equals(_maximumMonthsMessage, value))
                    return;
                _maximumMonthsMessage = value;
                RaisePropertyChanged(() => MaximumMonthsMessage);
            }
        }

        public override void Prepare(PaymentModel parameter)
        {
            Model = parameter.Clone();
            // Seeds the text from Model.Amount using decimal.ToString. That uses the current
            // culture, the same culture decimal.TryParse uses in GetAmount.
            PaymentAmount = Model.Amount.ToString();
            NewPaidTo = Model.NewPayToDate;
        }

        private async Task Update()
        {
            // Quietly does nothing if the last check left an error, or if no paid-to date has
            // arrived yet (for example, while a lookup is running and NewPaidTo is null). It then
            // revalidates, because PaymentAmount may have changed since.
            if(!string.IsNullOrEmpty(PaymentAmountErrorMessage) || !NewPaidTo.HasValue)
                return;
            if(!IsAmountValid())
                return;

            var amount = GetAmount();

            Model.Amount = amount;
            Model.NewPayToDate = NewPaidTo.Value;

            await Close(Model);
        }

        private async Task CalculatePaidToDate()
        {
            // Resets the busy flag and the previous result first. An empty or unparsable amount
            // therefore leaves NewPaidTo null and the flag off. An amount over the maximum returns
            // before any lookup, with the messages already set by IsAmountValid.
            IsPaidToDateBusy = false;
            var amount = GetAmount();
            NewPaidTo = null;
            _calculatePaidToTask = null;
            if(amount != null)
            {
                if(!IsAmountValid())
                    return;

                IsPaidToDateBusy = true;
                var task = this.DataCall(ct => DataService.GetPaidToDate(amount.Value, ct));
                _calculatePaidToTask = task;
                // A later call may finish first; only the most recently started call sets NewPaidTo.
                var paidTo = await task;
                if(_calculatePaidToTask != task)
                    return;
                NewPaidTo = paidTo;
                IsPaidToDateBusy = false;
            }
        }

        private bool IsAmountValid()
        {
            var amount = GetAmount();
            if(amount != null)
            {
                // Example with MaximumPaymentAmount.Amount at 500: entering 600 sets both messages
                // and fails, while 500 passes because the test is strictly greater-than.
                // Unparsable text returns false and leaves the messages untouched.
                if(amount > Model.MaximumPaymentAmount.Amount)
                {
                    PaymentAmountErrorMessage = string.Format(Resources.PleaseEnterAValidAmount, Model.MaximumPaymentAmount.Amount.ToString());
                    MaximumMonthsMessage = string.Format(Resources.YouCanOnlyPayUpToMonthsUpFront, Model.MaximumPaymentAmount.NumberOfMonths);
                    return false;
                }
                PaymentAmountErrorMessage = string.Empty;
                MaximumMonthsMessage = string.Empty;
                return true;
            }
            return false;
        }

        private decimal? GetAmount()
        {
            // Dollar signs are removed before parsing, so "$120.50" yields 120.50. Whitespace-only
            // or unparsable text yields null, not zero.
            var amountToParse = PaymentAmount?.Replace("$", "");
            if(!string.IsNullOrWhiteSpace(amountToParse) && decimal.TryParse(amountToParse, out var amount))
            {
                return amount;
            }
            return null;
        }
    }
}
