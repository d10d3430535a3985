/*
 * Pairs a Person with a Plan and an optional cover start date, and raises a change notification
 * through the base model whenever a setter stores a value different from the current one.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class FamilyCoverDetails : BaseModel
    {
        #region Properties

        private Person person;
        public Person Person
        {
            get => person;
            set
            {
                // Static Equals is null-safe and uses Person's own equality override if it has
                // one, otherwise reference identity, so an equal value raises nothing.
                if (Equals(person, value))
                    return;

                person = value;
                RaisePropertyChanged(nameof(Person));
            }
        }

        private Plan plan;
        public Plan Plan
        {
            get => plan;
            set
            {
                if (Equals(plan, value))
                    return;

                plan = value;
                RaisePropertyChanged(nameof(Plan));
            }
        }

        private DateTime? coverStartDate;
        public DateTime? CoverStartDate
        {
            get => coverStartDate;
            set
            {
                if (coverStartDate == value)
                    return;

                coverStartDate = value;
                // The formatted string is derived from this field, so it needs its own
                // notification for views bound to it to refresh.
                RaisePropertyChanged(nameof(CoverStartDateString));
                RaisePropertyChanged(nameof(CoverStartDate));
            }
        }

        /// <summary>
        /// Gives the day without a leading zero, the current culture's abbreviated month name and a
        /// four-digit year, or an empty string instead of null when no date is set.
        /// </summary>
        public string CoverStartDateString => CoverStartDate?.ToString("d MMM yyyy") ?? "";
        #endregion Properties
    }
}
