/*
 * Drives the review step of a payment flow, holding the PaymentModel received in Prepare and
 * mutating it in place as edits and results arrive. Initialize loads the terms text, then fills in
 * whichever of amount or new paid-to date the model lacks. It also fetches the member's contact
 * details and membership, and only then picks default receipt channels from global payment
 * settings. Edit commands open child screens and write their results back into Model, recomputing
 * when the amount or date changes. Submit requires accepted terms, copies the chosen receipt
 * contacts into Model, submits and fetches the result, then either navigates to the unsuccessful
 * screen or waits for ShowSuccess to close the earlier payment screens. ErrorText is shared by the
 * terms check and the receipt-address check.
 */
namespace Fusion.MobileHealthFund.Core.ViewModels.Payment
{
    using Acr.UserDialogs;
    using Fusion.MobileHealthFund.Core.Helpers;
    using Fusion.MobileHealthFund.Core.Models;
    using Fusion.MobileHealthFund.Core.Services;
    using Fusion.MobileHealthFund.Core.ViewModels.Membership;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Mail;
    using System.Threading;
    using System.Threading.Tasks;
    using Xamarin.Essentials;

    /// <summary>
    /// The PaymentModel type argument is the navigation parameter handed to Prepare; Steps and
    /// CurrentStep place this screen at step 4 of the payment step list.
    /// </summary>
    public class PaymentSummaryViewModel : BaseViewModel<PaymentModel>
    {
        #region Private Members

        private IMvxNavigationService _navigationService;
        private string _title;

        #endregion

        #region Properties

        /// <summary>
        /// PaymentModel is a class (its properties are assigned through Model), so CacluateData,
        /// UpdateReceiptMethods and Submit change this same instance, and any other holder of it
        /// sees those changes.
        /// </summary>
        private PaymentModel model;
        private string termsText;
        private string paymentTermsText;
        private bool emailEnabled;
        private bool sendEmail;
        private string emailAddress;
        private bool smsEnabled;
        private bool sendSms;
        private string mobileNumber;
        private bool isSubmitLoading;
        private string referenceText;
        private string newPayToDateString;
        private decimal? amount;
        private bool hasAcceptedTerms;
        private PaymentResult paymentResultResponse;
        private Membership membership;
        private bool initialLoading;

        /// <summary>
        /// The platform is Unknown when no device platform is detected, such as under tests. Submit
        /// calls then show the standard busy overlay instead of the custom submit animation, and
        /// CheckPaymentResult logs the completion event itself.
        /// </summary>
        private bool _hasCustomUIAnimation => DeviceInfo.Platform != DevicePlatform.Unknown;

        public override string Title => _title;

        public PaymentModel Model
        {
            get => model;
            set
            {
                // Equals compares with the model's own equality, so assigning the same instance
                // again raises no notification.
                if (Equals(model, value))
                    return;
                model = value;
                RaisePropertyChanged(() => Model);
            }
        }

        #endregion

        public PaymentSummaryViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _title = Resources.ReviewPayment;
        }

        public string TermsText
        {
            get => termsText;
            private set
            {
                if (string.Equals(termsText, value, StringComparison.Ordinal))
                    return;
                termsText = value;
                RaisePropertyChanged(() => TermsText);
            }
        }
        public string PaymentTermsText
        {
            get => paymentTermsText;
            private set
            {
                if (string.Equals(paymentTermsText, value, StringComparison.Ordinal))
                    return;
                paymentTermsText = value;
                RaisePropertyChanged(() => PaymentTermsText);
            }
        }

        public bool EmailEnabled
        {
            get => emailEnabled;
            private set
            {
                if (emailEnabled == value)
                    return;
                emailEnabled = value;
                RaisePropertyChanged(() => EmailEnabled);
            }
        }

        public bool SendEmail
        {
            get => sendEmail;
            set
            {
                if (sendEmail == value)
                    return;
                sendEmail = value;
                // ShowEditEmailAddress has no field of its own and is computed from SendEmail, so
                // its change must be raised here; the command properties build a new instance on
                // every get, so raising them makes bindings fetch fresh commands.
                RaisePropertyChanged(() => ShowEditEmailAddress);
                RaisePropertyChanged(() => ChangeSendEmailCommand);
                RaisePropertyChanged(() => ChangeSendSmsCommand);
                RaisePropertyChanged(() => SendEmail);
            }
        }
        public string EmailAddress
        {
            get => emailAddress;
            set
            {
                if (string.Equals(emailAddress, value, StringComparison.Ordinal))
                    return;
                emailAddress = value;
                RaisePropertyChanged(() => EmailAddress);
            }
        }

