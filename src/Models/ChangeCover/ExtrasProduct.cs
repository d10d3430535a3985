/*
 * Describes one extras product on offer, with its rate and extras codes, service limit, price and
 * frequency, and the extras options it includes.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models.ChangeCover
{
    public class ExtrasProduct : Product
    {        
        public string ProductRateCode { get; set; }
        public string ExtrasCode { get; set; }
        /// <summary>
        /// A public field, not a property. Each instance gets a new GUID string when it is built.
        /// </summary>
        public string UUID = Guid.NewGuid().ToString();
        public int MaxServices { get; set; }
        public bool IsCurrent { get; set; }
        public bool IsReal { get; set; }
        public double NetAmount { get; set; }

        /// <summary>
        /// Frequency is read and written as the enum member's name rather than its number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ContributionFrequency Frequency { get; set; }

        public IList<ExtrasOptions> IncludedExtrasOptions { get; set; }
    }
}
