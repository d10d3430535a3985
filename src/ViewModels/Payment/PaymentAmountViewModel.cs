/*
 * Runs the payment step where the user enters an amount: it validates the typed text against the
 * maximum payable, asks the data service which paid-to date that amount reaches, and passes the
 * PaymentModel on to the credit card step. Prepare receives the model passed in by navigation.
 * Initialize then loads any missing maximum, plan and current paid-to date, and may prefill an
 * arrears amount. CalculatePaidToDate keeps its pending request in a field so that Next can wait
 * for it. IsAmountValid writes the error messages that IsValid then reads.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Constants;
using Fusion.MobileHealthFund.Core.Extensions;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.Payment;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Payment
{
    public class PaymentAmountViewModel : BaseViewModel<PaymentModel>
    {
        private IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        
        string _paymentAmount;
        decimal? _amount;
        bool _isPaidToDateBusy;
        DateTime? _newPaidTo;
        string _paymentAmountErrorMessage;
        string _maximumMonthsMessage;
        PaymentModel _model = new PaymentModel();
        /// <summary>
        /// Holds the most recent paid-to request. CalculatePaidToDate resets it to null before
        /// deciding whether to start a new request, so a stale request never stays here.
        /// </summary>
        private Task<DateTime?> _calculatePaidToTask;

        public PaymentAmountViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Model?.NeedVerify == true ? Resources.VerifyAmount : Resources.EnterAmount;
        public override string ScreenName => "enter_payment_amount";

        /// <summary>
        /// Each read of this property builds a new command instance around CalculatePaidToDate.
        /// </summary>
        public IMvxAsyncCommand CalculatePaidToDateCommand => new MvxAsyncCommand(CalculatePaidToDate);

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next, allowConcurrentExecutions:false);  

        public string PaymentAmount
        {
            get => _paymentAmount;
            set
            {
                // Uses an ordinal comparison, so only a real change in the text raises a
                // notification.
                if (string.Equals(_paymentAmount, value, StringComparison.Ordinal))
                {
                    return;
                }
                _paymentAmount = value;
                RaisePropertyChanged(() => PaymentAmount);
            }
        }

        public decimal? Amount
        {
            get => _amount;
            private set
            {
                if (_amount == value)
                {
                    return;
                }
                _amount = value;
                RaisePropertyChanged(() => Amount);
            }
        }

        public bool IsPaidToDateBusy
        {
            get => _isPaidToDateBusy;
            private set
            {
                if (_isPaidToDateBusy == value)
                {
                    return;
                }
                _isPaidToDateBusy = value;
                RaisePropertyChanged(() => IsPaidToDateBusy);
            }
        }

        public DateTime? NewPaidTo
        {
            get => _newPaidTo;
            private set
            {
                if (_newPaidTo == value)
                {
                    return;
                }
                _newPaidTo = value;
                RaisePropertyChanged(() => NewPaidTo);
            }
        }

        public string PaymentAmountErrorMessage
        {
            get => _paymentAmountErrorMessage;
            private set
            {
                if (string.Equals(_paymentAmountErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _paymentAmountErrorMessage = value;
                RaisePropertyChanged(() => PaymentAmountErrorMessage);
            }
        }

        public string MaximumMonthsMessage
        {
            get => _maximumMonthsMessage;
            private set
            {
                if (string.Equals(_maximumMonthsMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _maximumMonthsMessage = value;
                RaisePropertyChanged(() => MaximumMonthsMessage);
            }
        }

        public PaymentModel Model
        {
            get => _model;
            set
            {
                if (Equals(_model, value))
                {
                    return;
                }
                _model = value;
                RaisePropertyChanged(() => Title); // since title is based off Need Verify
                RaisePropertyChanged(() => Model);
            }
        }

        public override string[] Steps => StepsHelper.Payment;

        public override int CurrentStep => 2;

        public override string Subtitle => Resources.EnterDetails;

        /// <summary>
        /// When the model comes back to be verified, the previous amount is shown with two decimals
        /// (45.5 becomes "45.50"). The earlier paid-to date is restored too, so Next can go ahead
        /// without a new calculation.
        /// </summary>
        public override void Prepare(PaymentModel parameter)
        {
            base.Prepare();
            Model = parameter;
            if (Model.NeedVerify)
            {
                PaymentAmount = Model.Amount?.ToString("0.00");
                NewPaidTo = Model.NewPayToDate;
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Each lookup runs only when the incoming model lacks the value, so data already
            // carried in the model is not fetched again.
            if (Model.MaximumPaymentAmount == null)
            {
                Model.MaximumPaymentAmount = await DataCall(DataService.GetMaximumAmountPayable);
            }
            
            if (Model.Plan == null)
            {
                Model.Plan = await DataCall(DataService.GetPlan);

                Model.CurrentPaidToDate = Model.Plan?.DatePaidTo;
                // When the plan gives no paid-to date, the service is asked for the date reached
                // by paying 0, which is the date as it stands now.
                if (Model.CurrentPaidToDate == null)
                {
                    Model.CurrentPaidToDate = await DataCall(GetToDate);
                }
            }

            // The arrears prefill asks for the amount due up to the day before the next
            // contribution.
            if (Model.ShowArrears && Model.Plan?.DateNextContribution != null)
            {
                var amount = await DataCall(GetPaymentAmount);
                
                if (amount != null && amount > 0M)
                {
                    PaymentAmount = amount.Value.ToString("0.00");
                    // The date is recalculated only when one already exists, such as one restored
                    // by Prepare. Otherwise the prefilled amount is left without a date until the
                    // command runs.
                    if (NewPaidTo != null)
                    {
                        await CalculatePaidToDate();
                    }
                }
            }
            
            Task<DateTime?> GetToDate(CancellationToken ct) => DataService.GetPaidToDate(0, ct);
            Task<decimal?> GetPaymentAmount(CancellationToken ct) =>
                DataService.GetPaymentAmount(Model.Plan.DateNextContribution.Value.AddDays(-1), ct);
        }

        /// <summary>
        /// Does nothing unless the input is valid and a paid-to date is known. In every other case
        /// the user stays on this screen without any new message from this method.
        /// </summary>
        private async Task Next()
        {
            if(!IsValid())
            {
                return;
            }
            
            var amount = GetAmount();
            
            //Ensure we are not calculating the pay to date
            if (_calculatePaidToTask != null && !_calculatePaidToTask.IsCompleted)
            {
                IsBusy = true;
                await _calculatePaidToTask;
                IsBusy = false;
            }
            
            // A calculation that returned no date, or an amount that no longer parses, stops
            // navigation at this point.
            if (amount != null && NewPaidTo.HasValue)
            {
                Model.NeedVerify = false;
                Model.IsPayByAmount = true;
                Model.IsPayByDate = false;
                Model.Amount = amount;
                Model.NewPayToDate = NewPaidTo.Value;

                await _navigationService.Navigate<PaymentCreditCardViewModel, PaymentModel>(Model);
                // The event is logged only after the navigation call has finished.
                _analyticsService.LogEvent("payment_amount_entered", null);
            }
        }

        /// <summary>
        /// IsAmountValid must run first because it refreshes PaymentAmountErrorMessage. Checking
        /// the message before that would read the result of an older input.
        /// </summary>
        private bool IsValid()
        {
            if (!IsAmountValid())
            {
                return false;
            }
            if (!string.IsNullOrEmpty(PaymentAmountErrorMessage))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(PaymentAmount))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears NewPaidTo and the stored task before parsing. An empty or unparsable amount
        /// therefore leaves no date, and Next will not navigate.
        /// </summary>
        private async Task CalculatePaidToDate()
        {
            // Resetting the flag here means it stays false when the method returns early for an
            // invalid amount.
            IsPaidToDateBusy = false;

            var amount = GetAmount();
            NewPaidTo = null;
            _calculatePaidToTask = null;
            if (amount != null)
            {
                if (!IsAmountValid())
                {
                    return;
                }
                
                IsPaidToDateBusy = true;

                // Keeps the task in a field so Next can await the same request instead of starting
                // another. Only the most recently started call sets NewPaidTo.
                var task = DataCall(ct => DataService.GetPaidToDate(amount.Value, ct), null, null, false);
                _calculatePaidToTask = task;
                
                var paidTo = await task;
                // A newer call has replaced or cleared the field, so this result is dropped. The
                // newer call is left to set NewPaidTo and the busy flag.
                if (_calculatePaidToTask != task)
                {
                    return;
                }

                NewPaidTo = paidTo;

                IsPaidToDateBusy = false;
            }
        }

        /// <summary>
        /// Sets the error messages as a side effect as well as returning the result. For example,
        /// "12.345" rounds to 12.35, which differs from the input, so the two-decimal message is
        /// set. With a maximum of 500, "600" sets both the amount message and the months message.
        /// </summary>
        private bool IsAmountValid()
        {
            var paymentAmount = GetAmount();
            if (paymentAmount != null)
            {
                //Check if two decimal placs only
                if (decimal.Round(paymentAmount.Value, 2) != paymentAmount)
                {
                    PaymentAmountErrorMessage = Resources.PleaseEnterAValidAmountWith2DecimalPlaces;
                    return false;
                }

                // Check if amount does not exceed maximum allowed
                if (paymentAmount > Model.MaximumPaymentAmount.Amount)
                {
                    PaymentAmountErrorMessage = string.Format(Resources.PleaseEnterAValidAmount, Model.MaximumPaymentAmount.Amount.ToString("0.00"));
                    MaximumMonthsMessage = string.Format(Resources.YouCanOnlyPayUpToMonthsUpFront, Model.MaximumPaymentAmount.NumberOfMonths);
                    return false;
                }

                // Both messages are cleared only here. The two-decimal error and the unparsable
                // case leave any earlier months message in place.
                PaymentAmountErrorMessage = string.Empty;
                MaximumMonthsMessage = string.Empty;
                return true;
            }

            // Empty or unparsable text gets the same message as an amount that is too large,
            // quoting the maximum.
            PaymentAmountErrorMessage = string.Format(Resources.PleaseEnterAValidAmount, Model.MaximumPaymentAmount.Amount.ToString("0.00"));
            return false;
        }

        /// <summary>
        /// Removes every "$" wherever it appears and parses the rest with decimal.TryParse in the
        /// current culture. For example, "$1,234.50" gives 1234.50 where comma is the group
        /// separator, and whitespace or text that cannot be parsed gives null.
        /// </summary>
        private decimal? GetAmount()
        {
            var amount = PaymentAmount?.Replace("$", "");
            if (!string.IsNullOrWhiteSpace(amount) && decimal.TryParse(amount, out var amt))
            {
                return amt;
            }
            return null;
        }
    }
}
