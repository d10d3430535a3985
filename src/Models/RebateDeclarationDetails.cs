using System;
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// The membership's details as held for a rebate declaration, used to prefill its steps.
    /// </summary>
    public class RebateDeclarationDetails
    {
        public RebateDeclarationPerson PolicyHolder { get; set; }
        public RebateDeclarationPerson Partner { get; set; }
        public IList<RebateDeclarationPerson> Dependants { get; set; }
        public Address HomeAddress { get; set; }
        public Address PostalAddress { get; set; }
        public PhoneNumber PhoneNumber { get; set; }
        public string FundName { get; set; }
        public DateTime? PolicyJoinDate { get; set; }
        public DateTime? DatePremiumReductionToCommence { get; set; }
    }
}
