/*
 * Loads the signed-in member's phone numbers, email addresses and home and postal addresses, and
 * decides whether the member may edit them. Initialize runs GetData through DataCall; GetData
 * looks up the member's person record to set CanEdit, reduces the phones to three fixed slots and
 * picks the first home and postal address. Fund contact details are fetched afterwards, and only
 * when the postal address is overseas. Each edit handler checks CanEdit, logs an analytics event,
 * opens an update screen and writes the returned value back into the displayed list or address.
 * CanEdit must be set before SetAddresses runs, because the per-address edit flags are derived
 * from it.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    public class ContactDetailsViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;

        private IList<PhoneNumber> _phoneNumbers;
        private IList<EmailAddress> _emailAddresses;
        private Address _homeAddress;
        private Address _postalAddress;
        private bool _canEdit;
        private bool _canEditHomeAddress;
        private bool _canEditPostalAddress;

        /// <summary>
        /// Stays null unless Initialize finds an overseas postal address.
        /// </summary>
        private FundContactDetails _fundContactDetails;

        public ContactDetailsViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        #region Screen Property

        public override string Title => Resources.ContactDetails;

        public override string ScreenName => "member_contact_details";

        public override string Subtitle => Resources.ContactDetails;

        #endregion

        #region View Model Properties

        public IList<PhoneNumber> PhoneNumbers
        {
            get => _phoneNumbers;
            private set => SetProperty(ref _phoneNumbers, value);
        }

        public IList<EmailAddress> EmailAddresses
        {
            get => _emailAddresses;
            private set => SetProperty(ref _emailAddresses, value);
        }

        public Address HomeAddress
        {
            get => _homeAddress;
            set => SetProperty(ref _homeAddress, value);
        }

        public Address PostalAddress
        {
            get => _postalAddress;
            set => SetProperty(ref _postalAddress, value);
        }

        public bool HideHomeAddress => false;

        public bool CanEdit
        {
            get => _canEdit;
            internal set => SetProperty(ref _canEdit, value);
        }

        public bool CanEditPostalAddress
        {
            get => _canEditPostalAddress;

            set => SetProperty(ref _canEditPostalAddress, value);
        }

        public bool CanEditHomeAddress
        {
            get => _canEditHomeAddress;
            set => SetProperty(ref _canEditHomeAddress, value);
        }

        /// <summary>
        /// These command properties are expression-bodied, so every read of one builds a new
        /// command instance.
        /// </summary>
        public IMvxAsyncCommand<Address> EditAddressCommand
            => new MvxAsyncCommand<Address>(EditAddress);

        public IMvxAsyncCommand<PhoneNumber> EditPhoneCommand
            => new MvxAsyncCommand<PhoneNumber>(EditPhone);

        /// <summary>
        /// The phone and address handlers log their own analytics events, but the email tap's event
        /// name is passed to the command wrapper instead.
        /// </summary>
        public IMvxAsyncCommand<EmailAddress> EditEmailCommand
            => new AnalyticsAsyncCommand<EmailAddress>(_analyticsService, "member_contact_detail_email_tapped", EditEmail);

        public FundContactDetails FundContactDetails
        {
            get => _fundContactDetails;
            private set => SetProperty(ref _fundContactDetails, value);
        }

        #endregion

        #region Lifecycle

        public override async Task Initialize()
        {
            await base.Initialize();
            // GetData must finish before the overseas check below, because it is what sets
            // PostalAddress.
            await DataCall(GetData);

            // The property pattern is false for a null PostalAddress, so a member with no postal
            // address skips the fund contact lookup.
            if (PostalAddress is { IsOverseas: true })
            {
                FundContactDetails = await DataCall(DataService.GetFundContactDetails);
            }
        }

        private async Task GetData(CancellationToken cancellationToken)
        {
            var membership = await DataService.GetMembership(cancellationToken);
            var personId = await UserSettings.GetPersonId();

            // A null membership, a null People list or no matching PersonId all leave person null,
            // which makes CanEdit false. A matching person can edit if they are the policy holder
            // or are not a dependant; only a dependant who is not the policy holder is refused.
            var person = membership?.People?.FirstOrDefault(p => p.PersonId == personId);
            CanEdit = person != null && (person.IsPolicyHolder || !person.IsDependant);

            var phoneNumbers = await DataService.GetPhoneNumbers(cancellationToken);
            var emailAddresses = await DataService.GetEmailAddresses(cancellationToken);
            var addresses = await DataService.GetAddresses(cancellationToken);

            SetPhoneNumbers(phoneNumbers);
            SetEmailAddresses(emailAddresses);
            SetAddresses(addresses);
        }

        /// <summary>
        /// Always produces exactly three entries in the order mobile, home, work, and fills any
        /// missing slot with a blank placeholder. Either of the two mobile or two work types fills
        /// its slot, and when both are present the first in source order wins and the other is
        /// dropped. For example, input [Work2 "x", Mobile2 "y"] gives [Mobile2 "y", Home "", Work2
        /// "x"].
        /// </summary>
        private void SetPhoneNumbers(IList<PhoneNumber> phoneNumbers)
        {
            var phones = new List<PhoneNumber>();

            var mobilePhone = phoneNumbers.FirstOrDefault(p => p.Type is PhoneNumberType.Mobile1 or PhoneNumberType.Mobile2) ?? new PhoneNumber
            {
                Type = PhoneNumberType.Mobile1,
                Number = string.Empty,
            };
            phones.Add(mobilePhone);

            var homePhone = phoneNumbers.FirstOrDefault(p => p.Type == PhoneNumberType.Home) ?? new PhoneNumber
            {
                Type = PhoneNumberType.Home,
                Number = string.Empty,
            };
            phones.Add(homePhone);

            var workPhone = phoneNumbers.FirstOrDefault(p => p.Type is PhoneNumberType.Work1 or PhoneNumberType.Work2) ?? new PhoneNumber
            {
                Type = PhoneNumberType.Work1,
                Number = string.Empty,
            };
            phones.Add(workPhone);

            PhoneNumbers = phones;
        }

        /// <summary>
        /// Adds a blank entry to the caller's list when it is empty, so EmailAddresses always has
        /// at least one item for EditEmail's First() call.
        /// </summary>
        private void SetEmailAddresses(IList<EmailAddress> emailAddresses)
        {
            if (!emailAddresses.Any())
                emailAddresses.Add(new EmailAddress());

            EmailAddresses = emailAddresses;
        }

        private void SetAddresses(IList<Address> addresses)
        {
            var homeAddress = addresses.FirstOrDefault(a => a.Type == AddressType.Home);
            var postalAddress = addresses.FirstOrDefault(a => a.Type == AddressType.Postal);

            HomeAddress = homeAddress;
            PostalAddress = postalAddress;

            // Overseas addresses are not editable here. A missing address stays editable whenever
            // CanEdit is true. For example, with CanEdit true and an overseas home address,
            // CanEditHomeAddress becomes false while a missing postal address leaves
            // CanEditPostalAddress true.
            CanEditHomeAddress = CanEdit && (HomeAddress == null || !HomeAddress.IsOverseas);
            CanEditPostalAddress = CanEdit && (PostalAddress == null || !PostalAddress.IsOverseas);
        }

        #endregion

        #region Commands

        private async Task EditPhone(PhoneNumber phoneNumber)
        {
            if (!CanEdit)
                return;

            var phoneNumberType = string.Empty;

            // A null phone or any other type falls through without logging an event.
            switch (phoneNumber?.Type)
            {
                case PhoneNumberType.Home:
                    _analyticsService.LogEvent("member_contact_detail_home_phone_tapped");
                    phoneNumberType = Resources.HomePhone;
                    break;
                case PhoneNumberType.Mobile1:
                case PhoneNumberType.Mobile2:
                    _analyticsService.LogEvent("member_contact_detail_mobile_tapped");
                    phoneNumberType = Resources.MobilePhone;
                    break;
                case PhoneNumberType.Work1:
                case PhoneNumberType.Work2:
                    _analyticsService.LogEvent("member_contact_detail_work_phone_tapped");
                    phoneNumberType = Resources.WorkPhone;
                    break;
            }

            var updatePhone = await _navigationService
                .Navigate<UpdatePhoneViewModel, UpdatePhoneNumberModel, PhoneNumber>(
                    new UpdatePhoneNumberModel { PhoneNumber = phoneNumber, ShouldSaveToMembership = true });

            var editedPhoneNumber = updatePhone;

            // A null result leaves the list unchanged.
            if (editedPhoneNumber != null)
            {
                // Updates the Number of the existing slot in place rather than replacing the list,
                // so the PhoneNumbers setter is not invoked.
                PhoneNumbers.Where(p => p.Type == editedPhoneNumber.Type).First().Number =
                    editedPhoneNumber.Number;
            }
        }

        private async Task EditEmail(EmailAddress emailAddress)
        {
            if (!CanEdit)
                return;

            var updateEmail = await _navigationService.Navigate<UpdateEmailAddressViewModel, UpdateEmailModel, string>(
                new UpdateEmailModel { EmailAddress = emailAddress?.Email, ShouldSaveToMembership = true });

            var email = updateEmail;
            // Writes to the first entry, which SetEmailAddresses guarantees exists; any further
            // addresses are never edited by this handler.
            if (email != null)
                EmailAddresses.First().Email = email;
        }

        private async Task EditAddress(Address address)
        {
            if (!CanEdit)
                return;

            // A null argument means the member is adding a postal address. The new one is
            // prefilled with the home address's state and marked as the same as home.
            if (address == null)
            {
                address = new Address
                {
                    Type = AddressType.Postal,
                    IsActive = true,
                    StateCode = HomeAddress?.StateCode,
                    IsSameAsHomeAddress = true
                };
            }

            // Stops overseas addresses of either type when their flag is false. Types other than
            // Home and Postal are not checked here.
            if ((address.Type == AddressType.Home && !CanEditHomeAddress) ||
                (address.Type == AddressType.Postal && !CanEditPostalAddress))
                return;

            // Types other than Home and Postal also log the postal event.
            switch (address?.Type)
            {
                case AddressType.Home:
                    _analyticsService.LogEvent("member_contact_detail_home_address_tapped");
                    break;
                case AddressType.Postal:
                    _analyticsService.LogEvent("member_contact_detail_postal_address_tapped");
                    break;
                default:
                    _analyticsService.LogEvent("member_contact_detail_postal_address_tapped");
                    break;
            }

            var updatedAddress = await _navigationService
                .Navigate<UpdateAddressViewModel, Address, Address>(address);

            if (updatedAddress != null)
            {
                switch (updatedAddress.Type)
                {
                    case AddressType.Home:
                        // The returned home address replaces the shown one only if its effective
                        // date is no earlier than the current one and not after today. A change
                        // dated in the future therefore leaves the current address displayed.
                        if (updatedAddress.EffectiveDate >= HomeAddress.EffectiveDate &&
                            updatedAddress.EffectiveDate <= DateTime.Today)
                            HomeAddress = updatedAddress;
                        break;
                    case AddressType.Postal:
                        // With no current postal address only the not-after-today bound applies.
                        // An inactive result clears PostalAddress to null instead of showing it.
                        // CanEditPostalAddress is not recalculated after either change.
                        if ((PostalAddress == null ||
                            updatedAddress.EffectiveDate >= PostalAddress.EffectiveDate) &&
                            updatedAddress.EffectiveDate <= DateTime.Today)
                            PostalAddress = updatedAddress.IsActive ? updatedAddress : null;
                        break;
                }
            }
        }

        #endregion
    }
}
