/*
 * Shows the fund's contact details alongside the membership id read from user settings. Initialize
 * awaits the base setup and then the stored membership id, and only after that starts the
 * background fetch of contact details. The fetch's callback fills the bindable strings and derives
 * a shortened website display string. Every string setter uses ordinal comparison and notifies
 * only on change. MembershipId has a private setter, so only this class assigns it.
 */
using System;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using MvvmCross.Commands;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    [AllowAnonymousAccess]
    public class ContactUsWebViewModel : BaseViewModel
    {
        /// <summary>
        /// Taken from the constructor bundle; in this class it only supplies the fetch delegate in
        /// Initialize.
        /// </summary>
        readonly IDataService _dataService;
        public override string Title => Resources.Contact;
        public override string Subtitle => Resources.ContactDetails;

        FundContactDetails _fundContactDetails;
        public FundContactDetails FundContactDetails
        {
            get => _fundContactDetails;
            set
            {
                // The static Equals returns early for null-to-null and otherwise defers to the
                // model's own equality.
                if (Equals(_fundContactDetails, value))
                    return;
                _fundContactDetails = value;
                RaisePropertyChanged(() => FundContactDetails);
            }
        }

        #region Fields

        string _emailAddress;
        string _phone;
        string _website;
        string _websiteDisplay;
        string _facebookPageName;
        string _findUsUrl;
        /// <summary>
        /// Holds the int default of 0 until Initialize reads the stored id.
        /// </summary>
        int _membershipId;

        #endregion Fields

        #region Properties

        public string EmailAddress
        {
            get => _emailAddress;
            set
            {
                if (String.Equals(_emailAddress, value, StringComparison.Ordinal))
                    return;
                _emailAddress = value;
                RaisePropertyChanged(() => EmailAddress);
            }
        }

        public string Phone
        {
            get => _phone;
            set
            {
                if (String.Equals(_phone, value, StringComparison.Ordinal))
                    return;
                _phone = value;
                RaisePropertyChanged(() => Phone);
            }
        }

        public string Website
        {
            get => _website;
            set
            {
                if (String.Equals(_website, value, StringComparison.Ordinal))
                    return;
                _website = value;
                RaisePropertyChanged(() => Website);
            }
        }

        public string WebsiteDisplay
        {
            get => _websiteDisplay;
            set
            {
                if (String.Equals(_websiteDisplay, value, StringComparison.Ordinal))
                    return;
                _websiteDisplay = value;
                RaisePropertyChanged(() => WebsiteDisplay);
            }
        }
        public string FacebookPageName
        {
            get => _facebookPageName;
            set
            {
                if (String.Equals(_facebookPageName, value, StringComparison.Ordinal))
                    return;
                _facebookPageName = value;
                RaisePropertyChanged(() => FacebookPageName);
            }
        }
        public string FindUsUrl
        {
            get => _findUsUrl;
            set
            {
                if (String.Equals(_findUsUrl, value, StringComparison.Ordinal))
                    return;
                _findUsUrl = value;
                RaisePropertyChanged(() => FindUsUrl);
            }
        }
        /// <summary>
        /// Views can read this but not change it; it is assigned only in Initialize, from
        /// UserSettings.
        /// </summary>
        public int MembershipId
        {
            get => _membershipId;
            // Integer comparison, so storing the same id again raises no notification.
            private set
            {
                if (_membershipId == value)
                    return;
                _membershipId = value;
                RaisePropertyChanged(() => MembershipId);
            }
        }

        #endregion Properties

        #region Constructors

        public ContactUsWebViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _dataService = bvmConstructor.DataService;
        }

        #endregion Constructors

        #region Methods

        #region ViewModel Life Cycle

        public override async Task Initialize()
        {
            await base.Initialize();
            // This is awaited before the fetch starts, so MembershipId is already set when the
            // fetch callback can first run.
            MembershipId = await UserSettings.GetMembershipId();
            BackgroundDataCall(_dataService.GetFundContactDetails, ContactDetailsLoaded);
        }

        #endregion ViewModel Life Cycle

        #region Events Handling

        /// <summary>
        /// Callback for the fetch. A null argument is tolerated because every read goes through ?.,
        /// which leaves each property null.
        /// </summary>
        private void ContactDetailsLoaded(FundContactDetails fundContactDetails)
        {
            EmailAddress = fundContactDetails?.EmailAddress;
            Phone = fundContactDetails?.PhoneNumber;
            Website = fundContactDetails?.WebsiteUrl;
            if (fundContactDetails?.WebsiteUrl?.IndexOf("?") > -1)
            {
                WebsiteDisplay = fundContactDetails.WebsiteUrl.Substring(0, fundContactDetails.WebsiteUrl.IndexOf("?") - 1).Replace("https://", "");
            }
            else
            {
                // Without a '?' the full URL, scheme included, is the display text.
                WebsiteDisplay = fundContactDetails?.WebsiteUrl;
            }
            FacebookPageName = fundContactDetails?.FacebookPageName;
            FindUsUrl = fundContactDetails?.FindUsUrl;
        }

        #endregion Events Handling

        #endregion Methods
    }
}
