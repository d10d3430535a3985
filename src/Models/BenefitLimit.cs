/*
 * Models one benefit limit for display, with every setter returning early when the value is
 * unchanged and otherwise raising change events. Changes to Available, Total, Type,
 * ParentLimitName and DateTo also announce the derived texts that read them, so bound views
 * refresh those too. The display texts fill format strings from Resources, with a dollar prefix
 * for Benefit-type limits and a service count for other types. Setting AvailableValue recomputes
 * AvailableLabelValue and AlphanumericAvailableValue, whose setters are private. IsUnlimited
 * returns false, so each text takes its limited branch.
 */
using System;
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public partial class BenefitLimit : BaseModel
    {
        private string _code;
        private string _name;
        private double _available;
        private double _total;
        private bool _isSpecialityLimit;
        private string _parentLimitCode;
        private string _parentLimitName;
        private BenefitLimitType _type;
        private BenefitLimitLevel _level;
        private DateTime _dateFrom;
        private DateTime _dateTo;
        private double _availableGraphValue;
        private bool _hasAnimated;
        /// <summary>
        /// Starts as "0" so the label shows zero before AvailableValue is first set.
        /// </summary>
        private string _availableLabelValue = "0";
        
        public string Code
        {
            get { return _code; }
            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal))
                {
                    return;
                }

                _code = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Code)));
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        /// <summary>
        /// The equality test on doubles is exact. Used, the web text and the dash array all read
        /// Available, so each is announced.
        /// </summary>
        public double Available
        {
            get { return _available; }
            set
            {
                if (_available == value)
                {
                    return;
                }

                _available = value;

                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Used)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(AvailableTextForWeb)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(SrokeDashArrayForWeb)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Available)));
            }
        }

        /// <summary>
        /// Total feeds Used, both remaining texts and the dash array, so each is announced before
        /// Total itself.
        /// </summary>
        public double Total
        {
            get { return _total; }
            set
            {
                if (_total == value)
                {
                    return;
                }

                _total = value;

                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Used)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(RemainingText)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(RemainingTextForWeb)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(SrokeDashArrayForWeb)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Total)));
            }
        }

        public bool IsSpecialityLimit
        {
            get { return _isSpecialityLimit; }
            set
            {
                if (_isSpecialityLimit == value)
                {
                    return;
                }

                _isSpecialityLimit = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsSpecialityLimit)));
            }
        }

        public string ParentLimitCode
        {
            get { return _parentLimitCode; }
            set
            {
                if (string.Equals(_parentLimitCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _parentLimitCode = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(ParentLimitCode)));
            }
        }

        public string ParentLimitName
        {
            get { return _parentLimitName; }
            set
            {
                if (string.Equals(_parentLimitName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _parentLimitName = value;
                // IsSublimit is derived from ParentLimitName, so it is announced on every change.
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsSublimit)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(ParentLimitName)));
            }
        }

        /// <summary>
        /// A whitespace-only parent name counts as not being a sublimit.
        /// </summary>
        [JsonIgnore]
        public bool IsSublimit => !string.IsNullOrWhiteSpace(ParentLimitName);


        [JsonConverter(typeof(JsonStringEnumConverter))]
        public BenefitLimitType Type
        {
            get { return _type; }
            set
            {
                if (_type == value)
                {
                    return;
                }

                _type = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(RemainingText)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(RemainingTextForWeb)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(AvailableTextForWeb)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsUnlimited)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Type)));
            }
        }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public BenefitLimitLevel Level
        {
            get { return _level; }
            set
            {
                if (_level == value)
                {
                    return;
                }

                _level = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Level)));
            }
        }

        public DateTime DateFrom
        {
            get { return _dateFrom; }
            set
            {
                if (Equals(_dateFrom, value))
                {
                    return;
                }

                _dateFrom = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(DateFrom)));
            }
        }

        public DateTime DateTo
        {
            get { return _dateTo; }
            set
            {
                if (Equals(_dateTo, value))
                {
                    return;
                }

                _dateTo = value;
               
                // LimitResetsText formats DateTo, so it must be refreshed when DateTo changes.
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(LimitResetsText)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(DateTo)));
            }
        }

        /// <summary>
        /// Example: Total 500 and Available 320 give 180. Nothing clamps the result, so it goes
        /// negative if Available exceeds Total.
        /// </summary>
        [JsonIgnore]
        public double Used => Total - Available;

        [JsonIgnore]
        public string RemainingText
        {
            get
            {
                if (IsUnlimited)
                {
                    return Resources.UnlimitediBenefitBalanceSubText;
                }

                // For Benefit type the total is shown as "$" plus FormatDouble(Total). For any
                // other type, Total.ToString("#") rounds to a whole number, so 4.6 becomes "5" and
                // 0 becomes an empty string.
                return Type == BenefitLimitType.Benefit ? string.Format(Resources.OfAmountRemaining, "$" + FormatDouble(Total)) : string.Format(Resources.OfNumberServicesRemaining, Total.ToString("#"));
            }
        }

        [JsonIgnore]
        public string RemainingTextForWeb
        {
            // The type test comes first here, so a non-Benefit limit gets the services text before
            // IsUnlimited is ever checked.
            get { return Type != BenefitLimitType.Benefit ? string.Format(Resources.OfNumberServicesRemainingForWeb, Total.ToString("#")) : !IsUnlimited ? string.Format(Resources.OfAmountRemainingForWeb, "$" + FormatDouble(Total)) : Resources.UnlimitediBenefitBalanceSubText; }
        }

        /// <summary>
        /// DateTo fills the resource's format item using the current culture's default DateTime
        /// formatting.
        /// </summary>
        [JsonIgnore]
        public string LimitResetsText => string.Format(Resources.LimitResetsDate, DateTo);


        [JsonIgnore]
        public string AvailableTextForWeb
        {
            // A non-Benefit limit prints Available with default double formatting and no dollar
            // sign, so 3 gives "3".
            get { return IsUnlimited ? Resources.UnlimitediBenefitBalanceText : Type == BenefitLimitType.Benefit ? "$" + FormatDouble(Available) : $"{Available}"; }
        }

        /// <summary>
        /// The share of the total still available is scaled to a length of 75. Example: 320 / 500 *
        /// 75 = 48 gives "48, 75". With Total 0 the double division yields Infinity or NaN rather
        /// than throwing.
        /// </summary>
        [JsonIgnore]
        public string SrokeDashArrayForWeb => $"{Available / Total*75}, 75";

        /// <summary>
        /// The setter is private; the label changes only through the AvailableValue setter.
        /// </summary>
        [JsonIgnore]
        public string AvailableLabelValue
        {
            get => _availableLabelValue;
            private set
            {
                if (string.Equals(_availableLabelValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _availableLabelValue = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(AvailableLabelValue)));
            }
        }

        /// <summary>
        /// Excluded from JSON serialization; a plain notifying value with no derived properties.
        /// </summary>
        [JsonIgnore]
        public double AvailableGraphValue
        {
            get { return _availableGraphValue; }
            set
            {
                if (_availableGraphValue == value)
                {
                    return;
                }

                _availableGraphValue = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(AvailableGraphValue)));
            }
        }

        [JsonIgnore]
        public bool HasAnimated
        {
            get { return _hasAnimated; }
            set
            {
                if (_hasAnimated == value)
                {
                    return;
                }
                _hasAnimated = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(HasAnimated)));
            }
        }

        /// <summary>
        /// True only when the label holds resource text instead of a number.
        /// </summary>
        [JsonIgnore]
        public bool AlphanumericAvailableValue
        {
            get => _alphanumericAvailableValue;
            private set
            {
                if (_alphanumericAvailableValue == value)
                {
                    return;
                }

                _alphanumericAvailableValue = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(AlphanumericAvailableValue)));
            }
        }

        bool _alphanumericAvailableValue;
        double _availableValue;
        /// <summary>
        /// The label and flag are recomputed only when the value actually changes, because of the
        /// early return above.
        /// </summary>
        [JsonIgnore]
        public double AvailableValue
        {
            get { return _availableValue; }

            set
            {
                if (_availableValue == value)
                {
                    return;
                }

                _availableValue = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(AvailableValue)));

                // Because IsUnlimited is false, the else branch runs. For example, 250.5 gives
                // "250.5" through double.ToString in the current culture, or "250,5" where the
                // comma is the decimal separator.
                if (IsUnlimited)
                {
                    AvailableLabelValue = Resources.UnlimitediBenefitBalanceText;
                    AlphanumericAvailableValue = true;
                }
                else
                {
                    AvailableLabelValue = _availableValue.ToString();
                    AlphanumericAvailableValue = false;

                }
            }
        }

        [JsonIgnore]
        public bool IsUnlimited => false;
    }
}
