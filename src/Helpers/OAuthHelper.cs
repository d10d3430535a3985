/*
 * Builds the OpenID Connect authorization request URL for the code flow by appending each
 * non-blank argument to the endpoint as a URL-encoded query parameter. The fixed response_type and
 * grant_type values are always added, and the text is parsed into an absolute Uri, or null when
 * parsing fails.
 */
using System;
using System.Text;
using System.Web;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    public static class OAuthHelper
    {
        /// <summary>
        /// https://openid.net/specs/openid-connect-core-1_0.html#AuthorizationEndpoint
        /// </summary>
        public static Uri CreateAuthorizeUri(string authorizeEndpoint, string redirectUri, string clientId, string clientSecret, string scope, string display)
        {
            var authUri = new StringBuilder(authorizeEndpoint);
            authUri.Append("?");

            if (!string.IsNullOrWhiteSpace(redirectUri))
            {
                // redirect_uri has no leading ampersand because it follows the question mark
                // directly; every later parameter begins with one.
                authUri.Append("redirect_uri=");
                authUri.Append(HttpUtility.UrlEncode(redirectUri));
            }

            if (!string.IsNullOrWhiteSpace(clientId))
            {
                authUri.Append("&client_id=");
                authUri.Append(HttpUtility.UrlEncode(clientId));
            }

            // The client secret is not put in the URL: the browser shows, keeps and logs it.

            authUri.Append("&response_type=");
            authUri.Append("code");

            authUri.Append("&grant_type=");
            authUri.Append("authorization_code");

            if (!string.IsNullOrWhiteSpace(scope))
            {
                authUri.Append("&scope=");
                authUri.Append(HttpUtility.UrlEncode(scope));
            }

            if (!string.IsNullOrWhiteSpace(display))
            {
                authUri.Append("&display=");
                authUri.Append(HttpUtility.UrlEncode(display));
            }

            // An endpoint without a scheme, such as a relative path or a blank string, does not
            // form an absolute URI, so callers get null rather than an exception.
            if (Uri.TryCreate(authUri.ToString(), UriKind.Absolute, out Uri authorizeUri))
            {
                return authorizeUri;
            }

            return null;
        }
    }
}