        public IMvxAsyncCommand ShowUpdateEmailAddressCommand
        {
            // A new command is built on each access; it wraps UpdateEmailAddress and logs the
            // given event name through AnalyticsService.
            get => new AnalyticsAsyncCommand(AnalyticsService, "claim_submitted_tapped", UpdateEmailAddress);
        }

        public bool SmsEnabled
        {
            get => smsEnabled;
            private set
            {
                if (smsEnabled == value)
                    return;
                smsEnabled = value;
                RaisePropertyChanged(() => SmsEnabled);
            }
        }

        public bool ShowEditEmailAddress => SendEmail;

        public bool SendSms
        {
            get => sendSms;
            set
            {
                if (sendSms == value)
                    return;
                sendSms = value;
                // ShowEditMobileNumber mirrors SendSms and is only refreshed by this notification.
                RaisePropertyChanged(() => ShowEditMobileNumber);
                RaisePropertyChanged(() => SendSms);
            }
        }

        public bool ShowEditMobileNumber => SendSms;

        public string MobileNumber
        {
            get => mobileNumber;
            set
            {
                if (string.Equals(mobileNumber, value, StringComparison.Ordinal))
                    return;
                mobileNumber = value;
                RaisePropertyChanged(() => MobileNumber);
            }
        }

        public IMvxAsyncCommand ShowUpdateMobileNumberCommand
        {
            get => new AnalyticsAsyncCommand(AnalyticsService, "claim_submitted_tapped", UpdateMobileNumber);
        }

        public IMvxAsyncCommand SubmitCommand
        {
            get => new AnalyticsAsyncCommand(AnalyticsService, "claim_submitted_tapped", Submit);
        }
        public bool IsSubmitLoading
        {
            get => isSubmitLoading;
            private set
            {
                if (isSubmitLoading == value)
                    return;
                isSubmitLoading = value;
                RaisePropertyChanged(() => IsSubmitLoading);
            }
        }

        public string ReferenceText
        {
            get => referenceText;
            private set
            {
                if (string.Equals(referenceText, value, StringComparison.Ordinal))
                    return;
                referenceText = value;
                RaisePropertyChanged(() => ReferenceText);
            }
        }

        public string NewPayToDateString
        {
            get => newPayToDateString;
            private set
            {
                if (string.Equals(newPayToDateString, value, StringComparison.Ordinal))
                    return;
                newPayToDateString = value;
                RaisePropertyChanged(() => NewPayToDateString);
            }
        }

        public decimal? Amount
        {
            get => amount;
            private set
            {
                if (amount == value)
                    return;
                amount = value;
                RaisePropertyChanged(() => Amount);
            }
        }

        public bool HasAcceptedTerms
        {
            get => hasAcceptedTerms;
            set
            {
                if (hasAcceptedTerms == value)
                    return;
                hasAcceptedTerms = value;
                // OnHasAcceptedTermsChanged runs before HasAcceptedTerms is raised, so any error
                // text is already cleared when bindings react to the new value.
                RaisePropertyChanged(() => AcceptTermsCommand);
                OnHasAcceptedTermsChanged();
                RaisePropertyChanged(() => HasAcceptedTerms);
            }
        }

        public PaymentResult PaymentResultResponse
        {
            get => paymentResultResponse;
            private set
            {
                if (Equals(paymentResultResponse, value))
                    return;
                paymentResultResponse = value;
                RaisePropertyChanged(() => PaymentResultResponse);
            }
        }

        public override string NextButtonText => Resources.PayNow;

        public IMvxAsyncCommand ShowSuccessCommand
        {
            get => new AnalyticsAsyncCommand(AnalyticsService, "payment_submitted_complete", ShowSuccess);
        }

        public Membership Membership
        {
            get => membership;
            set
            {
                if (Equals(membership, value))
                    return;
                membership = value;
                RaisePropertyChanged(() => Membership);
            }
        }

        /// <summary>
        /// These properties also build a new command on each get rather than caching one.
        /// </summary>
        public IMvxAsyncCommand EditAmountCommand => new MvxAsyncCommand(EditAmount);

        public IMvxAsyncCommand EditNewPaidDateCommand => new MvxAsyncCommand(EditNewPaidDate);

        public IMvxCommand<bool?> ChangeSendEmailCommand => new MvxCommand<bool?>(ChangeSendEmail);

        public IMvxCommand<bool?> ChangeSendSmsCommand => new MvxCommand<bool?>(ChangeSendSms);

        public IMvxCommand<bool?> AcceptTermsCommand => new MvxCommand<bool?>(AcceptTerms);

