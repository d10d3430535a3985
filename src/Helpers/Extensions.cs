using System;
using System.ComponentModel;
using System.Linq;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    /// <summary>
    /// This class extends enums in the application. 
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// To get the description of an enum instance in the application. 
        /// </summary>
        /// <param name="value">The given enum object.</param>
        /// <returns>The description if exists. Otherwise the enum name.</returns>
        public static string GetDescription(this Enum value)
        {
            // Works only for a value that names one member; for combined flags or an undefined
            // number GetField returns null and this line throws.
            var attributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];

            if (attributes != null && attributes.Any())
            {
                // LocalizedDescriptionAttribute derives from DescriptionAttribute, so it is found
                // here too and supplies the translated text.
                return attributes.First().Description;
            }

            return value.ToString();
        }
    }
}
