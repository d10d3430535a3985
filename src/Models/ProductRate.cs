namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// A product at one membership class. Product and MembershipClass are filled in by
    /// DataService from ProductCode and MembershipClassCode.
    /// </summary>
    public class ProductRate
    {
        public string Code { get; set; }
        public string ProductCode { get; set; }
        public Product Product { get; set; }
        public string MembershipClassCode { get; set; }
        public MembershipClass MembershipClass { get; set; }
    }
}