        public bool InitialLoading
        {
            get => initialLoading;
            private set
            {
                if(initialLoading == value)
                    return;
                initialLoading = value;
                RaisePropertyChanged(() => InitialLoading);
            }
        }

        public override string[] Steps => StepsHelper.Payment;

        public override int CurrentStep => 4;

        public override string Subtitle => Resources.ReviewDetails;

        public override void Prepare(PaymentModel parameter)
        {
            Model = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Falls back to the general terms wording when the payment-specific resource is blank
            // or whitespace.
            PaymentTermsText = string.IsNullOrWhiteSpace(Resources.IAgreeWithTheAbovePaymentTerms) ? Resources.IAgreeWithTheAboveTerms : Resources.IAgreeWithTheAbovePaymentTerms;

            var paymentTerms = await DataCall(DataService.GetPaymentTerms);
            
            // A null terms result leaves TermsText at its previous value.
            if (paymentTerms != null)
               TermsText = paymentTerms.Text;

            // The order matters: CacluateData completes the model's amount or date, GetData sets
            // EmailAddress and MobileNumber, and ConfigurePaymentReceipt runs afterwards because
            // it reads those two properties.
            InitialLoading = true;
            await DataCall(CacluateData);
            await DataCall(GetData);
            await DataCall(LoadData);
            InitialLoading = false;

            ConfigurePaymentReceipt();
        }

        private void ConfigurePaymentReceipt()
        {
            // Worked cases: with both an email and a mobile number on enabled channels, the
            // settings defaults apply; with only an email, SendEmail becomes true and SendSms
            // false; with neither, both flags keep their current values and the receipt error is
            // set.
            var paymentSettings = GlobalSettings.PaymentSettings;
            EmailEnabled = paymentSettings.EmailReceiptEnabled;
            SmsEnabled = paymentSettings.SmsReceiptEnabled;

            var hasEmailAddress = !string.IsNullOrEmpty(EmailAddress) && EmailEnabled;
            var hasMobileNumber = !string.IsNullOrEmpty(MobileNumber) && SmsEnabled;

            if (hasEmailAddress && hasMobileNumber)
            {
                SendEmail = paymentSettings.EmailReceiptDefault;
                SendSms = paymentSettings.SmsReceiptDefault;
            }
            else if (hasEmailAddress)
            {
                SendEmail = true;
                SendSms = false;
            }
            else if (hasMobileNumber)
            {
                SendEmail = false;
                SendSms = true;
            }

            UpdatePaymentReceiptError();
        }

        private void UpdatePaymentReceiptError()
        {
            // The email also has to parse as a plain address, while the mobile number only needs
            // to be non-empty; neither check looks at whether the user has switched that channel
            // on.
            var hasEmailAddress = !string.IsNullOrEmpty(EmailAddress) && EmailEnabled && IsValidEmail(EmailAddress);
            var hasMobileNumber = !string.IsNullOrEmpty(MobileNumber) && SmsEnabled;

            if (!hasEmailAddress && !hasMobileNumber)
            {
                ErrorText = Resources.PaymentSummaryReceiptAddressRequired;
                return;
            }
            // Only this method's own message is cleared, so an unrelated error such as the terms
            // message survives.
            if (ErrorText == Resources.PaymentSummaryReceiptAddressRequired)
                ErrorText = string.Empty;
        }

        private async Task CacluateData(CancellationToken cancellationToken)
        {
            // Pay-by-amount asks the service for the paid-to date the amount reaches; otherwise it
            // asks for the amount needed to reach the chosen date, and Amount mirrors Model.Amount
            // in both branches.
            if (Model.IsPayByAmount)
            {
                Amount = Model.Amount;
                // GetValueOrDefault sends 0 when the model carries no amount.
                var newPayToDate = await DataService.GetPaidToDate(Model.Amount.GetValueOrDefault(), cancellationToken);
                Model.NewPayToDate = newPayToDate.Value;
                NewPayToDateString = Model.NewPayToDateString;
            }
            else
            {
                NewPayToDateString = Model.NewPayToDateString;
                Model.Amount = await DataService.GetPaymentAmount(Model.NewPayToDate, cancellationToken);
                Amount = Model.Amount;
            }
        }

        private async Task LoadData(CancellationToken cancellationToken)
        {
            Membership = await DataService.GetMembership(cancellationToken);
        }

        private void ChangeSendEmail(bool? send)
        {
            // A null argument toggles the flag and a value sets it directly, e.g. false after null
            // gives true, and true always gives true.
            SendEmail = send.HasValue ? send.Value : !SendEmail;
        }

