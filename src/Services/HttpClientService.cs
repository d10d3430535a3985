/*
 * Builds three HttpClients against the fund's base API address: a plain one, one that fills in the
 * signed-in access token, and one that reports redirects instead of following them. ResetFund
 * rebuilds all three from IUserSettings.IsSecondaryFund, and the getters return whichever
 * instances were built last.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;

namespace Fusion.MobileHealthFund.Core.Services
{
    public class HttpClientService : IHttpClientService
    {
        private readonly IUserSettings _userSettings;
        /// <summary>
        /// ResetFund replaces these rather than changing them, so a client taken before a fund
        /// switch keeps the old base address.
        /// </summary>
        private HttpClient _unauthenticatedHttpClient;
        private HttpClient _authenticatedHttpClient;
        private HttpClient _paymentHttpClient;

        public HttpClientService(IUserSettings userSettings)
        {
            _userSettings = userSettings;
            // Building the clients here means the getters never return null.
            ResetFund();
        }

        public HttpClient GetUnauthenticatedHttpClient() => _unauthenticatedHttpClient;

        public HttpClient GetAuthenticatedHttpClient() => _authenticatedHttpClient;

        public HttpClient GetPaymentHttpClient() => _paymentHttpClient;

        public void ResetFund()
        {
            var baseApiUrl = _userSettings.IsSecondaryFund ? FundConfiguration.SecondaryBaseApiUrl : FundConfiguration.BaseApiUrl;
            // Refit appends each route ("/Token") to the base address's path, so "/api/v1" is
            // kept; a trailing '/' is dropped so the base reads the same from either setting.
            var baseAddress = new Uri(baseApiUrl.TrimEnd('/'));

            _unauthenticatedHttpClient = new HttpClient { BaseAddress = baseAddress };
            // Requests pass through AccessTokenHandler first, which then hands them to a plain
            // HttpClientHandler to send.
            _authenticatedHttpClient = new HttpClient(new AccessTokenHandler(_userSettings) { InnerHandler = new HttpClientHandler() })
            {
                BaseAddress = baseAddress
            };
            _paymentHttpClient = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
            {
                BaseAddress = baseAddress
            };
        }

        /// <summary>
        /// Turns the bare "Authorization: Bearer" header of IAuthenticatedHealthFundApi into
        /// "Bearer {access token}", using the token DataService stored at sign-in.
        /// </summary>
        class AccessTokenHandler : DelegatingHandler
        {
            private readonly IUserSettings _userSettings;

            public AccessTokenHandler(IUserSettings userSettings)
            {
                _userSettings = userSettings;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var authorization = request.Headers.Authorization;
                // Only a Bearer header with no value is filled in. A header that already carries a
                // token, uses another scheme, or is absent passes through unchanged.
                if (authorization != null
                    && string.Equals(authorization.Scheme, "Bearer", StringComparison.OrdinalIgnoreCase)
                    && string.IsNullOrWhiteSpace(authorization.Parameter))
                {
                    var accessToken = await _userSettings.GetAccessToken();
                    // With no token stored, the header is removed, so the request goes out with no
                    // Authorization header rather than as a bare "Bearer".
                    request.Headers.Authorization = string.IsNullOrWhiteSpace(accessToken)
                        ? null
                        : new AuthenticationHeaderValue("Bearer", accessToken);
                }

                return await base.SendAsync(request, cancellationToken);
            }
        }
    }
}
