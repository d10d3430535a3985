/*
 * Bindable clinical category with a code, a name, a cover status and a description, plus two flags
 * that exist only for the screen. Each setter returns early on an unchanged value, then stores it
 * and announces only its own property, so a list bound to these items redraws just the field that
 * changed.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class ClinicalCategory : BaseModel
    {
        /// <summary>
        /// Code.
        /// </summary>
        private string _code;
        public string Code
        {
            get => _code;
            set
            {
                // Ordinal comparison, so a code that differs only in case counts as a change and
                // is announced.
                if (string.Equals(_code, value, System.StringComparison.Ordinal))
                    return;

                _code = value;
                RaisePropertyChanged(() => Code);
            }
        }

        /// <summary>
        /// Name.
        /// </summary>
        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, System.StringComparison.Ordinal))
                    return;

                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// Cover status of the clinical category.
        /// </summary>
        private ClinicalCategoryCoverStatus _coverStatus;
        /// <summary>
        /// Read and written in JSON as the enum member's name, not its number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ClinicalCategoryCoverStatus CoverStatus
        {
            get => _coverStatus;
            set
            {
                // Enum values compare directly, so setting the same status again raises nothing.
                if (_coverStatus == value)
                    return;

                _coverStatus = value;
                RaisePropertyChanged(() => CoverStatus);
            }
        }

        /// <summary>
        /// Description.
        /// </summary>
        private string _description;
        public string Description
        {
            get => _description;
            set
            {
                // The text is stored as given; whether it shows in full depends on
                // DescriptionExpanded, not on this text.
                if (string.Equals(_description, value, System.StringComparison.Ordinal))
                    return;

                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        /// <summary>
        /// Indicate whether the description need to be expanded
        /// </summary>
        private bool _descriptionExpanded;
        /// <summary>
        /// Left out of JSON, so every deserialized category starts collapsed (false) and the flag
        /// is never sent back.
        /// </summary>
        [JsonIgnore]
        public bool DescriptionExpanded
        {
            get => _descriptionExpanded;
            set
            {
                if (_descriptionExpanded == value)
                    return;

                _descriptionExpanded = value;
                RaisePropertyChanged(() => DescriptionExpanded);
            }
        }

        /// <summary>
        /// Indicate whether there is callback link
        /// </summary>
        private bool _hasCallback;
        /// <summary>
        /// Also left out of JSON: it starts false, and only code in the app can set it.
        /// </summary>
        [JsonIgnore]
        public bool HasCallback
        {
            get => _hasCallback;
            set
            {
                if (_hasCallback == value)
                    return;

                _hasCallback = value;
                RaisePropertyChanged(() => HasCallback);
            }
        }
    }
}
