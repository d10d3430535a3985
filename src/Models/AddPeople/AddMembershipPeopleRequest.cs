/*
 * Body for adding people: the people list starts empty from the constructor. It also holds terms
 * acceptance, the member ids requesting cards and a Medicare flag.
 */
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models.AddPeople
{
    public class AddMembershipPeopleRequest
    {
        public List<AddMembershipPeoplePerson> People { get; set; }

        public bool TermsAccepted { get; set; }

        public List<int> MembersRequestingCards { get; set; }

        public bool AllMembersHasMedicare { get; set; }

        public AddMembershipPeopleRequest()
        {
            People = new List<AddMembershipPeoplePerson>();
        }
    }
}
