/*
 * Drives the pay-by-date step of the payment flow: the user picks a new paid-to date, the view
 * model fetches the amount owed for it, and on Next it writes the date and amount into the shared
 * PaymentModel and moves on to card entry. Setting EnteredDate starts Calculate without awaiting
 * it. Calculate checks the date against the model's maximum and the plan's current paid-to date,
 * then fetches the amount. The latest fetch is tracked in _calculateAmountTask, so stale results
 * are dropped and Next can wait for one still running. Initialize fills any model data the earlier
 * step did not supply.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.Payment;
using Fusion.MobileHealthFund.Core.Services;

namespace Fusion.MobileHealthFund.Core.ViewModels.Payment
{
    public class PaymentByDateViewModel : BaseViewModel<PaymentModel>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        private decimal? _amount;
        private DateTime? _enteredDate;

        /// <summary>
        /// Latest amount request, or null once Calculate restarts or finds nothing to fetch.
        /// Results are kept only while the finished task is still the one stored here, compared by
        /// reference.
        /// </summary>
        private Task<decimal?> _calculateAmountTask;
        private string _paymentAmount;
        private bool _amountBusy;
        private string _paymentByDateErrorMessage;
        private PaymentModel _model = new PaymentModel();

        public PaymentByDateViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        /// <summary>
        /// NeedVerify on the model means earlier input is being checked again, so the verify
        /// wording is shown; a null model counts as not verifying.
        /// </summary>
        public override string Title
            => !(Model?.NeedVerify ?? false)
                ? Resources.EnterPaymentDate
                : Resources.VerifyPaymentDate;

        public override string ScreenName => "enter_payment_date";

        public IMvxAsyncCommand NextCommand => new MvxAsyncCommand(Next);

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

        public DateTime? EnteredDate
        {
            get => _enteredDate;
            set
            {
                if (_enteredDate == value)
                {
                    return;
                }

                _enteredDate = value;
                // PaymentAmount is raised before the calculation starts because its getter depends
                // on whether a date is set; the calculation then carries on in the background
                // without being awaited.
                RaisePropertyChanged(() => PaymentAmount);
                OnEnteredDateChanged();
                RaisePropertyChanged(() => EnteredDate);
            }
        }

        public string PaymentAmount
        {
            // Shows a dash until a date is chosen, whatever _paymentAmount holds.
            get => EnteredDate.HasValue ? _paymentAmount : "-";
            set
            {
                if (string.Equals(_paymentAmount, value, StringComparison.Ordinal))
                {
                    return;
                }

                _paymentAmount = value;
                RaisePropertyChanged(() => PaymentAmount);
            }
        }

        public bool AmountBusy
        {
            get => _amountBusy;
            private set
            {
                if (_amountBusy == value)
                {
                    return;
                }

                _amountBusy = value;
                RaisePropertyChanged(() => AmountBusy);
            }
        }

        public string PaymentByDateErrorMessage
        {
            get => _paymentByDateErrorMessage;
            set
            {
                if (string.Equals(_paymentByDateErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _paymentByDateErrorMessage = value;
                RaisePropertyChanged(() => PaymentByDateErrorMessage);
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
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => Model);
            }
        }

        public override string[] Steps => StepsHelper.Payment;

        public override int CurrentStep => 2;

        public override string Subtitle => Resources.EnterDetails;

        public override void Prepare(PaymentModel parameter)
        {
            base.Prepare();
            Model = parameter;

            // When verifying, the amount and date kept on the model are restored; assigning
            // EnteredDate also starts a fresh calculation that may later replace the restored
            // Amount.
            if (Model.NeedVerify)
            {
                Amount = Model.Amount;
                EnteredDate = Model.NewPayToDate;
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Each lookup runs only for data the model lacks, so a model that already carries
            // these values skips the calls.
            if (Model.MaximumPaymentAmount == null)
            {
                Model.MaximumPaymentAmount = await DataCall(DataService.GetMaximumAmountPayable);
            }

            if (Model.Plan == null)
            {
                Model.Plan = await DataCall(DataService.GetPlan);
                Model.CurrentPaidToDate = Model.Plan?.DatePaidTo;

                // The paid-to date comes from the plan when it has one; otherwise GetPaidToDate is
                // called, because ??= runs its right side only while the value is still null.
                Model.CurrentPaidToDate ??=
                    await DataCall(ct => DataService.GetPaidToDate(0, ct));
            }
        }

        private async Task Next()
        {
            // Waits for an amount request still running so IsValid sees its result instead of
            // issuing a second request.
            if (_calculateAmountTask != null && !_calculateAmountTask.IsCompleted)
            {
                await _calculateAmountTask;
            }

            if (await IsValid())
            {
                Model.NeedVerify = false;
                Model.IsPayByDate = true;
                Model.IsPayByAmount = false;
                Model.Amount = Amount;
                Model.NewPayToDate = EnteredDate ?? DateTime.Now;
                await _navigationService.Navigate<PaymentCreditCardViewModel, PaymentModel>(Model);
                // The analytics event is logged only after the navigation call has completed.
                _analyticsService.LogEvent("payment_date_entered");
            }
        }

        private void OnEnteredDateChanged()
        {
            Calculate();
        }

        private async Task Calculate()
        {
            // Clearing the tracked task first means an earlier Calculate still awaiting its
            // request finds a different task when it resumes and drops its result.
            _calculateAmountTask = null;
            AmountBusy = false;
            if (!EnteredDate.HasValue)
            {
                return;
            }

            if (!EnteredDateIsValid())
            {
                PaymentByDateErrorMessage = Resources.PleaseEnterAValidDate;
                return;
            }

            // Dates are compared without time of day, so a date equal to the current paid-to date
            // is rejected as well as earlier ones; unlike the maximum-date branch above, this one
            // also clears Amount.
            if (Model?.Plan?.DatePaidTo != null && EnteredDate?.Date <= Model.Plan.DatePaidTo?.Date)
            {
                PaymentByDateErrorMessage = Resources.PleaseEnterADateGreaterThanCurrentPaidTo;
                Amount = null;
                return;
            }

            PaymentByDateErrorMessage = string.Empty;
            AmountBusy = true;

            var task = DataCall(ct => DataService.GetPaymentAmount(EnteredDate.Value, ct));
            _calculateAmountTask = task;
            decimal? value = await task;
            // A newer date was entered while this request ran; that newer call now owns the busy
            // flag and the result, so this one stops here.
            if (task != _calculateAmountTask)
            {
                return;
            }
            // A null or non-positive result counts as no amount owing: null > 0 is false, so a
            // request that returns null also lands in the else branch.
            if (value > 0)
            {
                Amount = value;
            }
            else
            {
                PaymentByDateErrorMessage = Resources.PleaseEnterADateGreaterThanCurrentPaidTo;
                Amount = null;
            }

            AmountBusy = false;
        }

        /// <summary>
        /// The entered date must fall on or before the date carried by MaximumPaymentAmount; with
        /// no entered date the lifted comparison is false, so the date counts as invalid.
        /// </summary>
        private bool EnteredDateIsValid()
            => Model.MaximumPaymentAmount.Date.Date >= EnteredDate?.Date;

        private async Task<bool> IsValid()
        {
            if (!EnteredDate.HasValue)
            {
                PaymentByDateErrorMessage = Resources.PleaseEnterAValidDateInFormat;
                return false;
            }

            if (!EnteredDateIsValid())
            {
                PaymentByDateErrorMessage = Resources.PleaseEnterAValidDate;
                return false;
            }

            // Amount can be missing when the background calculation produced none, so it is
            // fetched again here and awaited; storing the task in _calculateAmountTask makes any
            // older Calculate call drop its own result.
            if (!Amount.HasValue)
            {
                _calculateAmountTask = DataCall(ct => DataService.GetPaymentAmount(EnteredDate.Value, ct));
                var value = await _calculateAmountTask;
                if (value == null)
                {
                    // A null result is shown through the general ErrorText rather than the date
                    // field's message.
                    ErrorText = "Error calculating payment amount. Please try again later.";
                    return false;
                }
                if (value.Value > 0)
                {
                    PaymentByDateErrorMessage = string.Empty;
                    Amount = value;

                    return true;
                }

                PaymentByDateErrorMessage = Resources.PleaseEnterADateGreaterThanCurrentPaidTo;
                return false;
            }

            PaymentByDateErrorMessage = string.Empty;
            return true;
        }
    }
}
