/*
 * Holds one person on a rebate declaration for data binding. Each setter does nothing when the
 * value is unchanged, so no change event is raised. A real change raises a notice for the property
 * itself and for any display property built from it: Name from GivenName and Surname,
 * DateOfBirthString from DateOfBirth, and IsDependantString from IsDependant. The error-text,
 * Number and PersonDetails properties are left out of JSON and serve the screen only.
 */
using System;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class RebateDeclarationPerson : BaseModel
    {
        string _givenName;
        public string GivenName
        {
            get { return _givenName; }
            set
            {
                // The comparison is ordinal and case-sensitive. A change from "jo" to "Jo" still
                // counts as a change and notifies.
                if (string.Equals(_givenName, value, StringComparison.Ordinal))
                    return;

                _givenName = value;
                // Name is built from GivenName, so its notice must go out too, or bound views
                // would show the old full name.
                NotifyPropertyChanged(nameof(Name));
                NotifyPropertyChanged(nameof(GivenName));
            }
        }

        string _surname;
        public string Surname
        {
            get { return _surname; }
            set
            {
                if (string.Equals(_surname, value, StringComparison.Ordinal))
                    return;

                _surname = value;
                NotifyPropertyChanged(nameof(Name));
                NotifyPropertyChanged(nameof(Surname));
            }
        }

        string _gender;
        public string Gender
        {
            get { return _gender; }
            set
            {
                if(string.Equals(_gender, value, StringComparison.Ordinal))
                    return;

                _gender = value;
                NotifyPropertyChanged(nameof(Gender));
            }
        }

        DateTime? _dateOfBirth;
        public DateTime? DateOfBirth
        {
            get { return _dateOfBirth; }
            set
            {
                // Lifted nullable equality: two nulls are equal, and null differs from any date.
                if (_dateOfBirth == value)
                    return;

                _dateOfBirth = value;
                // DateOfBirthString is formatted from this value, so it is notified along with it.
                NotifyPropertyChanged(nameof(DateOfBirthString));
                NotifyPropertyChanged(nameof(DateOfBirth));
            }
        }

        bool _isDependant;
        public bool IsDependant
        {
            get { return _isDependant; }
            set
            {
                if (_isDependant == value)
                    return;

                _isDependant = value;
                // IsDependantString is built from this flag and is notified so its Yes or No label
                // updates.
                NotifyPropertyChanged(nameof(IsDependantString));
                NotifyPropertyChanged(nameof(IsDependant));
            }
        }

        [JsonIgnore]
        public string Name => GivenName + " " + Surname;

        string _givenNameErrorText;
        [JsonIgnore]
        public string GivenNameErrorText
        {
            get { return _givenNameErrorText; }
            set
            {
                if(string.Equals(_givenNameErrorText, value, StringComparison.Ordinal))
                    return;

                _givenNameErrorText = value;
                NotifyPropertyChanged(nameof(GivenNameErrorText));
            }
        }

        string _surnameErrorText;
        [JsonIgnore]
        public string SurnameErrorText
        {
            get { return _surnameErrorText; }
            set
            {
                if(string.Equals(_surnameErrorText, value, StringComparison.Ordinal))
                    return;

                _surnameErrorText = value;
                NotifyPropertyChanged(nameof(SurnameErrorText));
            }
        }

        string _genderErrorText;
        [JsonIgnore]
        public string GenderErrorText
        {
            get { return _genderErrorText; }
            set
            {
                if(string.Equals(_genderErrorText, value, StringComparison.Ordinal))
                    return;

                _genderErrorText = value;
                NotifyPropertyChanged(nameof(GenderErrorText));
            }
        }

        string _dateOfBirthErrorText;
        [JsonIgnore]
        public string DateOfBirthErrorText
        {
            get { return _dateOfBirthErrorText; }
            set
            {
                if(string.Equals(_dateOfBirthErrorText, value, StringComparison.Ordinal))
                    return;

                _dateOfBirthErrorText = value;
                NotifyPropertyChanged(nameof(DateOfBirthErrorText));
            }
        }

        int _number;
        [JsonIgnore]
        public int Number
        {
            get { return _number; }
            set
            {
                if(_number == value)
                    return;

                _number = value;
                NotifyPropertyChanged(nameof(Number));
            }
        }

        [JsonIgnore]
        public string IsDependantString => IsDependant ? Resources.Yes : Resources.No;

        RebateDeclarationPerson _personDetails;
        [JsonIgnore]
        public RebateDeclarationPerson PersonDetails
        {
            get { return _personDetails; }
            set
            {
                // Uses object.Equals, so the same instance, or an equal one per the type's Equals,
                // causes no notice.
                if (Equals(_personDetails, value))
                    return;

                _personDetails = value;
                NotifyPropertyChanged(nameof(PersonDetails));
            }
        }

        /// <summary>
        /// Null when DateOfBirth is null, otherwise formatted with the resource date pattern. It
        /// has no JsonIgnore, unlike Name.
        /// </summary>
        public string DateOfBirthString => DateOfBirth?.ToString(Resources.DateOfBirthEntryFormat);

        public RebateDeclarationPerson() { }
    }
}
