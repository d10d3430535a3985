namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// Whether a number is valid for the country and for the phone type it was given with.
    /// </summary>
    public class PhoneNumberValidateResult
    {
        public bool IsValidForCountry { get; set; }
        public bool IsValidForType { get; set; }
    }
}
