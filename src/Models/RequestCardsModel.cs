/*
 * The people to request cards for and the postal address to send them to.
 */
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class RequestCardsModel
    {
        public IList<Person> People { get; set; }
        public Address PostalAddress { get; set; }
    }
}
