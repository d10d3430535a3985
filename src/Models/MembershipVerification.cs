/*
 * Carries a username, a last name and a DateOfBirth that stays null when no date is given.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class MembershipVerification
    {
        public string Username { get; set; }
        public string LastName { get; set; }
        public DateTime? DateOfBirth { get; set; }
    }
}
