/*
 * Edits one member address, home or postal, and submits it for update. Prepare builds a working
 * copy from the caller's address. Initialize then loads the state code list, and also the fund
 * contact details when the state is locked; MvvmCross calls Prepare before Initialize, so the
 * CanUpdateState check is meaningful. Update validates the fields and submits. UpdateSuccess
 * either asks the member to accept a premium change and resubmits, or logs analytics and closes
 * with the saved address. SetAsHome shows the current home address in a confirmation, then submits
 * the postal address marked inactive through the same success path.
 */
namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Acr.UserDialogs;
    using global::MvvmCross.Commands;
    using global::MvvmCross.Navigation;
    using Helpers;
    using Models;
    using Services;
    using Xamarin.Essentials;

    /// <summary>
    /// Receives an Address in Prepare and returns an Address through Close once an update succeeds.
    /// </summary>
    public class UpdateAddressViewModel : BaseViewModel<Address, Address>
    {
        private IMvxNavigationService _navigationService;
        private IAnalyticsService _analyticsService;
        private Address address;
        private string line1ErrorMessage;
        private string suburbErrorMessage;
        private string postcodeErrorMessage;
        private string stateErrorMessage;
        private IList<string> stateCodes;
        private bool showSetAsHome;
        private bool canUpdateState;
        private string updateErrorMessage;
        private FundContactDetails fundContactDetails;

        public UpdateAddressViewModel(IBvmConstructor bvmConstructor)
            : base(bvmConstructor)
        {
            this._navigationService = bvmConstructor.NavigationService;
            this._analyticsService = bvmConstructor.AnalyticsService;
        }

        /// <summary>
        /// When Address is null, this reads "Update " with a trailing space.
        /// </summary>
        public override string Title => $"Update {this.Address?.Type.GetDescription().ToLower()}";

        /// <summary>
        /// A null Address gives the home-address screen name, because only Postal picks the other
        /// one.
        /// </summary>
        public override string ScreenName => this.Address?.Type == AddressType.Postal ? "member_updates_postal_address" : "member_updates_home_address";

        public Address Address
        {
            get => this.address;
            // Title and ScreenName both derive from Address.Type, so they are raised here.
            // Changing Type on the same instance later raises nothing.
            set
            {
                if (object.Equals(this.address, value))
                {
                    return;
                }

                this.address = value;
                this.RaisePropertyChanged(() => this.Title);
                this.RaisePropertyChanged(() => this.ScreenName);
                this.RaisePropertyChanged(() => this.Address);
            }
        }

        public override string Subtitle => Resources.ContactDetails;

        /// <summary>
        /// A new command object is created on each read. It always starts with accept set to false,
        /// so the premium-change flag is cleared on a fresh submit.
        /// </summary>
        public IMvxAsyncCommand UpdateCommand => new MvxAsyncCommand(() => this.Update());

        public IMvxAsyncCommand SetAsHomeCommand => new MvxAsyncCommand(this.SetAsHome);

        public string Line1ErrorMessage
        {
            get => this.line1ErrorMessage;
            private set
            {
                if (string.Equals(this.line1ErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.line1ErrorMessage = value;
                this.RaisePropertyChanged(() => this.Line1ErrorMessage);
            }
        }

        public string SuburbErrorMessage
        {
            get => this.suburbErrorMessage;
            private set
            {
                if (string.Equals(this.suburbErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.suburbErrorMessage = value;
                this.RaisePropertyChanged(() => this.SuburbErrorMessage);
            }
        }

        public string PostcodeErrorMessage
        {
            get => this.postcodeErrorMessage;
            private set
            {
                if (string.Equals(this.postcodeErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.postcodeErrorMessage = value;
                this.RaisePropertyChanged(() => this.PostcodeErrorMessage);
            }
        }

        public string StateErrorMessage
        {
            get => this.stateErrorMessage;
            private set
            {
                if (string.Equals(this.stateErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.stateErrorMessage = value;
                this.RaisePropertyChanged(() => this.StateErrorMessage);
            }
        }

        public IList<string> StateCodes
        {
            get => this.stateCodes;
            private set
            {
                if (object.Equals(this.stateCodes, value))
                {
                    return;
                }

                this.stateCodes = value;
                this.RaisePropertyChanged(() => this.StateCodes);
            }
        }

        public bool ShowSetAsHome
        {
            get => this.showSetAsHome;
            private set
            {
                if (this.showSetAsHome == value)
                {
                    return;
                }

                this.showSetAsHome = value;
                this.RaisePropertyChanged(() => this.ShowSetAsHome);
            }
        }

        public bool CanUpdateState
        {
            get => this.canUpdateState;
            private set
            {
                if (this.canUpdateState == value)
                {
                    return;
                }

                this.canUpdateState = value;
                this.RaisePropertyChanged(() => this.CanUpdateState);
            }
        }

        public string UpdateErrorMessage
        {
            get => this.updateErrorMessage;
            private set
            {
                if (string.Equals(this.updateErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.updateErrorMessage = value;
                this.RaisePropertyChanged(() => this.UpdateErrorMessage);
            }
        }

        public FundContactDetails FundContactDetails
        {
            get => this.fundContactDetails;
            set
            {
                if (object.Equals(this.fundContactDetails, value))
                {
                    return;
                }

                this.fundContactDetails = value;
                this.RaisePropertyChanged(() => this.FundContactDetails);
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // State codes load first. When CanUpdateState is true, nothing else is fetched.
            var states = await this.DataCall(this.DataService.GetStateCodes);
            this.StateCodes = states;
            // CanUpdateState is false for every non-postal address, such as home, so the contact
            // details are fetched only in that case.
            if (!this.CanUpdateState)
            {
                var fundContactDetails = await this.DataCall(this.DataService.GetFundContactDetails);
                this.FundContactDetails = fundContactDetails;
            }
        }

        public override void Prepare(Address parameter)
        {
            // With no input, the screen starts a blank, active postal address. EffectiveDate and
            // ShowSetAsHome are left untouched on this path.
            if (parameter == null)
            {
                this.Address = new Address
                {
                    Type = AddressType.Postal,
                    IsActive = true,
                };
            }
            else
            {
                // An overseas address is replaced by a fresh one that keeps only the type and
                // state code and sets the country to AUS. The old lines, suburb and postcode are
                // dropped, and the member re-enters them.
                if (parameter.IsOverseas)
                {
                    this.Address = new Address
                    {
                        Type = parameter.Type,
                        StateCode = parameter.StateCode,
                        CountryCode = "AUS",
                        IsActive = true,
                    };
                }
                else
                {
                    // Edits are made on a clone, so the caller's instance stays unchanged unless
                    // the update succeeds.
                    this.Address = parameter.Clone();
                }
                this.Address.EffectiveDate = DateTime.Now.Date;
                // The set-as-home option appears only for a postal address that is not already
                // flagged as the same as home.
                this.ShowSetAsHome = this.Address.Type == AddressType.Postal && !parameter.IsSameAsHomeAddress;
            }

            // Line3 is cleared on every path, so any third address line is never submitted from
            // this screen.
            if (!string.IsNullOrWhiteSpace(this.Address.Line3))
            {
                this.Address.Line3 = null;
            }

            // Only postal addresses allow the state to be edited.
            this.CanUpdateState = this.Address.Type == AddressType.Postal;
        }

        /// <summary>
        /// The accept flag is written onto the address before every submit, and nothing is sent if
        /// validation fails.
        /// </summary>
        private async Task Update(bool accept = false)
        {
            if (this.Validate())
            {
                this.Address.HasAcceptedPremiumChange = accept;
                await this.DataCall(ct => this.DataService.UpdateAddress(this.Address, ct), this.UpdateSuccess);
            }
        }

        /// <summary>
        /// A null response leaves the screen open with no message. A non-empty AcceptMessage means
        /// the server wants confirmation before applying the change.
        /// </summary>
        private async Task UpdateSuccess(UpdateAddressResponse response)
        {
            if (response != null)
            {
                if (!string.IsNullOrWhiteSpace(response.AcceptMessage))
                {
                    // On Android the text goes in Message and Title is null; on other platforms it
                    // is the reverse.
                    if (await this.UserDialogs.ConfirmAsync(new ConfirmConfig
                    {
                        Title = DeviceInfo.Platform == DevicePlatform.Android ? null : response.AcceptMessage,
                        Message = DeviceInfo.Platform == DevicePlatform.Android ? response.AcceptMessage : null,
                        CancelText = Resources.Cancel,
                        OkText = Resources.Update,
                    }))
                    {
                        // Confirming reruns Update with accept set to true. That validates again
                        // and resubmits, and its response comes back here. Cancelling leaves the
                        // screen open and saves nothing.
                        await this.Update(accept: true);
                    }
                }
                else
                {
                    // Any address type other than Home or Postal, or a null Address, logs no
                    // event.
                    switch (this.Address?.Type)
                    {
                        case AddressType.Home:
                            this._analyticsService.LogEvent("member_updated_home_address");
                            break;
                        case AddressType.Postal:
                            this._analyticsService.LogEvent("member_updated_postal_address");
                            break;
                    }

                    // The server's returned address is preferred; if the response carries none,
                    // the local copy is returned.
                    await this.Close(response.Address ?? this.Address);
                }
            }
        }

        private async Task SetAsHome()
        {
            // Addresses are loaded only so the confirmation can name the current home address.
            await this.DataCall(this.DataService.GetAddresses, this.AddressesLoaded);
        }

        private async Task AddressesLoaded(IList<Address> addresses)
        {
            // Takes the first home address and joins its formatted lines with spaces. For example,
            // two lines "1 Main St" and "Town" become "1 Main St Town". If the list is null or has
            // no home entry, the lowercased HomeAddress resource is used instead.
            var homeAddress = addresses?
                .FirstOrDefault(a => a.Type == AddressType.Home)?
                .Formatted
                .Replace(Environment.NewLine, " ")
                ?? Resources.HomeAddress.ToLower();

            var message = string.Format(Resources.AreYouSureYouWantToUpdatePostalAddressToItem, homeAddress);
            // Unlike UpdateSuccess, an Unknown platform is laid out like Android here, with the
            // text in Message.
            if (await this.UserDialogs.ConfirmAsync(new ConfirmConfig
            {
                Title = DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.Unknown ? null : message,
                Message = DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.Unknown ? message : null,
                CancelText = Resources.Cancel,
                OkText = Resources.Yes,
            }))
            {
                // The postal address is submitted without running Validate, with IsActive set to
                // false. HasAcceptedPremiumChange keeps whatever the last Update set. If
                // UpdateSuccess then asks for acceptance, Update(accept: true) validates and
                // resends this same inactive address.
                this.Address.IsActive = false;
                await this.DataCall(ct => this.DataService.UpdateAddress(this.Address, ct), this.UpdateSuccess);
            }
        }

        private bool Validate()
        {
            // UpdateErrorMessage is reset to an empty string, while the field messages below are
            // reset to null.
            this.UpdateErrorMessage = string.Empty;

            var isValid = true;

            // All field errors are cleared first, so only failures from this run are shown.
            this.Line1ErrorMessage = null;
            this.SuburbErrorMessage = null;
            this.PostcodeErrorMessage = null;
            this.StateErrorMessage = null;

            // Every check runs even after one fails, so the member sees all missing fields at once
            // rather than one at a time.
            if (string.IsNullOrWhiteSpace(this.Address.Line1))
            {
                this.Line1ErrorMessage = Resources.Required;
                isValid = false;
            }

            if (string.IsNullOrWhiteSpace(this.Address.Suburb))
            {
                this.SuburbErrorMessage = Resources.Required;
                isValid = false;
            }

            // Only a non-blank postcode reaches the pattern check, which needs exactly four ASCII
            // digits. "2000" passes; "200", "20000" and " 2000" fail. A match taking over two
            // seconds throws RegexMatchTimeoutException instead of returning false.
            if (string.IsNullOrWhiteSpace(this.Address.Postcode))
            {
                this.PostcodeErrorMessage = Resources.Required;
                isValid = false;
            }
            else if (!Regex.IsMatch(this.Address.Postcode, @"^[0-9]{4}$", RegexOptions.None, TimeSpan.FromSeconds(2)))
            {
                this.PostcodeErrorMessage = Resources.PostcodeRequirementsDescription;
                isValid = false;
            }

            // The state is required on both address types, even when CanUpdateState is false and
            // the member cannot change it.
            if (string.IsNullOrWhiteSpace(this.Address.StateCode))
            {
                this.StateErrorMessage = Resources.Required;
                isValid = false;
            }

            return isValid;
        }
    }
}
