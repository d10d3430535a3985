/*
 * A plain name and value string pair with no validation or behaviour.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class AppInfoProperty
    {
        public string Property { get; set; }
        public string Value { get; set; }
    }
}
