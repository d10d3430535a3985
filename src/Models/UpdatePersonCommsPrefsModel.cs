/*
 * Pairs a person id with that person's complete set of communication preference flags.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class UpdatePersonCommsPrefsModel
    {
        public int PersonId { get; set; }
        public CommsPrefs CommsPrefs { get; set; }
    }
}
