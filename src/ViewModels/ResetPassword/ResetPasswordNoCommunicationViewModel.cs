/*
 * Shows the reset-password screen that offers to contact the fund instead of sending a code.
 * Initialize loads the fund's contact details through DataCall. The contact command uses those
 * details to open the phone dialer, or to copy the number, or to offer an email when the contact
 * centre is closed or has no number. When shown, it closes the verification and channel selection
 * screens beneath it.
 */
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Xamarin.Essentials;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using Acr.UserDialogs;
using MvvmCross.Commands;

namespace Fusion.MobileHealthFund.Core.ViewModels.ResetPassword
{
    [AllowAnonymousAccess]
    public class ResetPasswordNoCommunicationViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        public ResetPasswordNoCommunicationViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
        }


         public override string Title => Resources.ForgotPassword;

        public override string Subtitle => Resources.SendCode;

        /// <summary>
        /// Step labels come from the registration step lists, choosing the MFA variant when
        /// UsesNewMfaRegisterAndResetPasswordFlows is set. This screen is shown as step 2 of
        /// whichever list is chosen.
        /// </summary>
        public override string[] Steps => UsesNewMfaRegisterAndResetPasswordFlows
            ? StepsHelper.RegisterWithMFAFlow
            : StepsHelper.Register;

        public override int CurrentStep => 2;

        public override string ScreenName => "reset_password_no_communication";

        private FundContactDetails _fundContactDetails;
        public FundContactDetails FundContactDetails
        {
            get => _fundContactDetails;
            private set
            {
                // The static Equals handles a null old or new value, so setting null twice raises
                // no notification.
                if (Equals(_fundContactDetails, value)) return;

                _fundContactDetails = value;
                RaisePropertyChanged(() => FundContactDetails);
            }
        }

        public IMvxAsyncCommand ContactUsCommand
           => new MvvmCross.Commands.MvxAsyncCommand(Contact);

        public override async Task Initialize()
        {
            await base.Initialize();

            // Contact reads this value only through null-conditional checks. If no details arrive,
            // a tap leads to the closed-centre prompt, and confirming it does nothing.
            FundContactDetails =
                    await DataCall(DataService.GetFundContactDetails,
                                       null,
                                       null,
                                       true);
        }
        private async Task Contact()
        {
            // Calling needs both a non-blank phone number and IsOpen. For example, a listed number
            // with the centre closed goes to the email prompt instead.
            if (!string.IsNullOrWhiteSpace(FundContactDetails?.PhoneNumber) && FundContactDetails.IsOpen)
            {
                try
                {
                    // If opening the dialer throws for any reason, the catch below shows the
                    // number in a dialog instead.
                    PhoneDialer.Open(FundContactDetails.PhoneNumber);
                }
                catch
                {
                    // In this dialog, OK is labelled Copy and puts the number on the clipboard,
                    // while Cancel (Close) just dismisses it.
                    if (await UserDialogs.ConfirmAsync(new ConfirmConfig
                    {
                        Title = Resources.Phone,
                        Message = FundContactDetails.PhoneNumber,
                        CancelText = Resources.Close,
                        OkText = Resources.Copy
                    }))
                    {
                        await Clipboard.SetTextAsync(FundContactDetails.PhoneNumber);
                    }
                }
            }
           else
            {
                // The closed-centre prompt continues only when the user answers Yes.
                if(await UserDialogs.ConfirmAsync(new ConfirmConfig
                {
                    Title = Resources.ContactCentreIsCurrentlyCloseMessage, 
                    CancelText = Resources.Cancel,
                    OkText = Resources.Yes
                }))
                {
                    // With no email address on file, confirming the prompt has no further effect.
                    if (!string.IsNullOrWhiteSpace(FundContactDetails?.EmailAddress))
                    {
                        // The mail app opens with the fund's address, a fixed subject and an empty
                        // plain-text body for the user to fill in.
                        var message = new EmailMessage()
                        {
                            To = new List<string>() { FundContactDetails.EmailAddress },
                            Subject = "General Enquiry",
                            Body = "",
                            BodyFormat = EmailBodyFormat.PlainText,
                        };

                        await Email.ComposeAsync(message);
                    }
                }
            }
            
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Both earlier reset screens are closed once this one shows, so back navigation cannot
            // re-enter the code request steps.
            var closeHint = new CloseViewModelsPresentationHint();
            closeHint.ViewModelTypes.Add(typeof(ResetPasswordVerificationViewModel));
            closeHint.ViewModelTypes.Add(typeof(ResetPasswordSelectCommunicationViewModel));
            _navigationService.ChangePresentation(closeHint);
        }
    }
}
