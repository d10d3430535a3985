/*
 * Eight phone kinds. Work1 and Work2 share the WorkPhone description, and Mobile1 and Mobile2
 * share MobilePhone, while HomeFax, WorkFax and Overseas carry no description.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public enum PhoneNumberType
    {
        [LocalizedDescription("HomePhone")]
        Home,

        [LocalizedDescription("WorkPhone")]
        Work1,

        [LocalizedDescription("WorkPhone")]
        Work2,

        [LocalizedDescription("MobilePhone")]
        Mobile1,

        [LocalizedDescription("MobilePhone")]
        Mobile2,

        HomeFax,
        WorkFax,
        Overseas
    }
}
