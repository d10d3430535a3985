/*
 * Lets the user choose SMS or email for receiving a registration code, then requests that code.
 * Prepare takes the RegisterData from the previous step and builds the displayed list: each method
 * present in the data is enabled, and a disabled placeholder is appended for any missing method,
 * along with a label naming what is not set up. Initialize loads the fund contact details.
 * RequestCodeCommand stores the chosen method in the same RegisterData, sends the register
 * request, and passes that data on to the code entry screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.SignIn
{
    [AllowAnonymousAccess]
    public class RegisterSelectCommunicationViewModel : BaseViewModel<RegisterData>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Replaced as a whole by ConfigureComunications. The setter compares references, so only a
        /// new list raises a change.
        /// </summary>
        private IList<Communication> _communications;

        public IList<Communication> Communications
        {
            get => _communications;
            private set
            {
                if (Equals(_communications, value))
                    return;

                _communications = value;
                RaisePropertyChanged(() => Communications);
            }
        }

        public IMvxAsyncCommand<Communication> RequestCodeCommand => new MvxAsyncCommand<Communication>(RequestCode);
    
        public RegisterSelectCommunicationViewModel(IMvxNavigationService navigationService,
                                                    IAnalyticsService analyticsService,
                                                    IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = navigationService;
            _analyticsService = analyticsService;
        }
        
        private string _noCommunicationSetUpLabelText;
        public string NoCommunicationSetUpLabelText
        {
            get => _noCommunicationSetUpLabelText;
            set
            {
                if (string.Equals(_noCommunicationSetUpLabelText, value, StringComparison.Ordinal))
                    return;

                _noCommunicationSetUpLabelText = value;
                RaisePropertyChanged(() => NoCommunicationSetUpLabelText);
            }
        }

        private string _weSentYourCodeDescription;
        public string WeSentYourCodeDescription
        {
            get => _weSentYourCodeDescription;
            private set
            {
                if (string.Equals(_weSentYourCodeDescription, value, StringComparison.Ordinal))
                    return;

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

        public override string Title => Resources.Register;

        public override string Subtitle => Resources.SendCode;

        /// <summary>
        /// Unlike the other register screens shown here, this one always uses the older register
        /// step list, regardless of the MFA flow setting.
        /// </summary>
        public override string[] Steps => StepsHelper.Register;

        public override int CurrentStep => 2;

        public override string ScreenName => "register_select_communication";
        
        private RegisterData _registerData;
        /// <summary>
        /// Filled from Initialize's data call; loading failures go to
        /// ContactFundDetailsFailedToLoad, which does nothing.
        /// </summary>
        private FundContactDetails _fundContactDetails;

        
        public override async Task Initialize()
        {
            await base.Initialize();
            
            var contactDetails = await DataCall<FundContactDetails>(DataService.GetFundContactDetails, null, ContactFundDetailsFailedToLoad);
            _fundContactDetails = contactDetails;
        }

        public override void Prepare(RegisterData parameter)
        {
            _registerData = parameter;
            // Called from Prepare, so the list and labels are set before Initialize's
            // contact-details call runs.
            ConfigureComunications();
        }

        private void ConfigureComunications()
        {
            var communications = _registerData?.Communications?.ToList();

            // Every entry that came from the data is marked enabled, including any that arrived
            // disabled.
            foreach (var communication in communications)
                communication.Enabled = true;

            // SMS is checked before email. When both are missing, both placeholders are added and
            // the label ends with the no-email text, because the second assignment overwrites the
            // first. With only an SMS entry present, one disabled email entry is appended and the
            // label reads the no-email text.
            if (communications.All(c => c.Method != CommunicationMethod.Sms))
            {
                var communication = new Communication { Enabled = false, Method = CommunicationMethod.Sms };
                // This adds to a copy of the caller's RegisterData list, so the disabled entries
                // are not kept if the same data is passed back for a resend.
                communications.Add(communication);
                NoCommunicationSetUpLabelText = Resources.NoMobileNumberSetupLabelText;
            }

            if (communications.All(c => c.Method != CommunicationMethod.Email))
            {
                var communication = new Communication { Enabled = false, Method = CommunicationMethod.Email };
                communications.Add(communication);
                NoCommunicationSetUpLabelText = Resources.NoEmailAddressSetupLabelText;
            }

            Communications = communications;

            // Masks are shown only when at least one entry has non-blank masked contact text; the
            // placeholders have none.
            ShowMaskCommunications = Communications.Any(w => !string.IsNullOrWhiteSpace(w.MaskContact));
            
            // The format string receives the SMS mask first and the email mask second.
            var mobile = Communications.FirstOrDefault(w => w.Method == CommunicationMethod.Sms)?.MaskContact;
            var email = Communications.FirstOrDefault(w => w.Method == CommunicationMethod.Email)?.MaskContact;

            // A missing method gives a null mask, which string.Format writes as empty text.
            WeSentYourCodeDescription = string.Format(Resources.YouCanReceiveMfaCodeDescription, mobile, email);
        }

        /// <summary>
        /// A null selection is ignored. The chosen entry is written into the shared RegisterData,
        /// so the screens that receive it later see which method was picked.
        /// </summary>
        private async Task RequestCode(Communication communication)
        {
            if (communication == null)
                return;

            _registerData.SelectedCommunication = communication;
            _analyticsService.LogEvent(communication.Method == CommunicationMethod.Sms ? "reset_password_email_selected" : "reset_password_mobile_selected");
            
            var request = new RegisterRequest
                          {
                              Communication = _registerData.SelectedCommunication,
                              Username = _registerData.Username,
                              LastName = _registerData.LastName,
                              DateOfBirth = _registerData.DateOfBirth,
                              DevicePlatform = DeviceInfo.Platform.ToString()
                          };

            // Fake-submit mode returns an empty RegisterResponse without calling the server but
            // still runs OnSuccess, so navigation proceeds as normal. No failure handler is given
            // in either branch.
            if (UITestHelper.IsFakeSubmit)
            {
                async Task<RegisterResponse> lambda(CancellationToken ct) => await Task.FromResult(new RegisterResponse());

                await DataCall(lambda, OnSuccess);
            }
            else
                await DataCall(ct => DataService.RegisterRequest(request, ct), OnSuccess);
        }

        /// <summary>
        /// The response is not read; the code entry screen receives the RegisterData as its
        /// ResetPasswordData parameter.
        /// </summary>
        private async Task OnSuccess(RegisterResponse response)
        {
            await _navigationService.Navigate<ResetPassword.ResetPasswordCodeEntryViewModel, ResetPasswordData>(_registerData);
        }

        /// <summary>
        /// A failure to load contact details is ignored, and registration carries on without them.
        /// </summary>
        private async Task ContactFundDetailsFailedToLoad(Exception e)
        {
        }
    }
}
