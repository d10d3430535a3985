using System.ComponentModel;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    /// <summary>
    /// This class translates a description based on a culture settings in the device
    /// </summary>
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private string _resourceKey;

        /// <summary>
        /// LocalizedDescriptionAttribute initializer.
        /// </summary>
        public LocalizedDescriptionAttribute(string resourceKey)
        {
            this._resourceKey = resourceKey;
        }

        /// <summary>
        /// To get the description from Resource file from fetching the appropiate culture e.g EnUs.
        /// </summary>
        /// <value>The translated description of an enum instance.</value>
        public override string Description
        {
            get
            {
                // Looked up on every read with the current UI culture, so the text follows a
                // culture change without recreating the attribute.
                string description = Resources.ResourceManager.GetString(_resourceKey);

                // A missing or blank translation shows the key itself rather than an empty label.
                return string.IsNullOrWhiteSpace(description) ? _resourceKey : description;
            }
        }
    }
}
