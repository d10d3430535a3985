/*
 * Observable model holding the dashboard's left and right menu items, each raising its own change
 * notification.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class DashboardMenu : BaseModel
    {
        DashboardMenuItem _left;
        public DashboardMenuItem LeftMenuItem
        {
            get
            {
                return _left;
            }
            set
            {
                // Assigning an equal value returns early, so bound views are not notified of a
                // no-op. The right slot follows the same rule.
                if (Equals(_left, value))
                    return;
                _left = value;
                RaisePropertyChanged(nameof(LeftMenuItem));
            }
        }

        DashboardMenuItem _right;
        public DashboardMenuItem RightMenuItem
        {
            get
            {
                return _right;
            }
            set
            {
                if (Equals(_right, value))
                    return;
                _right = value;
                RaisePropertyChanged(nameof(RightMenuItem));
            }
        }
    }
}
