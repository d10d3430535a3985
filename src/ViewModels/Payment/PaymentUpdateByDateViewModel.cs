/*
 * Lets the user pick a new paid-to date, shows the amount needed to reach it, and returns the
 * edited model to the caller. Prepare clones the incoming PaymentModel and seeds EnteredDate and
 * Amount from the clone. Every change to EnteredDate starts Calculate without awaiting it.
 * Calculate checks the date against MaximumPaymentAmount.Date and asks
 * DataService.GetPaymentAmount for the amount. Update waits for the most recent lookup,
 * revalidates through IsValid, and on success switches the model to pay-by-date before passing it
 * to Close.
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
    public class PaymentUpdateByDateViewModel : BaseViewModel<PaymentModel, PaymentModel>
    {
        private IMvxNavigationService _navigationService;
        private IAnalyticsService _analyticsService;
        public PaymentUpdateByDateViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        /// <summary>
        /// Holds the lookup most recently started by Calculate or IsValid. Update awaits it, and
        /// Calculate checks it before clearing AmountBusy for a discarded result.
        /// </summary>
        private Task<decimal?> _calculateAmountTask;
        public override string Title => Resources.UpdateDate;
        public override string ScreenName => "update_payment_by_date";


        private decimal? _amount;

        public decimal? Amount
        {
            get => _amount;
            set
            {
                if(_amount == value)
                    return;
                _amount = value;
                RaisePropertyChanged(() => Amount);
            }
        }


        private DateTime? _enteredDate;

        public DateTime? EnteredDate
        {
            get => _enteredDate;
            set
            {
                if(_enteredDate == value)
                    return;
                _enteredDate = value;
                // Calculate starts before the change notification is raised, so the lookup is
                // already under way when bindings see the new date. This includes the assignment
                // in Prepare.
                OnEnteredDateChanged();
                RaisePropertyChanged(() => EnteredDate);
            }
        }


        private bool _amountBusy;

        public bool AmountBusy
        {
            get => _amountBusy;
            private set
            {
                if(_amountBusy == value) return;
                _amountBusy = value;
                RaisePropertyChanged(() => AmountBusy);
            }
        }

        public IMvxAsyncCommand UpdateCommand => new AnalyticsAsyncCommand(AnalyticsService, "Payment_update_by_date_button_tapped", Update);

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

        private string _paymentByDateErrorMessage;

        public string PaymentByDateErrorMessage
        {
            get => _paymentByDateErrorMessage;
            set
            {
                if(string.Equals(_paymentByDateErrorMessage, value)) return;
                _paymentByDateErrorMessage = value;
                RaisePropertyChanged(() => PaymentByDateErrorMessage);
            }
        }

        public override void Prepare(PaymentModel parameter)
        {
            Model = parameter.Clone();
            EnteredDate = Model.NewPayToDate;
            // Assigned after EnteredDate, so the lookup started by that assignment is already
            // running. When it completes for the same date, its result replaces this value.
            Amount = Model.Amount;
        }

        private async Task Update()
        {
            if(_calculateAmountTask != null && !_calculateAmountTask.IsCompleted)
            {
                await _calculateAmountTask;
            }

            if(await IsValid())
            {
                Model.NewPayToDate = EnteredDate ?? DateTime.Now;
                // Clearing IsPayByAmount is what routes a later retry from the unsuccessful screen
                // to the by-date entry screen.
                Model.IsPayByAmount = false;
                Model.IsPayByDate = true;

                await Close(Model);
            }
        }

        private void OnEnteredDateChanged()
        {
            Calculate();
        }

        private async Task Calculate()
        {
            // If the date is past the maximum, the error is set and the method returns without a
            // lookup, so the previous Amount stays on screen. A cleared date clears the error and
            // also skips the lookup.
            if(EnteredDate.HasValue && !EnteredDateIsValid())
            {
                PaymentByDateErrorMessage = Resources.PleaseEnterAValidDate;
                return;
            }


            PaymentByDateErrorMessage = string.Empty;
            if(!EnteredDate.HasValue)
            {
                return;
            }

            AmountBusy = true;
            var requestedDate = EnteredDate.Value;
            var task = this.DataCall(ct => DataService.GetPaymentAmount(requestedDate, ct));
            _calculateAmountTask = task;

            var calculatedAmount = await task;
            // The date was captured before awaiting. If the user picked another date in the
            // meantime, the result is discarded, and AmountBusy is cleared only if this was also
            // the newest lookup.
            if(EnteredDate != requestedDate)
            {
                if(_calculateAmountTask == task)
                    AmountBusy = false;
                return;
            }
            // A lifted comparison of null with 0 is false, so a null result takes the else branch
            // the same way 0 or a negative amount does.
            if(calculatedAmount > 0)
            {
                Amount = calculatedAmount;
            }
            else
            {
                PaymentByDateErrorMessage = Resources.PleaseEnterADateGreaterThanCurrentPaidTo;
                Amount = null;
            }

            AmountBusy = false;
        }

        private bool EnteredDateIsValid()
        {
            if(EnteredDate.HasValue)
                return Model.MaximumPaymentAmount.Date.Date.CompareTo(EnteredDate.Value.Date) >= 0;
            return false;
        }

        private async Task<bool> IsValid()
        {
            if(!EnteredDateIsValid())
            {
                PaymentByDateErrorMessage = Resources.PleaseEnterAValidDate;
                return false;
            }

            // When no amount is known yet, it is fetched here and the task is stored in the shared
            // field. A null result sets ErrorText rather than the date message, and validation
            // fails.
            if(!Amount.HasValue)
            {
                _calculateAmountTask = this.DataCall(ct => DataService.GetPaymentAmount(EnteredDate.Value, ct));
                var calculatedAmount = await _calculateAmountTask;
                if(!calculatedAmount.HasValue)
                {
                    ErrorText = "Error calculating payment amount. Please try again later.";
                }
                else if(calculatedAmount > 0)
                {
                    Amount = calculatedAmount;
                    return true;
                }
                else
                {
                    PaymentByDateErrorMessage = Resources.PleaseEnterADateGreaterThanCurrentPaidTo;
                    return false;
                }
                return false;
            }

            return true;
        }
    }
}
