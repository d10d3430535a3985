/*
 * Groups hospital products with their clinical categories and exposes two lookups over Products.
 * Both lookups need Products to be set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models.ChangeCover
{
    public class HospitalProductGroup
    {
        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public string Description { get; set; }
        public int MaxServices { get; set; }
        public bool IsClosed { get; set; }

        public IList<HospitalProduct> Products { get; set; }
        public IList<ClinicalCategory> IncludedCategories { get; set; }
        public IList<ClinicalCategory> ExcludedCategories { get; set; }
        public IList<ClinicalCategory> RestrictedCategories { get; set; }

        /// <summary>
        /// Returns the Webpage of the first product whose Webpage is not null, or an empty string
        /// when none has one. It is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public string Webpage => Products.Any(r => r.Webpage != null) ? Products.Where(r => r.Webpage != null).ToList().First().Webpage : "";

        /// <summary>
        /// Compares HospitalCode with code using ordinal equality. An empty product list returns
        /// false.
        /// </summary>
        public bool HasSelectedHospitalCover(string code)
        {
            if (Products.Any(p => p.HospitalCode == code))
            {
                return true;
            }

            return false;
        }
    }
}
