/*
 * Pairs a person id with a list of benefit limit specialities. The list starts null until it is
 * assigned.
 */
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class PersonWithBenefitLimits
    {
        public int PersonId { get; set; }
        public IList<BenefitLimitSpeciality> BenefitLimitSpecialities { get; set; }
    }
}
