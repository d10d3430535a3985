/*
 * Edits the promotions and offers preferences. On opening, it clears every general, optical and
 * dental promotion flag for a channel the member has no contact for: email, mobile number, or
 * active postal or home address.
 */
using MvvmCross.Navigation;
using Fusion.MobileHealthFund.Core.Services;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    public class UpdatePromosOffersCommsPrefs : UpdateCommsPrefsViewModel
    {
        public UpdatePromosOffersCommsPrefs(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
        }

        public override string Subtitle => Resources.MembershipCommsPrefsEditPromotionsOffers;
        public override string UpdateEvent => "member_updated_commsprefs_promosoffers";

        /// <summary>
        /// Each channel is checked on its own; for example, a member with an email but no mobile
        /// keeps the email flags and loses all three SMS flags.
        /// </summary>
        protected override void DeselectUnavailableContactMethods()
        {
            if (!HasEmail)
            {
                CommsPrefs.PromoEmail = false;
                CommsPrefs.OpticalPromoEmail = false;
                CommsPrefs.DentalPromoEmail = false;
            }

            if (!HasMobile)
            {
                CommsPrefs.PromoSms = false;
                CommsPrefs.OpticalPromoSms = false;
                CommsPrefs.DentalPromoSms = false;
            }

            if (!HasAddress)
            {
                CommsPrefs.PromoPost = false;
                CommsPrefs.OpticalPromoPost = false;
                CommsPrefs.DentalPromoPost = false;
            }
        }
    }
}
