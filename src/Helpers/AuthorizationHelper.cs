/*
 * Decides which membership actions the logged-in user may take. Each public check hands its
 * arguments unchanged to one shared private rule, so all five give the same answer for the same
 * inputs; changing that rule changes every permission at once.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion.MobileHealthFund.Core.Models;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    public static class AuthorizationHelper
    {
        /// <summary>
        /// The policy holder and a partner own the membership, as the edit screens take it; a
        /// dependant needs the authority.
        /// </summary>
        private static bool IsOwnerOrHasAuthority(int loggedInUserId, IList<Person> members, bool hasAuthority) {

            // Finds the logged-in user by PersonId; a null members list or an id not in it leaves
            // loggedInPerson null.
            var loggedInPerson = members?.FirstOrDefault(m => m.PersonId == loggedInUserId);
            // hasAuthority alone grants access. Otherwise a found member passes if they are the
            // policy holder or not a dependant; for example, a dependant who is not the policy
            // holder gets false when hasAuthority is false.
            return hasAuthority || (loggedInPerson != null && (loggedInPerson.IsPolicyHolder || !loggedInPerson.IsDependant));
        }

        public static bool CanSwitchMembers(int loggedInUserId, IList<Person> members, bool hasAuthority) {

            return IsOwnerOrHasAuthority(loggedInUserId, members, hasAuthority);
        }

        public static bool CanViewAllCoverdMembers(int loggedInUserId, IList<Person> members, bool hasAuthority) {

            return IsOwnerOrHasAuthority(loggedInUserId, members, hasAuthority);
        }

        public static bool CanRequestCardForOthers(int loggedInUserId, IList<Person> members, bool hasAuthority) {

            return IsOwnerOrHasAuthority(loggedInUserId, members, hasAuthority);
        }

        public static bool CanEditDirectDebit(int loggedInUserId, IList<Person> members, bool hasAuthority) {

            return IsOwnerOrHasAuthority(loggedInUserId, members, hasAuthority);
        }

        public static bool CanEditDirectCredit(int loggedInUserId, IList<Person> members, bool hasAuthority) {

            return IsOwnerOrHasAuthority(loggedInUserId, members, hasAuthority);
        }   
    }
}
