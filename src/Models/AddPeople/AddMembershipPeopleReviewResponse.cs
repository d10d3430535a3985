/*
 * Review result listing cover changes; the constructor starts the list empty rather than null.
 */
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models.AddPeople
{
    public class AddMembershipPeopleReviewResponse
    {
        public List<AddMembershipPeopleCoverDetail> CoverChanges { get; set; }

        public AddMembershipPeopleReviewResponse()
        {
            CoverChanges = new List<AddMembershipPeopleCoverDetail>();
        }
    }
}
