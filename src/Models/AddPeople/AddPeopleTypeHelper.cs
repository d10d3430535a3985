/*
 * Extension methods that map the add-people choice to text and icons, and map display text back to
 * a type. GetString returns localized labels, while GetReviewString returns fixed English text for
 * the review step. The reverse mapping matches exact display strings only. Any other text,
 * including null, falls back to Dependant rather than failing.
 */
namespace Fusion.MobileHealthFund.Core.Models.AddPeople
{
    public static class AddPeopleTypeHelper
    {
        public static string GetString(this AddPeopleType type)
        {
            switch (type)
            {
                case AddPeopleType.NewbornChild:
                    return Resources.AddPeopleNewbornChild;
                case AddPeopleType.Dependant:
                    return Resources.AddPeopleDependant;
                case AddPeopleType.SpouseOrPartner:
                    return Resources.AddPeopleSpouseOrPartner;
                default:
                    return "";
            }
        }
        public static string GetReviewString(this AddPeopleType type)
        {
            switch (type)
            {
                case AddPeopleType.NewbornChild:
                    return "Dependant (Newborn)";
                case AddPeopleType.Dependant:
                    return "Dependant";
                case AddPeopleType.SpouseOrPartner:
                    return "Spouse/partner";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Matching is exact and case-sensitive, so a string like "Spouse or Partner" with a
        /// capital P returns Dependant.
        /// </summary>
        public static AddPeopleType GetAddPeopleType(this string type)
        {
            switch (type)
            {
                case "Newborn child (under 2 months)":
                    return AddPeopleType.NewbornChild;
                case "Dependant (under 32 years*)":
                    return AddPeopleType.Dependant;
                case "Spouse or partner":
                    return AddPeopleType.SpouseOrPartner;
                default:
                    return AddPeopleType.Dependant;
            }
        }
        /// <summary>
        /// These values are image resource names; any type not listed gets the unknown icon.
        /// </summary>
        public static string GetAddPeopleIcon(this AddPeopleType type)
        {
            switch (type)
            {
                case AddPeopleType.NewbornChild:
                    return "button_icon_newborn";
                case AddPeopleType.Dependant:
                    return "button_icon_dependant";
                case AddPeopleType.SpouseOrPartner:
                    return "button_icon_spouse";
                default:
                    return "button_icon_unknown";
            }
        }
    }
}
