/*
 * Bindable member email whose defaults describe a personal, active address, consenting to email,
 * in HTML format. Each setter skips an unchanged value, and setting Email also announces the
 * display-only EmailOrEmptyIndicator.
 */
using System;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class EmailAddress : BaseModel
    {
        /// <summary>
        /// Type.
        /// </summary>
        private string _type = "Personal";
        /// <summary>
        /// Starts as "Personal", and keeps that value when JSON leaves the field out.
        /// </summary>
        public string Type
        {
            get => _type;
            set
            {
                if (string.Equals(_type, value, StringComparison.Ordinal))
                    return;

                _type = value;
                RaisePropertyChanged(() => Type);
            }
        }

        /// <summary>
        /// Valid Email address flag where 1 = email address is valid and 0 = email address is invalid
        /// </summary>
        private bool _isActive = true;
        /// <summary>
        /// Starts true, so a new record counts as valid until it is set otherwise.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value)
                    return;

                _isActive = value;
                RaisePropertyChanged(() => IsActive);
            }
        }

        /// <summary>
        /// Starts true, so a record built without consent data reads as consenting.
        /// </summary>
        private bool _isConsentToEmail = true;
        /// <summary>
        /// Indicates if the Member has agreed to receive their correspondence by email.
        /// </summary>
        public bool IsConsentToEmail
        {
            get => _isConsentToEmail;
            set
            {
                if (_isConsentToEmail == value)
                    return;

                _isConsentToEmail = value;
                RaisePropertyChanged(() => IsConsentToEmail);
            }
        }

        /// <summary>
        /// Email address format.
        /// One of the following types:
        /// - Html
        /// - PlainText
        /// </summary>
        private string _preferredFormat = "Html";
        /// <summary>
        /// Free text: values other than Html and PlainText are not rejected here.
        /// </summary>
        public string PreferredFormat
        {
            get => _preferredFormat;
            set
            {
                if (string.Equals(_preferredFormat, value, StringComparison.Ordinal))
                    return;

                _preferredFormat = value;
                RaisePropertyChanged(() => PreferredFormat);
            }
        }

        private string _email;
        /// <summary>
        /// Email Address.
        /// </summary>
        public string Email
        {
            get => _email;
            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal))
                    return;

                _email = value;
                // Both properties read the same field, which is already updated, so listeners of
                // either one see the new address.
                RaisePropertyChanged(() => EmailOrEmptyIndicator);
                RaisePropertyChanged(() => Email);
            }
        }

        [JsonIgnore]
        public string EmailOrEmptyIndicator
        {
            // Whitespace-only counts as blank: " " shows "-", while Email itself keeps the spaces;
            // this property is left out of JSON.
            get => !string.IsNullOrWhiteSpace(Email) ? Email : "-";
        }
    }
}
