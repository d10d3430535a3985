using System.Linq;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    /// <summary>
    /// Control flow of Authentication 
    /// </summary>
    public class AuthenticationConfiguration
    {
        /// <summary>
        /// Toggles the Sign In and Reset Password pages from using Username or Email
        /// </summary>
        public bool UseEmailForUsername { get; set; }

        /// <summary>
        /// Toggles whether email is used for validation in the Register and Reset Password flows
        /// </summary>
        public bool UseEmailForRegisterAndResetPasswordValidation { get; set; }

        /// <summary>
        /// Toggles whether to skip the modal screen that allows users to choose between MFA communication methods
        /// </summary>
        public bool Skip2FASelectionScreen { get; set; }

        /// <summary>
        /// Controls the Register flow to look for masked email and phone
        /// </summary>
        public bool RegisterShowsMaskedCommunications { get; set; }

        /// <summary>
        /// Controls the Reset Password flow to look for masked email and phone
        /// </summary>
        public bool ResetPasswordShowsMaskedCommunications { get; set; }

        /// <summary>
        /// Controls whether users can register / or be asked to enter their mobile phone number
        /// </summary>
        public bool IsMobileNumberRequired { get; set; }

        /// <summary>
        /// Determined whether local sign in errors are used, or raw ones from the API
        /// </summary>
        public bool UseSignInErrorMessagesFromApi { get; set; }

        /// <summary>
        /// Gets or sets the regular expression used for password validation.
        /// </summary>
        public string PasswordRegex { get; set; }

        /// <summary>
        /// Gets or sets if the password will be stored securely rather than the refresh token.
        /// </summary>
        public bool SecurelyStorePasswordInsteadOfRefreshToken { get; set; }

        /// <summary>
        /// Gets or sets if PreAuth web view should be used or not.
        /// </summary>
        public bool UsePreAuthWebView { get; set; }

        /// <summary>
        /// Gets or sets if the new MFA register and reset password flows should be used or not.
        /// </summary>
        public bool UsesNewMfaRegisterAndResetPasswordFlows { get; set; }

        /// <summary>
        /// Gets or sets if the rememberMeToken will be saved by default without asking the member first.
        /// </summary>
        public bool MfaRememberMeTokenSavedByDefault { get; set; }
    }

}
