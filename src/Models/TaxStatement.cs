/*
 * A yearly tax statement. Its file content is left out of JSON.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class TaxStatement
    {
        public int Year { get; set; }
        public string Description { get; set; }

        [JsonIgnore]
        public string FileContent {get;set;}
    }
}
