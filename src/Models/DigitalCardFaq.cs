/*
 * FAQ entry whose Type is written to and read from JSON by enum name. The enum members start at 1,
 * so 0 has no name.
 */
using System;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public enum FaqType
    {
        DigitalCardAndroid = 1,
        DigitalCardiOS = 2
    }

    public class DigitalCardFaq
    {
        public string Title { get; set; }

        public string Text { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public FaqType Type { get; set; }
    }
}
