using System;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    /// <summary>
    /// The sign-in state of the app. It starts from the access token kept from an earlier session
    /// and counts as signed out once the token has expired.
    /// </summary>
    public class AuthenticationHelper : IAuthenticationHelper
    {
        private readonly IUserSettings _userSettings;
        private bool _isAuthenticated;

        public AuthenticationHelper(IUserSettings userSettings)
        {
            _userSettings = userSettings;
            _isAuthenticated = !string.IsNullOrEmpty(userSettings.GetAccessToken().GetAwaiter().GetResult());
        }

        public bool IsAuthenticated
        {
            get => _isAuthenticated && _userSettings.TokenExpires > DateTimeOffset.UtcNow;
            set => _isAuthenticated = value;
        }

        public event EventHandler AuthenticatedChanged;

        public void InvokeAuthenticatedChanged()
        {
            AuthenticatedChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
