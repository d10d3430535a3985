/*
 * Exercises the IDataService resolved from the app's container: cached reads, token refresh,
 * requests after ResetFund, and retries on failed responses. Setup prepares the app with a
 * ConsoleHost and an ApiStandIn, and can register its own IHttpClientService before the service is
 * resolved. Request counts come from the ApiStandIn, keyed by method and path, or from the
 * Answering handler, which answers every call itself.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;
using Fusion.MobileHealthFund.Host;
using MvvmCross;
using Refit;
using Xunit;

namespace Fusion.MobileHealthFund.Tests
{
    [Collection("app")]
    public class DataServiceTests
    {
        readonly ApiStandIn _api;

        public DataServiceTests(ApiStandIn api) => _api = api;

        static IDataService Setup(ApiStandIn api, IHttpClientService clients = null)
        {
            TestPhone.Setup(new ConsoleHost(), api);
            // Registering after TestPhone.Setup and before Resolve makes clients the latest
            // IHttpClientService registration when IDataService is resolved.
            if (clients != null)
            {
                Mvx.IoCProvider.RegisterSingleton(clients);
            }
            return Mvx.IoCProvider.Resolve<IDataService>();
        }

        [Fact]
        public async Task SignInThenReadsComeFromTheCaches_ClearUserCacheKeepsTheSystemCache()
        {
            // Its own stand-in: the counts must not see a request that an earlier test's phone still makes.
            using var api = new ApiStandIn();
            var data = Setup(api);
            await data.SignIn("10000001", "Family#2024", CancellationToken.None);
            // Counts taken after sign-in are the baseline, and every later assertion is relative
            // to them.
            var membership = api.Requests("GET /api/v1/Membership");
            var settings = api.Requests("GET /api/v1/Settings");

            Assert.Equal(10000001, (await data.GetMembership(CancellationToken.None)).MembershipId);
            await data.GetFundSettings(CancellationToken.None);
            await data.GetFundSettings(CancellationToken.None);
            // Membership stays at its baseline because sign-in already read it, and settings rises
            // by exactly one because the second read comes from cache.
            Assert.Equal(membership, api.Requests("GET /api/v1/Membership"));
            Assert.Equal(settings + 1, api.Requests("GET /api/v1/Settings"));

            // After ClearUserCache, membership reaches baseline + 1 while settings stays at
            // baseline + 1, which shows settings sit in the system cache.
            data.ClearUserCache();
            await data.GetMembership(CancellationToken.None);
            await data.GetFundSettings(CancellationToken.None);
            Assert.Equal(membership + 1, api.Requests("GET /api/v1/Membership"));
            Assert.Equal(settings + 1, api.Requests("GET /api/v1/Settings"));

            data.ClearSystemCache();
            await data.GetFundSettings(CancellationToken.None);
            // Only ClearSystemCache makes settings reach baseline + 2.
            Assert.Equal(settings + 2, api.Requests("GET /api/v1/Settings"));
        }

        [Fact]
        public async Task RevokedAccessTokenIsRefreshedOn401()
        {
            var data = Setup(_api);
            await data.SignIn("10000001", "Family#2024", CancellationToken.None);
            // Signing out and clearing the user cache send the next GetMembership to the server
            // with a token that no longer works, and exactly one token request must follow.
            await data.SignOut(CancellationToken.None);
            data.ClearUserCache();
            var tokens = _api.Requests("POST /api/v1/Token");

            Assert.Equal(10000001, (await data.GetMembership(CancellationToken.None)).MembershipId);
            Assert.Equal(tokens + 1, _api.Requests("POST /api/v1/Token"));
        }

        [Fact]
        public async Task AfterAFundResetRequestsAreWrittenAsBefore()
        {
            var data = Setup(_api);
            // ResetFund runs before sign-in, and a positive weekly amount shows requests still
            // succeed afterwards.
            data.ResetFund();
            await data.SignIn("10000001", "Family#2024", CancellationToken.None);
            var weekly = await data.CalculateContributionAmount(new ContributionAmountRequest { Frequency = ContributionFrequency.Weekly }, CancellationToken.None);
            Assert.True(weekly.Amount > 0);
        }

        [Fact]
        public async Task ServerErrorsAreRetriedTwice_OtherErrorsAreNot()
        {
            var server = new Answering(HttpStatusCode.ServiceUnavailable);
            var data = Setup(_api, server);
            await Assert.ThrowsAsync<ApiException>(() => data.GetFundSettings(CancellationToken.None));
            // 503 gives one request plus two retries, so 3 in all, while 404 below is sent once;
            // Requests is reset to 0 so the second count starts fresh.
            Assert.Equal(3, server.Requests);

            server.Status = HttpStatusCode.NotFound;
            server.Requests = 0;
            await Assert.ThrowsAsync<ApiException>(() => data.GetAlerts(CancellationToken.None));
            Assert.Equal(1, server.Requests);
        }

        /// <summary>A server that answers every request with one status.</summary>
        class Answering : HttpMessageHandler, IHttpClientService
        {
            /// <summary>
            /// Status is read on each request, so the test can change it between calls.
            /// </summary>
            public HttpStatusCode Status;
            public int Requests;

            public Answering(HttpStatusCode status) => Status = status;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Interlocked keeps the count exact if requests come from more than one thread.
                Interlocked.Increment(ref Requests);
                return Task.FromResult(new HttpResponseMessage(Status) { RequestMessage = request });
            }

            /// <summary>
            /// Passing false keeps the handler alive when a client is disposed, so every client
            /// shares one handler and one count; the loopback address is never contacted because
            /// SendAsync answers directly.
            /// </summary>
            HttpClient Client() => new HttpClient(this, false) { BaseAddress = new Uri("http://127.0.0.1/api/v1") };

            public HttpClient GetUnauthenticatedHttpClient() => Client();

            public HttpClient GetAuthenticatedHttpClient() => Client();

            public HttpClient GetPaymentHttpClient() => Client();

            public void ResetFund()
            {
            }
        }
    }
}
