/*
 * Bindable model of one inbox message. Each setter stores a value only when it differs from the
 * current one and then raises change notifications through BaseModel.RaisePropertyChanged. Setters
 * also notify the computed properties built from them, so bound views refresh PersonName,
 * DateCreatedShortText and the attachment flags when their inputs change. Computed properties are
 * marked JsonIgnore, so only the stored values take part in serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class InboxMessage : BaseModel
    {
        private string _messageId;
        private string _givenName;
        private string _middleName;
        private string _surname;
        private string _subject;
        private string _typeCode;
        private DateTimeOffset _dateCreated;
        private IList<InboxMessageAttachment> _attachments;
        private bool _isRead;

        public string MessageId
        {
            get => _messageId;
            set
            {
                // The comparison is ordinal, so a change in letter case counts as a new value and
                // raises a notification.
                if (string.Equals(_messageId, value, StringComparison.Ordinal)) return;
                _messageId = value;
                RaisePropertyChanged(() => MessageId);
            }
        }

        public string GivenName
        {
            get => _givenName;
            set
            {
                if (string.Equals(_givenName, value, StringComparison.Ordinal)) return;
                _givenName = value;
                // PersonName concatenates GivenName, so it is notified along with it.
                RaisePropertyChanged(() => PersonName);
                RaisePropertyChanged(() => GivenName);
            }
        }

        public string MiddleName
        {
            get => _middleName;
            set
            {
                // MiddleName is not part of PersonName, so only its own change is raised.
                if (string.Equals(_middleName, value, StringComparison.Ordinal)) return;
                _middleName = value;
                RaisePropertyChanged(() => MiddleName);
            }
        }

        public string Surname
        {
            get => _surname;
            set
            {
                if (string.Equals(_surname, value, StringComparison.Ordinal)) return;
                _surname = value;
                // Surname also feeds PersonName.
                RaisePropertyChanged(() => PersonName);
                RaisePropertyChanged(() => Surname);
            }
        }

        public string Subject
        {
            get => _subject;
            set
            {
                if (string.Equals(_subject, value, StringComparison.Ordinal)) return;
                _subject = value;
                RaisePropertyChanged(() => Subject);
            }
        }

        public string TypeCode
        {
            get => _typeCode;
            set
            {
                if (string.Equals(_typeCode, value, StringComparison.Ordinal)) return;
                _typeCode = value;
                RaisePropertyChanged(() => TypeCode);
            }
        }

        public DateTimeOffset DateCreated
        {
            get => _dateCreated;
            set
            {
                // DateTimeOffset.Equals compares the instant, so the same moment written with a
                // different offset counts as equal and is not stored.
                if (DateTimeOffset.Equals(_dateCreated, value)) return;
                _dateCreated = value;
                RaisePropertyChanged(() => DateCreatedShortText);
                RaisePropertyChanged(() => DateCreated);
            }
        }

        public IList<InboxMessageAttachment> Attachments
        {
            get => _attachments;
            set
            {
                // For a List this compares references: assigning a new list with the same items
                // counts as a change, while editing the current list in place raises nothing.
                if (Equals(_attachments, value)) return;
                _attachments = value;
                RaisePropertyChanged(() => HasSecondaryAttachments);
                RaisePropertyChanged(() => HasAttachment);
                RaisePropertyChanged(() => Attachments);
            }
        }

        public bool IsRead
        {
            get => _isRead;
            set
            {
                if (_isRead == value) return;
                _isRead = value;
                RaisePropertyChanged(() => IsRead);
            }
        }

        [JsonIgnore]
        public string PersonName => GivenName + " " + Surname;

        [JsonIgnore]
        public string DateCreatedShortText => DateCreated.ToLocalTime().ToString("d MMM yyyy");

        [JsonIgnore]
        public bool HasSecondaryAttachments => Attachments?.Any(a => a.Type == InboxMessageAttachmentType.Secondary) == true;

        [JsonIgnore]
        public bool HasAttachment => (Attachments?.Any() == true);
    }
}
