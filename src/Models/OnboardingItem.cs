/*
 * A bindable onboarding card with a title, summary, image URL, action label and action URL. Each
 * setter stores the value and calls FirePropertyChanged with its MemberName entry only when an
 * ordinal string comparison finds a change.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class OnboardingItem : BaseModel
    {
        private string _title;
        private string _summary;
        private string _imageUrl;
        private string _actionLabel;
        private string _actionUrl;

        public string Title
        {
            get => _title;
            set
            {
                // Ordinal comparison: changes only in case still notify, while null replacing null
                // does not.
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                FirePropertyChanged(MemberName.Title);
            }
        }
        public string Summary 
        {
            get => _summary;
            set
            {
                if (string.Equals(_summary, value, StringComparison.Ordinal))
                {
                    return;
                }

                _summary = value;
                FirePropertyChanged(MemberName.Summary);
            }
        }
        /// <summary>
        /// Stored as given; the image is neither checked nor loaded here.
        /// </summary>
        public string ImageUrl 
        {
            get => _imageUrl;
            set
            {
                if (string.Equals(_imageUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                _imageUrl = value;
                FirePropertyChanged(MemberName.ImageUrl);
            }
        }
        /// <summary>
        /// ActionLabel and ActionUrl are set separately and each notifies on its own, so updating
        /// both raises two notifications.
        /// </summary>
        public string ActionLabel
        {
            get => _actionLabel;
            set
            {
                if (string.Equals(_actionLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _actionLabel = value;
                FirePropertyChanged(MemberName.ActionLabel);
            }
        }
        public string ActionUrl 
        {
            get => _actionUrl;
            set
            {
                if (string.Equals(_actionUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                _actionUrl = value;
                FirePropertyChanged(MemberName.ActionUrl);
            }
        }
    }
}
