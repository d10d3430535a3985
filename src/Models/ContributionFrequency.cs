/*
 * Eight contribution frequencies, each tagged with a LocalizedDescription string equal to its own
 * name. With no explicit values, Weekly is 0 and Yearly is 7, so reordering members changes their
 * numbers.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public enum ContributionFrequency
    {
        [LocalizedDescription("Weekly")]
        Weekly,

        [LocalizedDescription("Fortnightly")]
        Fortnightly,

        [LocalizedDescription("Bimonthly")]
        Bimonthly,

        [LocalizedDescription("FourWeekly")]
        FourWeekly,

        [LocalizedDescription("Monthly")]
        Monthly,

        [LocalizedDescription("Quarterly")]
        Quarterly,

        [LocalizedDescription("SixMonthly")]
        SixMonthly,

        [LocalizedDescription("Yearly")]
        Yearly,
    }
}
