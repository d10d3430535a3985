/*
 * Edits an email address and either saves it to the membership through DataService or just hands
 * it back to the caller, as set by ShouldSaveToMembership in Prepare. UpdateCommand first runs
 * Validate, which shows an alert and stops on a blank or malformed address; both paths log an
 * analytics event and close with the trimmed address.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    public class UpdateEmailAddressViewModel : BaseViewModel<UpdateEmailModel, string>
    {
        private IMvxNavigationService _navigationService;
        private IAnalyticsService _analyticsService;

        public UpdateEmailAddressViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.UpdateEmailAddress;
        public override string ScreenName => "member_updates_email";

        private string _emailAddress;
        public string EmailAddress
        {
            get { return _emailAddress; }
            set
            {
                if (string.Equals(_emailAddress, value, StringComparison.Ordinal))
                    return;

                _emailAddress = value;
                RaisePropertyChanged(() => EmailAddress);
            }
        }


        /// <summary>
        /// Set only from the navigation parameter; the private setter keeps bindings from switching
        /// between saving and returning.
        /// </summary>
        private bool _saveToMembership;
        public bool SaveToMembership
        {
            get { return _saveToMembership; }
            private set
            {
                if (_saveToMembership == value)
                    return;

                _saveToMembership = value;
                RaisePropertyChanged(() => SaveToMembership);
            }
        }


        public IMvxAsyncCommand UpdateCommand => new MvxAsyncCommand(Update);

        public override string Subtitle => Resources.ContactDetails;

        public override void Prepare(UpdateEmailModel parameter)
        {
            EmailAddress = parameter.EmailAddress;
            SaveToMembership = parameter.ShouldSaveToMembership;
        }

        async Task Update()
        {
            if (Validate())
            {
                if (SaveToMembership)
                {
                    // The trimmed address is sent, and UpdateSuccess, passed as DataCall's
                    // follow-up, logs the event and closes.
                    await DataCall(async (ct) => await DataService.UpdateEmail(new EmailAddress { Email = EmailAddress.Trim() }, ct), UpdateSuccess);
                }
                else
                {
                    _analyticsService.LogEvent("user_updates_email");

                    await Close(EmailAddress.Trim());
                }
            }
        }

        async Task UpdateSuccess()
        {
            _analyticsService.LogEvent("member_updated_email");

            await Close(EmailAddress.Trim());
        }

        bool Validate()
        {
            // Whitespace-only input gets the empty-email message, not the invalid-format one.
            if (string.IsNullOrWhiteSpace(EmailAddress))
            {
                UserDialogs.Alert(new AlertConfig { Message = Resources.YouMustEnterAnEmail, OkText = Resources.Ok });
                return false;
            }
            else if (!IsValidEmail(EmailAddress.Trim()))
            {
                UserDialogs.Alert(new AlertConfig { Message = Resources.InvalidEmail, OkText = Resources.Ok });
                return false;
            }

            return true;
        }

        bool IsValidEmail(string email)
        {
            // Requires one @, a local part of word characters, dots, percent, plus or hyphen, and
            // a domain with at least one dot between runs of word characters or hyphens; a domain
            // with no dot, or a space anywhere, fails.
            var emailPattern = @"^([\w.%+\-]+)@([\w\-]+\.[\w\-]+(?:\.[\w\-]+)*)$";
            // The two-second limit bounds matching time; on timeout Regex throws
            // RegexMatchTimeoutException, which Validate does not catch.
            return Regex.IsMatch(email, emailPattern, RegexOptions.None, TimeSpan.FromSeconds(2));
        }
    }
}
