/*
 * Base for the screens that edit one person's communication preferences. Each screen takes a
 * person id and preferences as its navigation parameter and returns the saved preferences when it
 * closes. Prepare stores the parameter. Initialize fills in a missing person id and loads the
 * member's phone numbers, email addresses and addresses to set HasMobile, HasEmail and HasAddress.
 * It then calls a hook that subclasses override to switch off channels the member cannot receive.
 * UpdateCommand saves through DataService, and UpdateSuccess logs UpdateEvent and closes with the
 * edited preferences.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;

using Fusion.MobileHealthFund.Core.Extensions;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    public abstract class UpdateCommsPrefsViewModel : BaseViewModel<UpdatePersonCommsPrefsModel, CommsPrefs>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        private string updateEvent;
        private CommsPrefs commsPrefs;
        private int personId;
        private bool hasEmail;
        private bool hasMobile;
        private bool hasAddress;

        protected UpdateCommsPrefsViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _analyticsService = bvmConstructor.AnalyticsService;
            _navigationService = bvmConstructor.NavigationService;
        }

        public override string Title => Resources.MembershipCommsPrefs;
        public override string ScreenName => "member_comms_prefs";
        public override string Subtitle => Resources.MembershipCommsPrefs;

        /// <summary>
        /// UpdateSuccess logs whatever this getter returns, so subclasses supply their event name
        /// by overriding it.
        /// </summary>
        public virtual string UpdateEvent
        {
            get { return updateEvent; }
            protected set
            {
                if (string.Equals(updateEvent, value, StringComparison.Ordinal))
                {
                    return;
                }

                updateEvent = value;
                RaisePropertyChanged(nameof(UpdateEvent));
            }
        }

        public CommsPrefs CommsPrefs
        {
            get { return commsPrefs; }
            private set
            {
                if (Object.Equals(commsPrefs, value))
                {
                    return;
                }

                commsPrefs = value;
                RaisePropertyChanged(nameof(CommsPrefs));
            }
        }

        public int PersonId
        {
            get { return personId; }
            private set
            {
                if (personId == value)
                {
                    return;
                }

                personId = value;
                RaisePropertyChanged(nameof(PersonId));
            }
        }

        public bool HasEmail
        {
            get { return hasEmail; }
            private set
            {
                if (hasEmail == value)
                {
                    return;
                }

                hasEmail = value;
                RaisePropertyChanged(nameof(HasEmail));
            }
        }


        public bool HasMobile
        {
            get { return hasMobile; }
            private set
            {
                if (hasMobile == value)
                {
                    return;
                }

                hasMobile = value;
                RaisePropertyChanged(nameof(HasMobile));
            }
        }

        public bool HasAddress
        {
            get { return hasAddress; }
            private set
            {
                if (hasAddress == value)
                {
                    return;
                }

                hasAddress = value;
                RaisePropertyChanged(nameof(HasAddress));
            }
        }

        public IMvxAsyncCommand UpdateCommand
            => new MvxAsyncCommand(Update);

        public IMvxAsyncCommand NavigateContactDetailsCommand
            => new MvxAsyncCommand(NavigateContactDetails);

        public override async Task Initialize()
        {
            await base.Initialize();
            // An id of zero or below, as Prepare sets when the parameter has none, falls back to
            // the signed-in person's stored id.
            if (PersonId <= 0)
            {
                PersonId = await UserSettings.GetPersonId();
            }

            // Contact data is loaded first because the hook decides from the Has flags; a flag
            // left unset stays false and so counts as unavailable.
            await DataCall(GetContactData);
            DeselectUnavailableContactMethods();
        }

        public override void Prepare(UpdatePersonCommsPrefsModel parameter)
        {
            // A missing parameter or missing preferences yields a new CommsPrefs and person id 0,
            // which Initialize then replaces.
            CommsPrefs = parameter?.CommsPrefs?.Clone() ?? new CommsPrefs();
            PersonId = parameter?.PersonId ?? 0;
        }

        private async Task GetContactData(System.Threading.CancellationToken cancellationToken)
        {
            // The three lists are fetched one after another with the same cancellation token.
            var phoneNumbers = await DataService.GetPhoneNumbers(cancellationToken);
            var emailAddresses = await DataService.GetEmailAddresses(cancellationToken);
            var addresses = await DataService.GetAddresses(cancellationToken);

            // A mobile is any number typed Mobile1 or Mobile2. An address counts only when it is
            // active and either postal or home, so an inactive postal address beside an active
            // home address still gives true.
            HasMobile = phoneNumbers.FirstOrDefault(IsMobile) != null;
            HasEmail = emailAddresses.Count > 0;
            HasAddress = (addresses.FirstOrDefault(IsPostalAddress) ?? addresses.FirstOrDefault(IsHomeAddress)) != null;
        }

        private static bool IsMobile(PhoneNumber number)
        {
            return number.Type == PhoneNumberType.Mobile1 || number.Type == PhoneNumberType.Mobile2;
        }

        private static bool IsPostalAddress(Address address)
        {
            return address.Type == AddressType.Postal && address.IsActive;
        }

        private static bool IsHomeAddress(Address address)
        {
            return address.Type == AddressType.Home && address.IsActive;
        }

        /// <summary>
        /// The default does nothing, so every channel keeps the value it arrived with.
        /// </summary>
        protected virtual void DeselectUnavailableContactMethods()
        {
        }

        async Task Update()
        {
            // Saves the edited preferences for PersonId and hands UpdateSuccess to DataCall as its
            // follow-up.
            await DataCall(ct => DataService.UpdateCommsPrefs(PersonId, CommsPrefs, ct), UpdateSuccess);
        }

        protected virtual async Task UpdateSuccess()
        {
            _analyticsService.LogEvent(UpdateEvent);
            // Closing with CommsPrefs returns the edited preferences to the screen that opened
            // this one.
            await Close(CommsPrefs);
        }

        async Task NavigateContactDetails()
        {
            await _navigationService.Navigate<ContactDetailsViewModel>();
        }
    }
}
