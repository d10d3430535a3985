/*
 * Holds a fund's contact channels and its weekly opening times, stored as fourteen flat doubles,
 * and turns those times into a per-day list and an "open now" flag. OpeningHours builds a
 * Sunday-to-Saturday list of DayAndHours on first read and caches it in _openingHours, so later
 * changes to the day properties do not show in it. IsOpen takes the time from Current, which is
 * the device time converted into the zone named by TimeZoneId. Today then picks the list entry for
 * that weekday, and IsOpen compares the time against that entry's span.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class FundContactDetails
    {
        /// <summary>
        /// Backing cache for OpeningHours: null until the first read, then reused for the life of
        /// the object.
        /// </summary>
        private IList<DayAndHours> _openingHours;

        public string PhoneNumber { get; set; }

        public string EmailAddress { get; set; }

        public string WebsiteUrl { get; set; }

        public string FacebookId { get; set; }

        public string FacebookPageName { get; set; }

        public string FindUsUrl { get; set; }


        /// <summary>
        /// System time zone id read by Current; a blank value leaves times in device local time.
        /// </summary>
        public string TimeZoneId { get; set; }

        /// <summary>
        /// Each day's opening and closing values are copied into TimeFrom and TimeTo of the
        /// matching DayAndHours entry when the list is built.
        /// </summary>
        public double SundayOpening { get; set; }

        public double SundayClosing { get; set; }

        public double MondayOpening { get; set; }

        public double MondayClosing { get; set; }

        public double TuesdayOpening { get; set; }

        public double TuesdayClosing { get; set; }

        public double WednesdayOpening { get; set; }

        public double WednesdayClosing { get; set; }

        public double ThursdayOpening { get; set; }

        public double ThursdayClosing { get; set; }

        public double FridayOpening { get; set; }

        public double FridayClosing { get; set; }

        public double SaturdayOpening { get; set; }

        public double SaturdayClosing { get; set; }

        /// <summary>
        /// Computed from the day properties, so it is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public IList<DayAndHours> OpeningHours
        {
            get
            {
                // Built only once, so the seven day values must be set before the first read.
                if (_openingHours == null)
                {
                    _openingHours = new List<DayAndHours>
                    {
                        new DayAndHours {Day = DayOfWeek.Sunday, TimeFrom = SundayOpening, TimeTo = SundayClosing},
                        new DayAndHours {Day = DayOfWeek.Monday, TimeFrom = MondayOpening, TimeTo = MondayClosing},
                        new DayAndHours {Day = DayOfWeek.Tuesday, TimeFrom = TuesdayOpening, TimeTo = TuesdayClosing},
                        new DayAndHours
                            {Day = DayOfWeek.Wednesday, TimeFrom = WednesdayOpening, TimeTo = WednesdayClosing},
                        new DayAndHours {Day = DayOfWeek.Thursday, TimeFrom = ThursdayOpening, TimeTo = ThursdayClosing},
                        new DayAndHours {Day = DayOfWeek.Friday, TimeFrom = FridayOpening, TimeTo = FridayClosing},
                        new DayAndHours
                            {Day = DayOfWeek.Saturday, TimeFrom = SaturdayOpening, TimeTo = SaturdayClosing},
                    };
                }

                return _openingHours;
            }
        }

        private DayAndHours Today
        {
            get
            {
                // Uses the zone-adjusted weekday, so near midnight it can differ from the device's
                // own day.
                var day = Current.DayOfWeek;
                var todayHours = OpeningHours?.FirstOrDefault(d => d.Day == day);

                // The flag is set on the cached list entry itself, so anyone holding OpeningHours
                // sees it.
                if (todayHours != null)
                    todayHours.IsToday = true;

                return todayHours;
            }
        }

        [JsonIgnore]
        public bool IsOpen
        {
            get
            {
                var time = Current.TimeOfDay;
                var today = Today;
                // Both ends are inclusive: with hours from 9:00 to 17:00, a time of exactly 17:00
                // still counts as open.
                return today != null && (today.TimeSpanFrom <= time && time <= today.TimeSpanTo);
            }
        }

        private DateTime Current
        {
            get
            {
                var current = DateTime.Now;
                // A blank id skips conversion and keeps DateTime.Now.
                if (!string.IsNullOrWhiteSpace(TimeZoneId))
                {
                    try
                    {
                        // FindSystemTimeZoneById or ConvertTime can throw for an id that is
                        // unknown or invalid; the catch keeps device local time in that case.
                        current = TimeZoneInfo.ConvertTime(current, TimeZoneInfo.FindSystemTimeZoneById(TimeZoneId));
                    }
                    catch
                    {
                        // ignored
                    }
                }

                return current;
            }
        }
    }
}
