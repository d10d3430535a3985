/*
 * An alert that an app feature is down, with its message and the time it was triggered.
 */
using System;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class DowntimeAlert
    {
        public string AppFeature { get; set; }

        [JsonIgnore]
        public AppFeature AppFeatureEnum
        {
            get
            {
                // Case-sensitive parse: unknown names and null fall back to Unknown, and numeric
                // text is also accepted.
                if (Enum.TryParse(AppFeature, out Models.AppFeature value))
                    return value;
                return Models.AppFeature.Unknown;
            }
        }

        public string Message { get; set; }

        public DateTimeOffset DateTriggered { get; set; }
    }
}
