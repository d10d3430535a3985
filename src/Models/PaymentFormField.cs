/*
 * One form field with a key, a default value and a Display flag. Type is nullable, so it stays
 * null when absent, and it serialises as the enum member's name.
 */
using System;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class PaymentFormField
    {
        public string Key { get; set; }

        public string DefaultValue { get; set; }

        public bool Display { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public PaymentFieldType? Type { get; set; }
    }
}