        private void ChangeSendSms(bool? send)
        {
            SendSms = send.HasValue ? send.Value : !SendSms;
        }

        private void AcceptTerms(bool? accept)
        {
            HasAcceptedTerms = accept.HasValue ? accept.Value : !HasAcceptedTerms;
        }

        private async Task GetData(CancellationToken cancellationToken)
        {
            var emails = await DataService.GetEmailAddresses(cancellationToken);
            // Takes the first address in list order; a null or empty list leaves EmailAddress
            // null.
            EmailAddress = emails?.FirstOrDefault()?.Email;

            var numbers = await DataService.GetPhoneNumbers(cancellationToken);
            // Picks the first phone in list order whose type is Mobile1 or Mobile2, ignoring any
            // other types.
            MobileNumber = numbers?.FirstOrDefault(n => n.Type == PhoneNumberType.Mobile1 || n.Type == PhoneNumberType.Mobile2)?.Number;
        }

        private async Task UpdateEmailAddress()
        {
            // ShouldSaveToMembership false keeps the edit local to this payment; a null result
            // leaves the address as it was, and the receipt error is recomputed in either case.
            var email = await _navigationService.Navigate<UpdateEmailAddressViewModel, UpdateEmailModel, string>(new UpdateEmailModel
            {
                EmailAddress = EmailAddress,
                ShouldSaveToMembership = false
            });
            if (email != null)
                EmailAddress = email;
            UpdatePaymentReceiptError();
        }

        private async Task UpdateMobileNumber()
        {
            // The current number is always sent typed as Mobile1, whichever mobile slot it came
            // from.
            var number = new PhoneNumber
            {
                Number = MobileNumber,
                Type = PhoneNumberType.Mobile1
            };

            var updated = await _navigationService.Navigate<UpdatePhoneViewModel, UpdatePhoneNumberModel, PhoneNumber>(new UpdatePhoneNumberModel
            {
                PhoneNumber = number,
                ShouldSaveToMembership = false
            });
            if (updated != null)
                MobileNumber = updated.Number;
            UpdatePaymentReceiptError();
        }

        private async Task EditAmount()
        {
            // Model is replaced before any recalculation so CacluateData reads the edited values;
            // e.g. an amount of 100 edited to 150 triggers a reload, while a returned model still
            // at 100 does not.
            var model = await _navigationService.Navigate<PaymentUpdateAmountViewModel, PaymentModel, PaymentModel>(Model);
            var reloadSummary = false;
            if (model != null)
            {
                reloadSummary = Model.Amount != model.Amount;
                Model = model;
            }
            if(reloadSummary)
                await DataCall(CacluateData);
        }

