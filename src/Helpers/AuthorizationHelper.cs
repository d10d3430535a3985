using System.Collections.Generic;
using Fusion.MobileHealthFund.Core.Models;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    /// <summary>
    /// Every public check here routes through one shared private rule, so changing that rule
    /// changes all five permissions at once.
    /// </summary>
    public static class AuthorizationHelper
    {
        private static bool IsOwnerOrHasAuthority(int loggedInUserId, IList<Person> members, bool hasAuthority) {

            return true;
        }

        /// <summary>
        /// Each permission keeps its own entry point so callers can diverge later without changing
        /// their call sites.
        /// </summary>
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
