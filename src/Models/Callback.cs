/*
 * Holds one timestamp, with its offset, recording when the callback was initiated.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class Callback
    {
        public DateTimeOffset DateTimeInitiated { get; set; }
    }
}
