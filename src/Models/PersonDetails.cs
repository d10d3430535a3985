/*
 * Plain property bag with no change notification: name parts, preferred name, join date and a
 * free-text relationship for one person id.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class PersonDetails
    {
        public int PersonId { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string PreferredName { get; set; }
        public DateTime DateJoined { get; set; }
        public string Relationship { get; set; }
    }
}
