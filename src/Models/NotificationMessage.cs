/*
 * A bindable notification holding display text, colours, an icon, two optional actions each with a
 * label and URL, nullable interaction flags and a feedback prompt. Each setter keeps a backing
 * field and calls FirePropertyChanged with its MemberName entry only when the value actually
 * changes, so assigning an identical value raises nothing. Strings compare ordinally, and the
 * nullable flags use lifted equality, where null equals only null. No property is computed from
 * another, so each notification concerns only the property that was set.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class NotificationMessage : BaseModel
    {
        /// <summary>
        /// Backing fields, each read and written only through its matching property below.
        /// </summary>
        private string _notificationId;
        private string _title;
        private string _text;
        private string _colour;
        private string _textColor;
        private string _icon;
        private string _primaryActionLabel;
        private string _primaryActionUrl;
        private string _secondaryActionLabel;
        private string _secondaryActionUrl;
        /// <summary>
        /// These nullable flags start as null, which is distinct from false, until a value is
        /// assigned.
        /// </summary>
        private bool? _dismissed;
        private bool? _read;
        private bool? _reaction;
        private bool? _primaryAction;
        private bool? _secondaryAction;
        /// <summary>
        /// A plain bool, so unlike the nullable flags above it starts false.
        /// </summary>
        private bool _feedbackEnabled;
        private string _feedbackDescription;
        private string _positiveFeedbackLabel;
        private string _negativeFeedbackLabel;

        public string NotificationId 
        {
            get => _notificationId;
            set
            {
                // Ordinal comparison: a change in case alone counts as a change and notifies.
                if (string.Equals(_notificationId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _notificationId = value;
                FirePropertyChanged(MemberName.NotificationId);
            }
        }
        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                FirePropertyChanged(MemberName.Title);
            }
        }
        public string Text 
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value, StringComparison.Ordinal))
                {
                    return;
                }

                _text = value;
                FirePropertyChanged(MemberName.Text);
            }
        }
        public string Color
        {
            // Backed by _colour, while the property and its MemberName entry use the Color
            // spelling.
            get => _colour;
            set
            {
                if (string.Equals(_colour, value, StringComparison.Ordinal))
                {
                    return;
                }

                _colour = value;
                FirePropertyChanged(MemberName.Color);
            }
        }
        public string TextColor
        {
            get => _textColor;
            set
            {
                if (string.Equals(_textColor, value, StringComparison.Ordinal))
                {
                    return;
                }

                _textColor = value;
                FirePropertyChanged(MemberName.TextColor);
            }
        }
        public string Icon 
        {
            get => _icon;
            set
            {
                if (string.Equals(_icon, value, StringComparison.Ordinal))
                {
                    return;
                }

                _icon = value;
                FirePropertyChanged(MemberName.Icon);
            }
        }
        public string PrimaryActionLabel
        {
            get => _primaryActionLabel;
            set
            {
                if (string.Equals(_primaryActionLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _primaryActionLabel = value;
                FirePropertyChanged(MemberName.PrimaryActionLabel);
            }
        }
        /// <summary>
        /// Stored exactly as given; this class does not check that the value is a well-formed URL.
        /// </summary>
        public string PrimaryActionUrl 
        {
            get => _primaryActionUrl;
            set
            {
                if (string.Equals(_primaryActionUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                _primaryActionUrl = value;
                FirePropertyChanged(MemberName.PrimaryActionUrl);
            }
        }
        public string SecondaryActionLabel
        {
            get => _secondaryActionLabel;
            set
            {
                if (string.Equals(_secondaryActionLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _secondaryActionLabel = value;
                FirePropertyChanged(MemberName.SecondaryActionLabel);
            }
        }
        public string SecondaryActionUrl 
        {
            get => _secondaryActionUrl;
            set
            {
                if (string.Equals(_secondaryActionUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                _secondaryActionUrl = value;
                FirePropertyChanged(MemberName.SecondaryActionUrl);
            }
        }
        public bool? Dismissed 
        {
            get => _dismissed;
            set
            {
                // Lifted equality: null to false or false to null counts as a change and notifies,
                // while null to null returns early.
                if (_dismissed == value)
                {
                    return;
                }

                _dismissed = value;
                FirePropertyChanged(MemberName.Dismissed);
            }
        }
        public bool? Read 
        {
            get => _read;
            set
            {
                if (_read == value)
                {
                    return;
                }

                _read = value;
                FirePropertyChanged(MemberName.Read);
            }
        }
        /// <summary>
        /// Like the other nullable flags, null, true and false are three distinct values, and each
        /// change between them notifies.
        /// </summary>
        public bool? Reaction 
        {
            get => _reaction;
            set
            {
                if (_reaction == value)
                {
                    return;
                }

                _reaction = value;
                FirePropertyChanged(MemberName.Reaction);
            }
        }
        public bool? PrimaryAction 
        {
            get => _primaryAction;
            set
            {
                if (_primaryAction == value)
                {
                    return;
                }

                _primaryAction = value;
                FirePropertyChanged(MemberName.PrimaryAction);
            }
        }
        public bool? SecondaryAction  
        { 
            get => _secondaryAction;
            set
            {
                if (_secondaryAction == value)
                {
                    return;
                }

                _secondaryAction = value;
                FirePropertyChanged(MemberName.SecondaryAction);
            }
        }

        public bool FeedbackEnabled
        { 
            get => _feedbackEnabled; 
            set
            {
                // Non-nullable comparison: only a real true/false flip notifies.
                if (_feedbackEnabled == value)
                {
                    return;
                }

                _feedbackEnabled = value;
                FirePropertyChanged(MemberName.FeedbackEnabled);
            }
        }

        public string FeedbackDescription
        { 
            get => _feedbackDescription; 
            set
            {
                if (string.Equals(_feedbackDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                _feedbackDescription = value;
                FirePropertyChanged(MemberName.FeedbackDescription);
            }
        }

        /// <summary>
        /// The positive and negative labels are set separately and each notifies on its own, so
        /// setting both fires two notifications.
        /// </summary>
        public string PositiveFeedbackLabel
        { 
            get => _positiveFeedbackLabel; 
            set
            {
                if (string.Equals(_positiveFeedbackLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _positiveFeedbackLabel = value;
                FirePropertyChanged(MemberName.PositiveFeedbackLabel);
            }
        }

        public string NegativeFeedbackLabel 
        { 
            get => _negativeFeedbackLabel; 
            set
            {
                if (string.Equals(_negativeFeedbackLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _negativeFeedbackLabel = value;
                FirePropertyChanged(MemberName.NegativeFeedbackLabel);
            }
        }
    }
}
