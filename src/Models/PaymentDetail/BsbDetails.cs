/*
 * Pairs a BSB with a name.
 */
namespace Fusion.MobileHealthFund.Core.Models.PaymentDetail
{
    public class BsbDetails
    {
        public string Bsb { get; set; }

        public string Name { get; set; }
    }
}
