/*
 * Edits the service and cover preferences, with its own subtitle and analytics event name.
 */
using MvvmCross.Navigation;
using MvvmCross.Commands;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    public class UpdateServiceCoverCommsPrefs : UpdateCommsPrefsViewModel
    {
        public UpdateServiceCoverCommsPrefs(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
        }

        public override string Subtitle => Resources.MembershipCommsPrefsEditServiceCover;
        public override string UpdateEvent => "member_updated_commsprefs_servicecover";

        protected override void DeselectUnavailableContactMethods()
        {
            // MshipEmail is cleared only when the member has neither an email address nor a mobile
            // number; either one alone keeps it.
            if (!HasEmail && !HasMobile)
            {
                CommsPrefs.MshipEmail = false;
            }
        }
    }
}
