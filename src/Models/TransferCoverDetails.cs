/*
 * Holds the details for a cover transfer for data binding: the person, address, phone, email,
 * previous cover type and cover start date. Each setter returns early when the value is unchanged,
 * so only real changes raise a change event. Email and CoverType also notify their OrEmpty
 * partners, which show Resources.EmptyIndicator in place of a blank value. Address starts as a new
 * instance rather than null.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class TransferCoverDetails : BaseModel
    {
        Person _person;
        public Person Person
        {
            get { return _person; }
            set
            {
                // object.Equals is used, so assigning the same instance raises no notice.
                if (Equals(_person, value))
                    return;

                _person = value;
                NotifyPropertyChanged(nameof(Person));
            }
        }

        /// <summary>
        /// Starts out non-null, so bindings to its members work before anything is assigned.
        /// </summary>
        Address _address = new Address();
        public Address Address
        {
            get => _address;
            set
            {
                if (Equals(_address, value))
                    return;

                _address = value;
                NotifyPropertyChanged(nameof(Address));
            }
        }

        string _phoneNumber;
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                if (string.Equals(_phoneNumber, value, StringComparison.Ordinal))
                    return;

                _phoneNumber = value;
                NotifyPropertyChanged(nameof(PhoneNumber));
            }
        }

        string _email;
        public string Email
        {
            get { return _email; }
            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal))
                    return;

                _email = value;
                // EmailOrEmpty is built from Email, so it is notified first to keep the display
                // text in step.
                NotifyPropertyChanged(nameof(EmailOrEmpty));
                NotifyPropertyChanged(nameof(Email));
            }
        }

        /// <summary>
        /// A null, empty or whitespace email shows the empty-indicator resource. For example, "  "
        /// shows the indicator and not the spaces.
        /// </summary>
        public string EmailOrEmpty => string.IsNullOrWhiteSpace(Email) ? Resources.EmptyIndicator : Email;

        string _coverType;
        public string CoverType
        {
            get => _coverType;
            set
            {
                if (string.Equals(_coverType, value, StringComparison.Ordinal))
                    return;

                _coverType = value;
                // CoverTypeOrEmpty is built from CoverType, so it is notified too.
                NotifyPropertyChanged(nameof(CoverTypeOrEmpty));
                NotifyPropertyChanged(nameof(CoverType));
            }
        }

        public string CoverTypeOrEmpty => string.IsNullOrWhiteSpace(CoverType) ? Resources.EmptyIndicator : CoverType;

        DateTime? _coverStartDate;
        public DateTime? CoverStartDate
        {
            get { return _coverStartDate; }
            set
            {
                // object.Equals on the boxed nullables treats two nulls as equal and compares
                // dates by value.
                if (Equals(_coverStartDate, value))
                    return;

                _coverStartDate = value;
                NotifyPropertyChanged(nameof(CoverStartDate));
            }
        }
    }
}
