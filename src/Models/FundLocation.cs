/*
 * Describes one fund branch: its map position, address, phone and weekly hours, plus computed
 * status and distance strings for display. OpeningHours builds the seven days once and orders them
 * so that the device's current weekday comes first, and it caches that list. IsOpen, Today and
 * Tomorrow take their time from Current, which is the time in TimeZoneId when conversion works and
 * device local time when it does not. StatusDescription chains these: it shows the closing time if
 * the branch is open, today's opening if that is still ahead, tomorrow's opening if tomorrow
 * opens, and otherwise the first later open day in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class FundLocation
    {
        /// <summary>
        /// Backing cache for OpeningHours; after the first read it is not rebuilt.
        /// </summary>
        private IList<DayAndHours> _openingHours;

        public string Name { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string AddressLine1 { get; set; }

        public string AddressLine2 { get; set; }

        public string Suburb { get; set; }

        public string StateCode { get; set; }

        public string Postcode { get; set; }

        /// <summary>
        /// Builds a new Address on each read, with the country code fixed to "AUS".
        /// </summary>
        [JsonIgnore]
        public Address Address
        {
            get
            {
                return new Address
                {
                    Line1 = AddressLine1,
                    Line2 = AddressLine2,
                    Suburb = Suburb,
                    Postcode = Postcode,
                    CountryCode = "AUS",
                    StateCode = StateCode
                };
            }
        }

        public string PhoneNumber { get; set; }

        /// <summary>
        /// Zone id used by Current; a blank or unusable id falls back to device local time.
        /// </summary>
        public string TimeZoneId { get; set; }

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
        
        [JsonIgnore]
        public IList<DayAndHours> OpeningHours
        {
            get
            {
                if (_openingHours == null)
                {
                    // The order is based on the device weekday from DateTime.Now, not on Current,
                    // and is fixed when the cache is filled.
                    var today = DateTime.Now.DayOfWeek;
                    // Sort key ((day + 7 - today) % 7): when today is Wednesday (3), Wednesday
                    // gets 0, Thursday 1, Saturday 3, Sunday 4 and Tuesday 6, so the list starts
                    // today and wraps around the week.
                    _openingHours = new List<DayAndHours>
                        {
                            new DayAndHours {Day = DayOfWeek.Sunday, TimeFrom = SundayOpening, TimeTo = SundayClosing},
                            new DayAndHours {Day = DayOfWeek.Monday, TimeFrom = MondayOpening, TimeTo = MondayClosing},
                            new DayAndHours {Day = DayOfWeek.Tuesday, TimeFrom = TuesdayOpening, TimeTo = TuesdayClosing},
                            new DayAndHours { Day = DayOfWeek.Wednesday, TimeFrom = WednesdayOpening, TimeTo = WednesdayClosing },
                            new DayAndHours { Day = DayOfWeek.Thursday, TimeFrom = ThursdayOpening, TimeTo = ThursdayClosing },
                            new DayAndHours { Day = DayOfWeek.Friday, TimeFrom = FridayOpening, TimeTo = FridayClosing },
                            new DayAndHours { Day = DayOfWeek.Saturday, TimeFrom = SaturdayOpening, TimeTo = SaturdayClosing },
                        }.OrderBy(x => ((int)x.Day + (7 - (int)today)) % 7)
                        .ToList();
                }

                return _openingHours;
            }
        }
      

        [JsonIgnore]
        public string StatusText => IsOpen ? Resources.Open : Resources.Closed;

        [JsonIgnore]
        public string StatusDescription
        {
            get
            {
                if (OpeningHours == null) return string.Empty;
                // When open, the status shows today's closing time.
                if (IsOpen)
                    return $"{Resources.Closes} {Today.TimeToString}";

                var current = Current;
                // When closed but today's opening time is still ahead, the status shows today's
                // opening.
                if (current.TimeOfDay < Today.TimeSpanFrom)
                    return $"{Resources.Opens} {Today.TimeFromString}";

                // When today's hours have passed, the status checks whether the next calendar day
                // has opening hours.
                if (Tomorrow.IsOpenInDay)
                    return $"{Resources.Opens} {Tomorrow.TimeFromString}";

                // When tomorrow is also closed, the status falls back to the nearest later open
                // day, shown with its day name.
                var nextOpenDay = NextOpenDay;
                if (nextOpenDay != null)
                {
                    return $"{Resources.Opens} {nextOpenDay.DayDisplayName} {nextOpenDay.TimeFromString}";
                }

                // No open day in the week gives an empty status.
                return string.Empty;
            }
        }

        [JsonIgnore]
        public double? Distance { get; set; }

        [JsonIgnore]
        public string DistanceText => !Distance.HasValue ? string.Empty : $"{Distance:F2} km";

        [JsonIgnore]
        public bool IsOpen
        {
            get
            {
                var time = Current.TimeOfDay;
                var today = Today;
                // Inclusive at both ends, matching the hours in Today's entry.
                return today != null && (today.TimeSpanFrom <= time && time <= today.TimeSpanTo);
            }
        }
        
        private DayAndHours Today
        {
            get
            {
                var day = Current.DayOfWeek;
                var todayHours = OpeningHours?.FirstOrDefault(d => d.Day == day);

                if (todayHours != null)
                    todayHours.IsToday = true;
                
                return todayHours;
            }
        }

        private DayAndHours Tomorrow
        {
            get
            {
                // AddDays lets DayOfWeek wrap, so on Saturday tomorrow resolves to Sunday.
                var tomorrow = Current.AddDays(1);
                var day = tomorrow.DayOfWeek;
                return OpeningHours?.FirstOrDefault(d => d.Day == day);
            }
        }

        private DayAndHours NextOpenDay
        {
            get
            {
                // Skips the current weekday and takes the first open day in the rotated list
                // order, which is the nearest following open day.
                return OpeningHours.Where(o => o.Day != Current.DayOfWeek && o.IsOpenInDay).FirstOrDefault();
            }
        }

        private DateTime Current
        {
            get
            {
                var current = DateTime.Now;
                if (!string.IsNullOrWhiteSpace(TimeZoneId))
                {
                    try
                    {
                        // An unknown or invalid zone id throws; the empty catch keeps device local
                        // time.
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
