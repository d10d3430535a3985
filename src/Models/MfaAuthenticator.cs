/*
 * Describes one MFA authenticator. MaskedName is left out of JSON and shortens the name for the
 * SMS channel while passing it through unchanged otherwise.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class MfaAuthenticator
    {
        public string Id { get; set;}
        public string AuthenticatorType { get; set;}
        public string OobChannel { get; set;}
        public string Name { get; set;}
        [JsonIgnore]
        public string MaskedName
        {
            get
            {
                // The channel match ignores case, so "SMS" and "sms" both shorten the name, and a
                // null OobChannel takes the else branch.
                if (OobChannel != null && OobChannel.Equals("sms", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only display the last 3 digits if the OobChannel is set to SMS
                    return Name?.Substring(Name.Length-3,3);
                }
                else
                {
                    // Non-SMS channels show the full Name, which may be null.
                    return Name;
                }
            }
        }
    }
}
