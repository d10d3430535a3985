using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.Payment;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Payment
{
    /// <summary>
    /// Landing step of the payment flow: decides from the fund configuration and the member's plan
    /// which options to offer, loads the maximum payable amount in the background, and passes one
    /// shared PaymentModel to the amount or date screen.
    /// </summary>
    public class PaymentIntroViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Holds the LoadData task started in Initialize; the tap handlers await it so they act
        /// only once the maximum amount request has finished.
        /// </summary>
        private Task _loadDataTask;

        /// <summary>
        /// Collects the plan, paid-to date and maximum amount across Initialize and LoadData, and
        /// is passed as the navigation parameter to the next payment screen.
        /// </summary>
        private readonly PaymentModel _model = new PaymentModel();

        public PaymentIntroViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.MakeAPayment;
        public override string ScreenName => "payment_intro";

        public string PaymentIntroDescription
        {
            get => _paymentIntroDescription;
            private set
            {
                // The ordinal comparison skips the change notification when the text is unchanged.
                if (String.Equals(_paymentIntroDescription, value, StringComparison.Ordinal))
                    return;

                _paymentIntroDescription = value; 
                RaisePropertyChanged(() => PaymentIntroDescription);
            }
        }

        /// <summary>
        /// Shown only when the plan allows immediate payments and no member sign-in URL is
        /// configured; for example, with a sign-in URL set, both pay buttons are hidden whatever
        /// the plan says.
        /// </summary>
        public bool ShowPayByDateButton => AllowImmediatePayments && !ShowMemberLoginButton;
        public bool ShowPayByAmountButton => AllowImmediatePayments && !ShowMemberLoginButton;
        public bool ShowNextButton => !AllowImmediatePayments && false;
        /// <summary>
        /// A non-empty sign-in URL in the fund configuration switches the screen to the member
        /// login option.
        /// </summary>
        public bool ShowMemberLoginButton => !String.IsNullOrEmpty(FundConfiguration.PaymentLandingPageMemberSignInUrl);

        public override string[] Steps => StepsHelper.Payment;
        public override int CurrentStep => 1;
        public override string Subtitle => Resources.SelectOption;

        /// <summary>
        /// Each command logs its named analytics event through AnalyticsAsyncCommand and runs its
        /// handler.
        /// </summary>
        public IMvxAsyncCommand AmountCommand => new AnalyticsAsyncCommand(AnalyticsService, "Payment_intro_amount_button_tapped", AmountTapped);

        public IMvxAsyncCommand DateCommand => new AnalyticsAsyncCommand(AnalyticsService, "Payment_intro_Paid_Date_button_tapped", PaidDateTapped);

        public IMvxAsyncCommand MemberLoginCommand  => new AnalyticsAsyncCommand(AnalyticsService, "payment_Member_sign_in_button_tapped", MemberLoginTapped);

        /// <summary>
        /// Caches the service response; LoadData calls the service only while this is null.
        /// </summary>
        CalculateMaximumPaymentAmountResponse MaximumPaymentAmountResponse
        {
            get => _maximumPaymentAmountResponse;
            set
            {
                if (Equals(_maximumPaymentAmountResponse, value))
                    return;
                
                _maximumPaymentAmountResponse = value; 
                RaisePropertyChanged(() => MaximumPaymentAmountResponse);
            }
        }

        bool _allowImmediatePayments;
        string _paymentIntroDescription;
        private CalculateMaximumPaymentAmountResponse _maximumPaymentAmountResponse;

        // although this is a server side restriction, we are going to produce a local error message restricting the member
        // from commencing the payment process at all
        public bool AllowImmediatePayments
        {
            get => _allowImmediatePayments;
            set
            {
                if (_allowImmediatePayments == value)
                    return;

                _allowImmediatePayments = value;
                // The button visibility properties are computed from this flag, so each one must
                // be re-announced when it changes.
                RaisePropertyChanged(() => ShowPayByDateButton);
                RaisePropertyChanged(() => ShowPayByAmountButton);
                RaisePropertyChanged(() => ShowNextButton);
                RaisePropertyChanged(() => AllowImmediatePayments);
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // With a sign-in URL, only the login option is offered, so the plan and maximum amount
            // are never requested.
            if (ShowMemberLoginButton)
            {
                PaymentIntroDescription = Resources.PaymentIntroDescription;
                return;
            }

            // Not awaited here, so the maximum amount loads alongside the plan request below.
            _loadDataTask = BackgroundDataCall(LoadData);

            _model.Plan = await DataCall(DataService.GetPlan);
            if (_model.Plan != null)
            {
                // The plan's flag drives both the button visibility and the choice of description
                // text.
                AllowImmediatePayments = _model.Plan.AllowImmediatePayments;
                // set intro description based on results
                PaymentIntroDescription = _model.Plan.AllowImmediatePayments ? Resources.PaymentIntroDescription : Resources.YourCurrentPlanDoesNotAllowUpFrontContributionPayments;
                _model.CurrentPaidToDate = _model.Plan?.DatePaidTo;

                // Falls back to the paid-to date service when the plan carries no date.
                if (!_model.CurrentPaidToDate.HasValue)
                    _model.CurrentPaidToDate = await DataCall(ct => DataService.GetPaidToDate(0, ct));
            }
        }

        private async Task LoadData(CancellationToken cancellationToken)
        {
            // Reuses a response that was already fetched.
            if (MaximumPaymentAmountResponse == null)
                MaximumPaymentAmountResponse = await DataService.GetMaximumAmountPayable(cancellationToken);

            // The response is copied even when the service returned null, so MaximumPaymentAmount
            // stays null and the tap handlers treat that as a failed load.
            _model.NeedVerify = false;
            _model.MaximumPaymentAmount = MaximumPaymentAmountResponse;
        }

        private async Task AmountTapped()
        {
            // IsBusy wraps the await so the view can show progress while the background load
            // finishes.
            IsBusy = true;
            await _loadDataTask;
            IsBusy = false;

            // A null maximum amount gives an alert whose text depends on whether the membership is
            // suspended; otherwise navigation also needs the plan to allow immediate payments, and
            // a missing plan counts as not allowed.
            if (_model.MaximumPaymentAmount == null)
                AlertText = IsMembershipSuspended ? Resources.PaymentDetailsSuspendedError : Resources.PaymentDetailsLoadingError;
            else if (_model.Plan?.AllowImmediatePayments ?? false)
                await _navigationService.Navigate<PaymentAmountViewModel, PaymentModel>(_model);
        }

        private async Task PaidDateTapped()
        {
            IsBusy = true;
            await _loadDataTask;
            IsBusy = false;

            // Same checks as AmountTapped, but on success it navigates to the by-date screen.
            if (_model.MaximumPaymentAmount == null)
                AlertText = IsMembershipSuspended ? Resources.PaymentDetailsSuspendedError : Resources.PaymentDetailsLoadingError;
            else if (_model.Plan?.AllowImmediatePayments ?? false)
                await _navigationService.Navigate<PaymentByDateViewModel, PaymentModel>(_model);
        }

        private async Task MemberLoginTapped ()
        {
            // Opens the configured sign-in URL through the Xamarin.Essentials browser.
            await Xamarin.Essentials.Browser.OpenAsync (FundConfiguration.PaymentLandingPageMemberSignInUrl);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Logged every time the view appears, not only on the first initialization.
            _analyticsService.LogEvent("user_starts_Payment_process", null);
        }
    }
}
