/*
 * Holds the state for adding people to a membership and works out which existing members should be
 * listed for new cards.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fusion.MobileHealthFund.Core.Models.AddPeople
{
    public class AddPeopleHelper
    {
        public IList<AddMembershipPeoplePerson> ListOfPerson;
        public bool HasPartner { get; set; }
        public AddPersonRules AddPersonRules { get; set; }
        public Membership Membership { get; set; }
        /// <summary>
        /// The list is rebuilt on every read. If any person being added has a partner or is over
        /// 18, it holds the policy holder and then the partner, skipping either one that is null.
        /// Otherwise, including when ListOfPerson is null, the list is empty.
        /// </summary>
        public List<(int PersonId, string PersonName)> MembersRequestingCards
        {
            get
            {
                var members = new List<(int PersonId, string PersonName)>();

                if (ListOfPerson != null)
                {
                    if (ListOfPerson.Any(p => p.HasPatnerOrOver18()))
                {
                        if (Membership.PolicyHolder != null)
                            members.Add((Membership.PolicyHolder.PersonId, Membership.PolicyHolder.FullName));
                        if (Membership.Paterner != null)
                            members.Add((Membership.Paterner.PersonId, Membership.Paterner.FullName));

                        return members;
                    }
                }
                return members;
            }
        }
    }
}
