/*
 * Groups in one object a username, an MFA token and OobCode, four strings describing a chosen
 * authenticator, navigation parameters, an authentication type and a list of available
 * authenticators.
 */
using System.Collections.Generic;
using Plugin.Fingerprint.Abstractions;
using Fusion.MobileHealthFund.Core.Models;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class MfaHelper
    {
        public string Username { get; set; }

        public string MfaToken { get; set; }

        public string OobCode { get; set; }

        /// <summary>
        /// These four strings match the Id, AuthenticatorType, OobChannel and Name of
        /// MfaAuthenticator as separate values instead of holding an MfaAuthenticator object.
        /// </summary>
        public string MfaAuthenticator_Id { get; set;}

        public string MfaAuthenticator_AuthenticatorType { get; set;}

        public string MfaAuthenticator_OobChannel { get; set;}

        public string MfaAuthenticator_Name { get; set;}

        public ViewModelNavigationParameters ViewModelNavigationParameters { get; set; }

        public AuthenticationType AuthenticationType { get; set; }

        public IList<MfaAuthenticator> AvailableMfaAuthenticators { get; set; }

    }
}
