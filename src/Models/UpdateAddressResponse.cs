/*
 * The message accepted for an address update and the address as it was stored.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class UpdateAddressResponse
    {
        public string AcceptMessage { get; set; }
        public Address Address { get; set; }
    }
}
