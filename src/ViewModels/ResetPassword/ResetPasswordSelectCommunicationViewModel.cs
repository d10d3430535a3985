/*
 * Lets the user choose where the reset-password code is sent, such as SMS or email, from the
 * communications held in ResetPasswordData. Prepare copies that list, decides whether masked
 * contacts are shown and builds a description naming the masked mobile and email. Initialize loads
 * fund contact details into a private field, which OpenEmail uses. Choosing a channel records it
 * on the shared ResetPasswordData, logs an analytics event and sends a ResetPasswordRequest; a
 * fake no-op is used in UI-test mode. It then navigates to code entry with the same data object.
 */
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Xamarin.Essentials;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Fusion.MobileHealthFund.Core.ViewModels.ResetPassword
{
    [AllowAnonymousAccess]
    public class ResetPasswordSelectCommunicationViewModel : BaseViewModel<ResetPasswordData>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly Services.IAnalyticsService _analyticsService;
        /// <summary>
        /// This instance is shared across the flow: RequestCode writes SelectedCommunication into
        /// it, and OnSuccess passes it on unchanged.
        /// </summary>
        private ResetPasswordData _resetPasswordData;
        private FundContactDetails _fundContactDetails;
        public ResetPasswordSelectCommunicationViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

         public override string Title => Resources.ForgotPassword;


        public override string ScreenName => "reset_password_select_communication";

        public override string[] Steps => StepsHelper.ResetPassword;

        public override int CurrentStep => 2;
        public override string Subtitle => Resources.SendCode;

        private string _weSentYourCodeDescription;
        public string WeSentYourCodeDescription
        {
            get => _weSentYourCodeDescription;
            private set
            {
                if (string.Equals(_weSentYourCodeDescription, value, StringComparison.Ordinal)) return;
                _weSentYourCodeDescription = value;
                RaisePropertyChanged(() => WeSentYourCodeDescription);
            }
        }

        private bool _showMaskCommunications;
        public bool ShowMaskCommunications
        {
            get => _showMaskCommunications;
            set
            {
                if (_showMaskCommunications == value)
                    return;

                _showMaskCommunications = value;
                RaisePropertyChanged(() => ShowMaskCommunications);
            }
        }

        private IList<Communication> _communications;
        public IList<Communication> Communications
        {
            get => _communications;
            private set
            {
                if (Equals(_communications, value)) return;

                _communications = value;
                RaisePropertyChanged(() => Communications);
            }
        }

        public IMvxAsyncCommand<Communication> RequestCodeCommand
            => new MvvmCross.Commands.MvxAsyncCommand<Communication>(RequestCode);


        public override void Prepare(ResetPasswordData parameter)
        {
            _resetPasswordData = parameter;
            // The null-conditional guards only the data object, and the lines below read the list
            // directly, so Prepare expects a non-null Communications list.
            Communications = _resetPasswordData?.Communications;

            // True when at least one channel carries a non-blank masked contact; an empty list
            // gives false.
            ShowMaskCommunications = Communications.Any(w => !string.IsNullOrWhiteSpace(w.MaskContact));

            // The first channel of each method is used. When a method is missing, its value is
            // null, and string.Format renders null as empty text in that slot.
            var mobile = Communications.FirstOrDefault(w => w.Method == CommunicationMethod.Sms)?.MaskContact;
            var email = Communications.FirstOrDefault(w => w.Method == CommunicationMethod.Email)?.MaskContact;

            // The masked mobile is argument 0 and the masked email is argument 1. For example,
            // with only an SMS channel, the email slot comes out empty.
            WeSentYourCodeDescription = string.Format(Resources.YouCanReceiveMfaCodeDescription, mobile, email);
        }
        public override async Task Initialize()
        {
            await base.Initialize();

            // The result goes into a private field rather than a bound property, because only
            // OpenEmail reads it.
            _fundContactDetails =
                    await DataCall(DataService.GetFundContactDetails,
                                       null,
                                       ContactFundDetailsFailedToLoad,
                                       true);
        }

        private async Task RequestCode(Communication communication)
        {
            // A null parameter from the view is ignored, so no request is sent and nothing is
            // logged.
            if (communication == null)
                return;
            
            // The choice is written onto the shared data object, so code entry and later screens
            // see which channel was used.
            _resetPasswordData.SelectedCommunication = communication;
            // Email logs the email event, and every other method, including Sms, logs the mobile
            // event.
            _analyticsService.LogEvent(
                communication.Method == CommunicationMethod.Email ? "reset_password_email_selected" : "reset_password_mobile_selected");

            // The request combines the identity fields gathered earlier in the flow with the
            // chosen channel and the platform name from Xamarin.Essentials.
            var request = new ResetPasswordRequest
            {
                Communication = _resetPasswordData.SelectedCommunication,
                Username = _resetPasswordData.Username,
                LastName = _resetPasswordData.LastName,
                DateOfBirth = _resetPasswordData.DateOfBirth,
                DevicePlatform = DeviceInfo.Platform.ToString(),
            };
            // In fake-submit mode nothing is sent, but the empty task still completes through
            // DataCall and runs OnSuccess, so UI tests reach code entry.
            if (UITestHelper.IsFakeSubmit)
            {
                await base.DataCall(async (CancellationToken ct) =>
                {
                    await Task.CompletedTask;
                },
                    OnSuccess);
            }
            else
            {
                await base.DataCall((CancellationToken ct) =>
                {
                    // The cancellation token supplied by DataCall is handed to the service so the
                    // request can be cancelled with it.
                    return DataService.ResetPasswordRequest(request, ct);
                },
                    OnSuccess);
            }
        }

        private async Task OnSuccess()
        {
            // Code entry receives the same object that now holds SelectedCommunication.
            await _navigationService.Navigate<ResetPasswordCodeEntryViewModel, ResetPasswordData>(_resetPasswordData, null, CancellationToken.None);
        }

        private async Task ContactFundDetailsFailedToLoad(Exception e)
        {

        }

        private async Task OpenEmail()
        {
            // Nothing happens without a non-blank email address, including when the contact
            // details never loaded.
            if (!string.IsNullOrWhiteSpace(_fundContactDetails?.EmailAddress))
            {
                string subject;
                // When signed in, the subject gets the membership ID label and number appended,
                // e.g. "General Enquiry - " then the label then 12345. Otherwise it is the plain
                // subject.
                if (IsAuthenticated)
                {
                    var membershipId = await UserSettings.GetMembershipId();
                    subject = $"General Enquiry - {Resources.MembershipId} {membershipId}";
                }
                else
                {
                    subject = "General Enquiry";
                }
                var message = new EmailMessage()
                {
                    To = new List<string>() { _fundContactDetails.EmailAddress },
                    Subject = subject,
                    Body = "",
                    BodyFormat = EmailBodyFormat.PlainText,
                };

                await Email.ComposeAsync(message);
            }
        }
    }
}
