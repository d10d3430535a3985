/*
 * Holds a premium quote that compares current and new hospital and extras products, amounts and
 * frequencies. Two helpers turn the current and new product names into a caption for display.
 */
using System;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models.ChangeCover
{
    public class HealthProductQuote
    {
        public string HealthRateCode { get; set; }

        public string OtherRateCode { get; set; }

        public DateTime EffectiveDate { get; set; }

        public decimal NewContributionAmount { get; set; }

        public decimal CurrentContributionAmount { get; set; }

        /// <summary>
        /// Both frequency fields are read and written as enum names rather than numbers.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ContributionFrequency NewContributionFrequency { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ContributionFrequency CurrentContributionFrequency { get; set; }

        public string CurrentHospitalProduct { get; set; }

        public string CurrentExtrasProduct { get; set; }

        public string NewHospitalProduct { get; set; }

        public string NewExtrasProduct { get; set; }

        public string Webpage { get; set; }

        public string CurrentProductFullName { get; set; }

        public string NewProductFullName { get; set; }

        public string ExistingInactiveProductNames { get; set; }

        /// <summary>
        /// Checks run in order. If both names are non-blank and match ignoring case, it returns the
        /// no-update resource text. Otherwise, if the current name is non-blank, it returns
        /// "Updated from" plus that name. Otherwise it returns an empty string. For example, "Gold"
        /// and "gold" give the no-update text. "Gold" and "Silver" give "Updated from Gold". A
        /// blank current name gives "". A blank new name with current "Gold" still gives "Updated
        /// from Gold".
        /// </summary>
        public string GetHospitalUpdatedFromText()
        {
            if (!string.IsNullOrWhiteSpace(CurrentHospitalProduct) && !string.IsNullOrWhiteSpace(NewHospitalProduct) && CurrentHospitalProduct.Equals(NewHospitalProduct, StringComparison.InvariantCultureIgnoreCase))
                return Resources.NoUpdateFromExistingCover;

            if(!string.IsNullOrWhiteSpace(CurrentHospitalProduct))
            {
                return "Updated from " + CurrentHospitalProduct;
            }

            return "";
        }

        /// <summary>
        /// Uses the same three-step order as GetHospitalUpdatedFromText, applied to the extras
        /// product names.
        /// </summary>
        public string GetExtrasUpdatedFromText()
        {
            if (!string.IsNullOrWhiteSpace(CurrentExtrasProduct) && !string.IsNullOrWhiteSpace(NewExtrasProduct) && CurrentExtrasProduct.Equals(NewExtrasProduct, StringComparison.InvariantCultureIgnoreCase))
                return Resources.NoUpdateFromExistingCover;

            if(!string.IsNullOrWhiteSpace(CurrentExtrasProduct))
            {
                return "Updated from " + CurrentExtrasProduct;
            }

            return "";
        }
    }
}
