/*
 * Plain data for one extras option: a code, a name and a description.
 */
namespace Fusion.MobileHealthFund.Core.Models.ChangeCover
{
    public class ExtrasOptions
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

}
