/*
 * A contact channel for a member, with a display label for its method and an opacity that dims the
 * channel when it is disabled.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class Communication
    {
        public string Contact { get; set; }

        public string MaskContact { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public CommunicationMethod Method { get; set; }

        public string MethodType
        {
            get
            {
                // Any method other than Email and Sms gets an empty label.
                switch (Method)
                {
                    case CommunicationMethod.Email: return "Email";
                    case CommunicationMethod.Sms: return "SMS";
                    default: return "";
                }
            }
        }

        public bool Enabled { get; set; }

        /// <summary>
        /// Enabled channels draw fully opaque, and disabled ones draw at 0.3 so they look dimmed.
        /// </summary>
        public double Opacity => Enabled ? 1d : 0.3;
    }
}
