/*
 * Keeps a postal address whose properties raise change notifications, so bound views refresh when
 * any part is edited. Each setter returns early when the value is unchanged. Otherwise it stores
 * the value, then raises events for the formatted strings built from that part, and finally for
 * its own name. Three formatters join the non-blank parts in a fixed order (lines, suburb and
 * state, postcode) with different separators: HTML breaks, newlines or commas. Clone copies the
 * editable fields into a new instance.
 */
using System;
using System.Text.Json.Serialization;
using System.ComponentModel;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class Address : BaseModel
    {
        private string _line1;
        private string _line2;
        private string _line3;
        private string _suburb;
        private string _stateCode;
        private string _postcode;
        private AddressType _type;
        /// <summary>
        /// Defaults to "AUS", so a new address is not overseas until the country code is changed.
        /// </summary>
        private string _countryCode = "AUS";
        /// <summary>
        /// Starts as the UTC date, with the time cut to midnight, taken when the instance is
        /// created; it is not local time.
        /// </summary>
        private DateTime? _effectiveDate = DateTime.UtcNow.Date;
        private bool _isActive;
        private bool _hasAcceptedPremiumChange;
        private bool _isSameAsHomeAddress;

        public string Line1
        {
            get { return _line1; }
            set
            {
                // Ordinal comparison is case-sensitive, so "Main St" to "main st" counts as a
                // change and notifies. Null and empty string are also treated as different values.
                if (string.Equals(_line1, value, StringComparison.Ordinal))
                {
                    return;
                }

                _line1 = value;

                // Line1 feeds two of the formatted strings, so those are announced before Line1
                // itself.
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(FormattedWeb)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(FormattedSingleLine)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Line1)));
            }
        }

        public string Line2
        {
            get { return _line2; }
            set
            {
                if (string.Equals(_line2, value, StringComparison.Ordinal))
                {
                    return;
                }

                _line2 = value;

                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(FormattedWeb)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(FormattedSingleLine)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Line2)));
            }
        }

        public string Line3
        {
            get { return _line3; }
            set
            {
                if (string.Equals(_line3, value, StringComparison.Ordinal))
                {
                    return;
                }

                _line3 = value;

                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(FormattedWeb)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(FormattedSingleLine)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Line3)));
            }
        }

        public string Suburb
        {
            get { return _suburb; }
            set
            {
                if (string.Equals(_suburb, value, StringComparison.Ordinal))
                {
                    return;
                }

                _suburb = value;

                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(FormattedWeb)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(FormattedSingleLine)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Suburb)));
            }
        }

        public string StateCode
        {
            get { return _stateCode; }
            set
            {
                if (string.Equals(_stateCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _stateCode = value;

                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(FormattedWeb)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(FormattedSingleLine)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(StateCode)));
            }
        }

        public string Postcode
        {
            get { return _postcode; }
            set
            {
                if (string.Equals(_postcode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _postcode = value;

                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(FormattedWeb)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(FormattedSingleLine)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Postcode)));
            }
        }

        /// <summary>
        /// JsonStringEnumConverter writes and reads the enum by its name rather than its number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public AddressType Type
        {
            get { return _type; }
            set
            {
                if (_type == value)
                {
                    return;
                }

                _type = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Type)));
            }
        }

        public string CountryCode
        {
            get { return _countryCode; }
            set
            {
                if (string.Equals(_countryCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _countryCode = value;
                // IsOverseas is derived from CountryCode, so it has to be announced whenever the
                // code changes.
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsOverseas)));
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(CountryCode)));
            }
        }

        public DateTime? EffectiveDate
        {
            get { return _effectiveDate; }
            set
            {
                // object.Equals on the boxed nullables treats two nulls as equal and compares
                // dates by value.
                if (Equals(_effectiveDate, value))
                {
                    return;
                }

                _effectiveDate = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(EffectiveDate)));
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive == value)
                {
                    return;
                }

                _isActive = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsActive)));
            }
        }

        public bool HasAcceptedPremiumChange
        {
            get { return _hasAcceptedPremiumChange; }
            set
            {
                if (_hasAcceptedPremiumChange == value)
                {
                    return;
                }

                _hasAcceptedPremiumChange = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(HasAcceptedPremiumChange)));
            }
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive, so "aus" or a null code both count as
        /// overseas. JsonIgnore keeps this derived value out of the JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsOverseas => CountryCode != "AUS";

        /// <summary>
        /// Excluded from JSON serialization; it is only a notifying flag on the model.
        /// </summary>
        [JsonIgnore]
        public bool IsSameAsHomeAddress
        {
            get => _isSameAsHomeAddress;
            set
            {
                if (_isSameAsHomeAddress == value)
                {
                    return;
                }

                _isSameAsHomeAddress = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsSameAsHomeAddress)));
            }
        }

        [JsonIgnore]
        public string FormattedWeb => ToStringWeb();

        [JsonIgnore]
        public string Formatted => ToString();

        [JsonIgnore]
        public string FormattedSingleLine => ToSingleLineString();

        /// <summary>
        /// Builds an HTML fragment, one part per "&lt;br&gt;"-separated line. Blank or
        /// whitespace-only parts are skipped entirely. Suburb and state share a line with a space
        /// between them when both are present, and either one stands alone otherwise. For example,
        /// "1 Main St", suburb "Sydney", state "NSW" and postcode "2000" give "1 Main
        /// St&lt;br&gt;Sydney NSW&lt;br&gt;2000".
        /// </summary>
        public string ToStringWeb()
        {
            var valueStr = string.Empty;

            if (!string.IsNullOrWhiteSpace(Line1))
            {
                valueStr += Line1 + "<br>";
            }

            if (!string.IsNullOrWhiteSpace(Line2))
            {
                valueStr += Line2 + "<br>";
            }

            if (!string.IsNullOrWhiteSpace(Line3))
            {
                valueStr += Line3 + "<br>";
            }

            if (!string.IsNullOrWhiteSpace(Suburb) && !string.IsNullOrWhiteSpace(StateCode))
            {
                valueStr += Suburb + " " + StateCode + "<br>";
            }
            else if (!string.IsNullOrWhiteSpace(Suburb))
            {
                valueStr += Suburb + "<br>";
            }
            else if (!string.IsNullOrWhiteSpace(StateCode))
            {
                valueStr += StateCode + "<br>";
            }

            if (!string.IsNullOrWhiteSpace(Postcode))
            {
                valueStr += Postcode;
            }

            // Trim strips only leading and trailing whitespace taken from the parts themselves; it
            // does not remove "<br>".
            valueStr = valueStr.Trim();

            return valueStr;
        }


        /// <summary>
        /// Follows the same rules as ToStringWeb but separates parts with Environment.NewLine. The
        /// earlier example gives three lines: "1 Main St", "Sydney NSW", "2000".
        /// </summary>
        public override string ToString()
        {
            var valueStr = string.Empty;

            if (!string.IsNullOrWhiteSpace(Line1))
            {
                valueStr += Line1 + Environment.NewLine;
            }

            if (!string.IsNullOrWhiteSpace(Line2))
            {
                valueStr += Line2 + Environment.NewLine;
            }

            if (!string.IsNullOrWhiteSpace(Line3))
            {
                valueStr += Line3 + Environment.NewLine;
            }

            if (!string.IsNullOrWhiteSpace(Suburb) && !string.IsNullOrWhiteSpace(StateCode))
            {
                valueStr += Suburb + " " + StateCode + Environment.NewLine;
            }
            else if (!string.IsNullOrWhiteSpace(Suburb))
            {
                valueStr += Suburb + Environment.NewLine;
            }
            else if (!string.IsNullOrWhiteSpace(StateCode))
            {
                valueStr += StateCode + Environment.NewLine;
            }

            if (!string.IsNullOrWhiteSpace(Postcode))
            {
                valueStr += Postcode;
            }

            // When Postcode is blank the last part ends in a newline, and Trim removes it because
            // a newline is whitespace.
            valueStr = valueStr.Trim();

            return valueStr;
        }

        /// <summary>
        /// Follows the same rules with ", " between parts. The earlier example gives "1 Main St,
        /// Sydney NSW, 2000".
        /// </summary>
        public string ToSingleLineString()
        {
            var valueStr = string.Empty;

            if (!string.IsNullOrWhiteSpace(Line1))
            {
                valueStr += Line1 + ", ";
            }

            if (!string.IsNullOrWhiteSpace(Line2))
            {
                valueStr += Line2 + ", ";
            }

            if (!string.IsNullOrWhiteSpace(Line3))
            {
                valueStr += Line3 + ", ";
            }

            if (!string.IsNullOrWhiteSpace(Suburb) && !string.IsNullOrWhiteSpace(StateCode))
            {
                valueStr += Suburb + " " + StateCode + ", ";
            }
            else if (!string.IsNullOrWhiteSpace(Suburb))
            {
                valueStr += Suburb + ", ";
            }
            else if (!string.IsNullOrWhiteSpace(StateCode))
            {
                valueStr += StateCode + ", ";
            }

            if (!string.IsNullOrWhiteSpace(Postcode))
            {
                valueStr += Postcode;
            }

            valueStr = valueStr.Trim();

            return valueStr;
        }

        /// <summary>
        /// The copy is made through the setters, so a fresh instance raises no events that anyone
        /// hears. EffectiveDate, HasAcceptedPremiumChange and IsSameAsHomeAddress are not copied:
        /// the copy keeps its own defaults, namely today's UTC date, false and false.
        /// </summary>
        public Address Clone()
        {
            return new Address
            {
                Line1 = Line1,
                Line2 = Line2,
                Line3 = Line3,
                Suburb = Suburb,
                StateCode = StateCode,
                Postcode = Postcode,
                Type = Type,
                CountryCode = CountryCode,
                IsActive = IsActive
            };
        }
    }
}
