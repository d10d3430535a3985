using System;

namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// Request to move a dependant onto a cover of their own.
    /// </summary>
    public class TransferCoverRequest
    {
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string PhoneNumber { get; set; }
        public string EmailAddress { get; set; }
        public Address Address { get; set; }
        public DateTime? StartDate { get; set; }
        public string CoverType { get; set; }
    }
}