        private async Task EditNewPaidDate()
        {
            var model = await _navigationService.Navigate<PaymentUpdateByDateViewModel, PaymentModel, PaymentModel>(Model);
            var reloadSummary = false;
            if (model != null)
            {
                // CompareTo returning non-zero means the date changed, and that change triggers
                // the amount to be recalculated.
                reloadSummary = Model.NewPayToDate.CompareTo(model.NewPayToDate) != 0;
                Model = model;
            }
            if (reloadSummary)
                await DataCall(CacluateData);
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        private async Task Submit()
        {
            UpdatePaymentReceiptError();

            if (HasAcceptedTerms)
            {
                // Contacts are copied into Model before the submit call so the service receives
                // only the channels that are switched on and filled in.
                UpdateReceiptMethods();
                ErrorText = string.Empty;
                IsSubmitLoading = true;

                string referenceId;
                // The fake path gives UI tests a fixed delay, reference and outcome; it sets
                // ReferenceText before fetching the result.
                if (UITestHelper.IsFakeSubmit)
                {
                    referenceId = await DataCall(async ct => await FakeSubmitPayment(ct), onError: OnError, setBusy: !_hasCustomUIAnimation);
                    ReferenceText = string.Format(Resources.PaymentReferenceNumberText, referenceId);
                    var paymentResult = await DataCall(async ct => await FakeRetrievePaymentResult(ct), onError: OnError, setBusy: !_hasCustomUIAnimation);
                    PaymentResultResponse = paymentResult;
                    Model.PaymentResult = paymentResult;
                }
                else
                {
                    var returnedReferenceId = await DataCall(async ct => await DataService.SubmitPayment(Model, ct), onError: OnError, setBusy: !_hasCustomUIAnimation);
                    referenceId = returnedReferenceId;
                    // A blank reference ends the attempt after resetting IsSubmitLoading; failures
                    // are reported through OnError.
                    if(string.IsNullOrWhiteSpace(referenceId))
                    {
                        IsSubmitLoading = false;
                        return;
                    }
                    var paymentResult = await DataCall(async ct => await DataService.RetrievePaymentResult(referenceId, ct), onError: OnError, setBusy: !_hasCustomUIAnimation);
                    if (paymentResult == null)
                    {
                        IsSubmitLoading = false;
                        return;
                    }
                    // Prefers the reference carried in the payment result and falls back to the
                    // one returned by the submit call.
                    ReferenceText = string.Format(Resources.PaymentReferenceNumberText, paymentResult?.ReferenceId ?? referenceId);
                    PaymentResultResponse = paymentResult;
                    Model.PaymentResult = paymentResult;
                }

                // Card details are cleared only after a result has been stored; the early returns
                // above skip this, so the card data stays on Model for another attempt.
                Model.ClearCardInfo();

                // The loading state is reset before CheckPaymentResult, which may navigate away.
                IsSubmitLoading = false;
                await CheckPaymentResult();
            }
            else
            {
                ErrorText = Resources.YouMustAcceptTheTermsBeforeSubmitting;
            }
        }

        private async Task<string> FakeSubmitPayment(CancellationToken cancellationToken)
        {
            await Task.Delay(4000, cancellationToken);
            return "Ref123456";
        }

        private async Task<PaymentResult> FakeRetrievePaymentResult(CancellationToken cancellationToken)
        {
            await Task.Delay(100, cancellationToken);
            return new PaymentResult
            {
                IsSuccess = UITestHelper.IsPaymentSuccessSubmit ? true : false,
                Message = ""
            };
        }

        private async Task CheckPaymentResult()
        {
            // Only an explicit false counts as a failure; a null or successful result falls
            // through to the else branch.
            if (PaymentResultResponse?.IsSuccess == false)
            {
                // The stored result is cleared and NeedVerify set on Model before the unsuccessful
                // screen receives that same model.
                PaymentResultResponse = null;
                Model.NeedVerify = true;
                 await _navigationService.Navigate<PaymentUnsuccessfulViewModel, PaymentModel>(Model);
            }
            else
            {
                // On real devices the same event is logged instead by ShowSuccessCommand, which
                // wraps ShowSuccess under that event name.
                if (DeviceInfo.Platform == DevicePlatform.Unknown)
                    AnalyticsService.LogEvent("payment_submitted_complete", null);
            }
        }

        private void UpdateReceiptMethods()
        {
            // A channel that is switched off or has no contact sends an empty string rather than
            // null.
            if (SendEmail && !string.IsNullOrEmpty(EmailAddress))
                Model.EmailAddress = EmailAddress;
            else
                Model.EmailAddress = string.Empty;

            if (SendSms && !string.IsNullOrEmpty(MobileNumber))
                Model.MobileNumber= MobileNumber;
            else
                Model.MobileNumber = string.Empty;
        }

        private async Task OnError(System.Exception e)
        {
            // The alert always shows the same fixed message; the exception itself is not
            // displayed.
            UserDialogs.AlertAsync(Resources.IssueDuringPaymentSubmissionPleaseTryAgain);
        }

        private async Task ShowSuccess()
        {
            // Title reads _title directly, so the change has to be raised by hand.
            _title = Resources.MakeAPayment;
            await RaisePropertyChanged(() => Title);
            var plan = await DataCall(DataService.GetPlan);
            // The plan returned by the service gets the new paid-to date set in place; a null plan
            // is skipped.
            if (plan != null)
                plan.DatePaidTo = Model.NewPayToDate;
            // The hint lists the earlier payment screens so they are removed from the navigation
            // stack in one presentation change.
            var closeHint = new CloseViewModelsPresentationHint();
            closeHint.ViewModelTypes.Add(typeof(PaymentIntroViewModel));
            closeHint.ViewModelTypes.Add(typeof(PaymentAmountViewModel));
            closeHint.ViewModelTypes.Add(typeof(PaymentCreditCardViewModel));
            closeHint.ViewModelTypes.Add(typeof(PaymentByDateViewModel));
            closeHint.ViewModelTypes.Add(typeof(PaymentUnsuccessfulViewModel));
            await _navigationService.ChangePresentation(closeHint);
        }

        /// <summary>
        /// Screen name used by the base view model for analytics.
        /// </summary>
        public override string ScreenName => "review_payment";

        protected void OnHasAcceptedTermsChanged()
        {
            // Accepting terms clears whatever ErrorText holds, including a receipt-address message
            // set earlier.
            if (HasAcceptedTerms)
                ErrorText = string.Empty;
        }
    }
}
