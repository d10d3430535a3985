/*
 * Observable dashboard menu entry whose type drives two derived, JSON-ignored properties: a
 * localized Title and the IsInbox flag. The type is written to JSON by its enum name. Changing the
 * type also raises notifications for the derived properties, so bound labels and inbox visuals
 * refresh together.
 */
using System;
using System.Text.Json.Serialization;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class DashboardMenuItem : BaseModel
    {
        MenuItemType _type;

        [JsonIgnore]
        public string Title
        {
            get
            {
                // Only five types have a label. Any other type yields an empty string rather than
                // null.
                switch (MenuItemType)
                {
                    case MenuItemType.MembershipBenefitLimits:
                        return Resources.DashboardLabelBenefits;
                    case MenuItemType.MembershipPolicy:
                        return Resources.DashboardLabelPolicyDetails;
                    case MenuItemType.MembershipCover:
                        return Resources.DashboardLabelYourCover;
                    case MenuItemType.Inbox:
                        return Resources.DashboardLabelInbox;
                    case MenuItemType.ContactFindUs:
                        return Resources.DashboardLabelFindUs;
                }

                return "";
            }
        }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public MenuItemType MenuItemType
        {
            get
            {
                return _type;
            }
            set
            {
                // Title and IsInbox have no backing fields and are computed from this value, so
                // they must be announced alongside MenuItemType whenever it changes.
                if (_type == value)
                    return;
                _type = value;
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(IsInbox));
                RaisePropertyChanged(nameof(MenuItemType));
            }
        }

        string _imageUrl;
        public string ImageUrl
        {
            get
            {
                return _imageUrl;
            }
            set
            {
                // The comparison is ordinal, so a URL that differs only in letter case counts as a
                // change and is notified.
                if (string.Equals(_imageUrl, value, StringComparison.Ordinal))
                    return;
                _imageUrl = value;
                RaisePropertyChanged(nameof(ImageUrl));
            }
        }

        [JsonIgnore]
        public bool IsInbox
        {
            get
            {
                return MenuItemType == MenuItemType.Inbox;
            }
        }
    }
}
