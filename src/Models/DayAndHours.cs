/*
 * Opening hours for one weekday, stored as fractional hours and turned into time spans and
 * lowercase clock text for display.
 */
using System;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class DayAndHours
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public DayOfWeek Day { get; set; }

        public double TimeFrom { get; set; }

        public double TimeTo { get; set; }

        [JsonIgnore]
        // From example of 9.5 returns span of 9:30
        public TimeSpan TimeSpanFrom => TimeSpan.FromHours(TimeFrom);

        [JsonIgnore]
        // From example of 17.27 returns span of 17:16:12
        public TimeSpan TimeSpanTo => TimeSpan.FromHours(TimeTo);

        [JsonIgnore]
        public string TimeFromString => DisplayTime(TimeSpanFrom);

        [JsonIgnore]
        public string TimeToString => DisplayTime(TimeSpanTo);

        /// <summary>
        /// Equal or reversed times, such as 0 to 0, read as closed.
        /// </summary>
        [JsonIgnore]
        public bool IsOpenInDay => TimeFrom < TimeTo;

        [JsonIgnore]
        public bool IsToday { get; set; }

        /// <summary>
        /// Casts Day to an index into the current culture's day names, which start at Sunday just
        /// as DayOfWeek does.
        /// </summary>
        [JsonIgnore]
        public string DayDisplayName { get { return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DayNames[(int)Day]; } }

        [JsonIgnore]
        public string OpenHoursDisplayText => IsOpenInDay ? (TimeFromString + " - " + TimeToString) : Resources.Closed;

        /// <summary>
        /// Adds the span to today's midnight only to format it; with an AM/PM culture, 9.5 gives
        /// "9:30am", and 24 rolls over to "12:00am".
        /// </summary>
        private string DisplayTime(TimeSpan timespan)
        {
            var dt = DateTime.Today.Add(timespan);
            return dt.ToString("h:mmtt").ToLower();
        }
    }
}
