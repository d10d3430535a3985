/*
 * Holds eleven opt-in communication flags, grouped into membership, dental, optical and research
 * sections. Clone returns an independent copy, and because every field is a bool, the copy shares
 * nothing with the source.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class CommsPrefs
    {
        #region Membership
        public bool MshipEmail { get; set; }
        public bool PromoEmail { get; set; }
        public bool PromoSms { get; set; }
        public bool PromoPost { get; set; }
        #endregion

        #region Dental
        public bool DentalPromoEmail { get; set; }
        public bool DentalPromoSms { get; set; }
        public bool DentalPromoPost { get; set; }
        #endregion

        #region Optical
        public bool OpticalPromoEmail { get; set; }
        public bool OpticalPromoSms { get; set; }
        public bool OpticalPromoPost { get; set; }
        #endregion

        #region Research
        public bool Research { get; set; }
        #endregion

        /// <summary>
        /// Copies each of the eleven flags by value. Any flag left out of this initializer comes
        /// back false in the clone rather than keeping its current value.
        /// </summary>
        public CommsPrefs Clone()
        {
            return new CommsPrefs() {
                MshipEmail = MshipEmail,
                PromoEmail = PromoEmail,
                PromoSms = PromoSms,
                PromoPost = PromoPost,
                DentalPromoEmail = DentalPromoEmail,
                DentalPromoSms = DentalPromoSms,
                DentalPromoPost = DentalPromoPost,
                OpticalPromoEmail = OpticalPromoEmail,
                OpticalPromoSms = OpticalPromoSms,
                OpticalPromoPost = OpticalPromoPost,
                Research = Research
            };
        }
    }
}
