/*
 * Token reply that maps the snake-case JSON fields access_token and refresh_token onto Pascal-case
 * properties.
 */
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models.OAuth
{
    public class OAuthTokenResponse
    {
        [JsonPropertyName("access_token")]
        public string AccessToken { get; set; }

        [JsonPropertyName("refresh_token")]
        public string RefreshToken { get; set; }
    }
}
