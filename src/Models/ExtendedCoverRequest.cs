/*
 * Asks for extended cover from the given start date.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class ExtendedCoverRequest
    {
        public DateTime StartDate { get; set; }
    }
}
