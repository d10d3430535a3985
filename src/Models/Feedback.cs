/*
 * Carries a feedback message's text, kind, sender name, contact and device details, with each
 * setter skipping equal values and otherwise raising a change notification through the base model.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class Feedback : BaseModel
    {
        #region Properties

        /// <summary>
        /// String fields start empty rather than null, so readers need no null check until a caller
        /// assigns null, which the setter accepts.
        /// </summary>
        string message = string.Empty;
        public string Message
        {
            get { return message; }
            set
            {
                // String == compares ordinally, so a change only in letter case still counts as a
                // change and notifies.
                if (message == value)
                    return;
                message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        FeedbackType type;
        /// <summary>
        /// With System.Text.Json this writes and reads the enum as its member name instead of its
        /// underlying number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public FeedbackType Type
        {
            get { return type; }
            set
            {
                if (type == value)
                    return;
                type = value;
                RaisePropertyChanged(nameof(Type));
            }
        }

        string name = string.Empty;
        public string Name
        {
            get { return name; }
            set
            {
                if (name == value)
                    return;
                name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }


        string contact = string.Empty;
        public string Contact
        {
            get { return contact; }
            set
            {
                if (contact == value)
                    return;
                contact = value;
                RaisePropertyChanged(nameof(Contact));
            }
        }

        string deviceInfo = string.Empty;
        public string DeviceInfo
        {
            get { return deviceInfo; }
            set
            {
                if (deviceInfo == value)
                    return;
                deviceInfo = value;
                RaisePropertyChanged(nameof(DeviceInfo));
            }
        }


        #endregion Properties
    }
}
