/*
 * Handles a failed payment. Prepare picks the message to show. Initialize then sends the
 * navigation service a close hint naming PaymentSummaryViewModel. From here the user can retry:
 * the model is flagged for verification and goes back to the amount or by-date entry screen,
 * depending on IsPayByAmount. Or the user can exit: one hint lists every payment-flow view model
 * type, and then this view model closes itself. The same Model instance is passed forward, so
 * changes made here travel with it.
 */
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Fusion.MobileHealthFund.Core.ViewModels.Payment
{

    public class PaymentUnsuccessfulViewModel
        : BaseViewModel<PaymentModel>
    {
        private IMvxNavigationService _navigationService;
        private IAnalyticsService _analyticsService;


        public override string Title => Resources.PaymentUnsuccessful;
        public override string ScreenName => "Payment_unsuccessful";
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

        private string _paymentMessage;

        public string PaymentMessage
        {
            get => _paymentMessage;
            set
            {
                if(string.Equals(_paymentMessage, value)) return;
                _paymentMessage = value;
                RaisePropertyChanged(() => PaymentMessage);
            }
        }

        /// <summary>
        /// Each read of ExitCommand or ReviewPaymentCommand builds a new AnalyticsAsyncCommand, so
        /// two reads return two distinct command objects.
        /// </summary>
        public IMvxAsyncCommand ExitCommand => new AnalyticsAsyncCommand(AnalyticsService, "Payment_intro_amount_button_tapped", ExitTapped);

        public IMvxAsyncCommand ReviewPaymentCommand => new AnalyticsAsyncCommand(AnalyticsService, "Payment_intro_Paid_Date_button_tapped", ReviewPaymentTapped);


        public PaymentUnsuccessfulViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Runs only after base initialisation finishes. This hint names
            // PaymentSummaryViewModel alone, unlike the hint in ExitTapped, which also lists the
            // entry screens.
            await _navigationService.ChangePresentation(new CloseViewModelsPresentationHint
            {
                ViewModelTypes = { typeof(PaymentSummaryViewModel) }
            });
        }

        public override void Prepare(PaymentModel parameter)
        {
            Model = parameter;
            // Falls back to the fixed text when PaymentResult.Message is null or empty.
            // PaymentResult itself is read without a check, so the incoming model must have it
            // set.
            if(!string.IsNullOrEmpty(Model.PaymentResult.Message))
            {
                PaymentMessage = Model.PaymentResult.Message;
            }
            else
            {
                PaymentMessage = "Payment Failed";
            }
        }

        private async Task ReviewPaymentTapped()
        {
            // The flag is set on the shared model before navigating, so the entry screen receives
            // it already set.
            Model.NeedVerify = true;
            if(Model.IsPayByAmount)
                await _navigationService.Navigate<PaymentAmountViewModel, PaymentModel>(Model);
            else
                await _navigationService.Navigate<PaymentByDateViewModel, PaymentModel>(Model);
        }

        private async Task ExitTapped()
        {
            await _navigationService.ChangePresentation(new CloseViewModelsPresentationHint
            {
                ViewModelTypes =
                {
                    typeof(PaymentIntroViewModel),
                    typeof(PaymentAmountViewModel),
                    typeof(PaymentCreditCardViewModel),
                    typeof(PaymentByDateViewModel),
                    typeof(PaymentSummaryViewModel),
                    typeof(PaymentUnsuccessfulViewModel)
                }
            });
            // The hint list already includes this view model's own type. The explicit Close runs
            // only after the presentation change has been awaited.
            await _navigationService.Close(this);
        }
    }
}
