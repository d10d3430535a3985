/*
 * Switches that shape the rebate flow: prefilling, step order, Medicare capture and date editing,
 * plus a regex for the Medicare card name.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class RebateSettings
    {
        public bool CaptureMedicareCardColour { get; set; }
        public bool PrefillMemberData { get; set; }
        public bool ShowPolicyDetailsStep { get; set; }
        public bool ShowMedicareDetailsBeforeIncomeTier { get; set; }
        public bool AllowUpdateDatePremiumReductionToCommence { get; set; }
        public string MedicareCardNameRegexValidation { get; set; }
        public bool AllowMedicareNumberPrefilling { get; set; }
    }
}
