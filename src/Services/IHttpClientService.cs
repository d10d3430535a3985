using System.Net.Http;

namespace Fusion.MobileHealthFund.Core.Services
{
    /// <summary>
    /// The HttpClients the Refit APIs and the payment provider calls go through.
    /// </summary>
    public interface IHttpClientService
    {
        HttpClient GetUnauthenticatedHttpClient();

        /// <summary>
        /// Supplies the signed-in access token for the bare "Authorization: Bearer" header.
        /// </summary>
        HttpClient GetAuthenticatedHttpClient();

        /// <summary>
        /// Does not follow redirects, so the caller sees each 302 from the payment provider.
        /// </summary>
        HttpClient GetPaymentHttpClient();

        /// <summary>
        /// Rebuilds the clients against the primary or secondary fund, per IUserSettings.IsSecondaryFund.
        /// </summary>
        void ResetFund();
    }
}
