namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// A cover product. Base of the hospital and extras products offered when changing cover.
    /// HospitalSetCode or AncillarySetCode is empty when the product has no such part.
    /// </summary>
    public class Product
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Webpage { get; set; }
        public string HospitalSetCode { get; set; }
        public string AncillarySetCode { get; set; }
    }
}
