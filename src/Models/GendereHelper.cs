/*
 * Extension that turns a text value into the Gender enum.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public static class GendereHelper
    {
        /// <summary>
        /// Matching is exact and case-sensitive; "male", null or any other text all fall through to
        /// Gender.Unspecified.
        /// </summary>
        public static Gender GetGenderType(this string type)
        {
            switch (type)
            {
                case "Male":
                    return Gender.Male;
                case "Female":
                    return Gender.Female;
                case "Unspecified":
                    return Gender.Unspecified;
                default:
                    return Gender.Unspecified;
            }
        }
    }
}
