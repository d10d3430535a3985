/*
 * Title reference item with its code, description and the sexes it applies to.
 */
namespace Fusion.MobileHealthFund.Core.Models.AddPeople
{
    public class Title
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public bool IsMale { get; set; }
        public bool IsFemale { get; set; }
    }
}
