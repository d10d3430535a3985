/*
 * Wraps two Refit REST clients, one unauthenticated and one authenticated, behind one service that
 * callers use for sign-in, membership, claims, inbox, payments, rebates and cover changes. Most
 * reads go through GetResponse, which layers an optional Polly cache policy over a retry policy
 * over a per-attempt timeout. Writes and one-off requests go through the request-model helpers,
 * which retry only server errors. Three MemoryCache instances with different lifetimes hold
 * system-wide and per-user data, and methods that change server state rebuild the cache they make
 * stale. Tokens live in static properties and settings and can be moved into biometric storage,
 * while payments post card data to a provider form and follow 302 redirects by hand.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using CreditCardValidator;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.AddPeople;
using Fusion.MobileHealthFund.Core.Models.ChangeCover;
using Fusion.MobileHealthFund.Core.Models.Payment;
using Fusion.MobileHealthFund.Core.Models.PaymentDetail;
using Fusion.MobileHealthFund.Core.Models.PersonVerification;
using Microsoft.Extensions.Caching.Memory;
using MvvmCross;
using Polly;
using Polly.Caching.Memory;
using Polly.Retry;
using Refit;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Fusion.MobileHealthFund.Core.Services
{
    /// <summary>
    /// Holds per-instance clients, policies and caches, while the refresh and remember-MFA tokens
    /// live in static properties shared by every instance. The constructor builds the clients, both
    /// retry policies and all three caches, so no other setup call is needed before the first
    /// request.
    /// </summary>
    public class DataService : IDataService
    {
        /// <summary>
        /// Lifetimes of the three cache policies: 4 hours for system-wide data, 1 hour and 5
        /// minutes for per-user data. Each is a relative TTL counted from when an entry is stored,
        /// so an entry put in the short-lived cache at minute 0 is served until minute 5 and
        /// fetched again after that.
        /// </summary>
        private static TimeSpan SystemCacheTtl = TimeSpan.FromHours(4);
        private static TimeSpan LongLiveUserCacheTtl = TimeSpan.FromHours(1);
        private static TimeSpan ShortLiveUserCacheTtl = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Per-attempt limit used when a caller passes no timeout. The timeout policy is always
        /// wrapped innermost, so it starts again for each retry attempt rather than covering the
        /// whole call.
        /// </summary>
        private static TimeSpan DefaultTimeout = TimeSpan.FromSeconds(35);

        private IUserSettings _userSettings;
        private IDeviceInfo _deviceInfo;
        private IAppInfo _appInfo;
        private IAuthenticationHelper _authenticationHelper;
        private ISubmittedClaimService _submittedClaimService;
        private readonly IHttpClientService _httpClientService;
        private IGlobalSettings _globalSettings;
        /// <summary>
        /// The two REST clients are not readonly because ResetFund replaces both with clients built
        /// on the HTTP client service's current HttpClients.
        /// </summary>
        private IHealthFundApi _healthFundApi;
        private IAuthenticatedHealthFundApi _authenticatedHealthFundApi;
        /// <summary>
        /// Shared by both REST clients and reused by ResetFund, so rebuilt clients serialize bodies
        /// the same way as the originals.
        /// </summary>
        private readonly RefitSettings _refitSettings;
        /// <summary>
        /// The token-refresh policy is used only by the cache-key overload of GetResponse; the
        /// plain policy is used by every request-model helper. On Android the constructor points
        /// the first field at the second.
        /// </summary>
        private readonly AsyncRetryPolicy _retryWithTokenRefreshPolicy;
        private readonly AsyncRetryPolicy _retryPolicy;

        /// <summary>
        /// Each MemoryCache is paired with the Polly policy built over it, and the matching
        /// ClearAndCreate method always replaces both together, so a policy never reads a cache
        /// other than its own.
        /// </summary>
        private MemoryCache _systemMemoryCache;
        private Polly.Caching.AsyncCachePolicy _systemCachePolicy;

        private MemoryCache _longLiveMemoryCache;
        private Polly.Caching.AsyncCachePolicy _longLiveUserCachePolicy;

        private MemoryCache _shortLiveMemoryCache;
        private Polly.Caching.AsyncCachePolicy _shortLiveUserCachePolicy;

        /// <summary>
        /// Static, so the value survives across DataService instances for the life of the process
        /// but is empty at process start. When the fund is set to store the password instead of a
        /// refresh token, this holds the password.
        /// </summary>
        static string InMemoryRefreshToken { get; set; }

        /// <summary>
        /// Sent with password sign-in and refresh requests and combined with the refresh token when
        /// written to biometric storage. An empty string means none; ClearInMemeryRememberMFAToken
        /// sets it to empty rather than null.
        /// </summary>
        static string InMemoryRememberMFAToken { get; set; }

        // The {REFRESH_TOKEN} is combined with the RememberMFA with a token divider '<TOKEN_DIVIDER>' to ensure that only one call to
        // SaveBiometricStorageService, otherwise biometric prompt comes up twice

        const string TOKEN_DIVIDER = "<TOKEN_DIVIDER>";


        /// <summary>
        /// Order matters here: both REST clients need _refitSettings, the retry policies close over
        /// this instance, and the caches are created last through the same methods that later
        /// rebuild them.
        /// </summary>
        public DataService(IUserSettings userSettings, IDeviceInfo deviceInfo, IAppInfo appInfo, IHttpClientService httpClientService, IAuthenticationHelper authenticationHelper, ISubmittedClaimService submittedClaimService, IGlobalSettings globalSettings)
        {
            _userSettings = userSettings;
            _deviceInfo = deviceInfo;
            _appInfo = appInfo;
            _authenticationHelper = authenticationHelper;
            _submittedClaimService = submittedClaimService;
            _globalSettings = globalSettings;

            // Request and response bodies use camelCase JSON property names, and the two custom
            // converters handle both nullable and non-nullable DateTime members.
            _refitSettings = new RefitSettings(
                new SystemTextJsonContentSerializer((
                    new JsonSerializerOptions
                    {
                        Converters = {
                            new DateTimeJsonConverter(),
                            new DateTimeNullableJsonConverter()
                        },
                        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                    })
                )
            );

            // The unauthenticated client serves sign-in, registration, password reset, reference
            // data and content; the authenticated one carries calls made for the signed-in member.
            // What each HttpClient attaches to requests is decided by the HTTP client service.
            _healthFundApi = RestService.For<IHealthFundApi>(httpClientService.GetUnauthenticatedHttpClient(), _refitSettings);
            _authenticatedHealthFundApi = RestService.For<IAuthenticatedHealthFundApi>(httpClientService.GetAuthenticatedHttpClient(), _refitSettings);
            _httpClientService = httpClientService;


            // One Random supplies the jitter for both retry policies. For retry attempt n the wait
            // is 2^n seconds plus 0 to 999 ms, so the first retry waits between 2.0 and 3.0
            // seconds and the second between 4.0 and 5.0 seconds before the third and last
            // attempt.
            var jitterer = new Random();

            // These policies can't be static since they use closure references to the DataService.
            // Retry 2 times, with exponential backoff with jitter.
            _retryWithTokenRefreshPolicy = Policy
              .Handle<WebException>()             //the network call failed maybe timeout, DNS timeout, Gateway timeout, Connection refused, no network connection ect..
              .Or<HttpRequestException>()         // network issue
              .Or<ApiException>(apiEx =>          // Server error
              {
                  // Server errors (status 500 and above) are retried, and so is 401 after the
                  // token refresh below. Any other 4xx response fails on the first attempt.
                  return apiEx.StatusCode >= HttpStatusCode.InternalServerError || apiEx.StatusCode == HttpStatusCode.Unauthorized;
              })
              .Or<Exception>(ex =>                // Subset of TaskCanceled, for when we have time outs
              {
                  // TaskCanceledException covers HttpClient's own request timeout as well as
                  // cancellations, and both are treated as retryable failures here.
                  return ex is TaskCanceledException;
              })
              .WaitAndRetryAsync(
                2,                                                                                                // retry up to 2 times
                retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)) +                                 // wait try again after increasing delay, but add some jitter
                TimeSpan.FromMilliseconds(jitterer.Next(0, 1000)),
                async (outcome, retryNumber, context) =>
                {
                    // Runs before each wait. A 401, whether it arrives as a WebException response,
                    // a WebException wrapped in HttpRequestException, or a Refit ApiException,
                    // refreshes the access token from the in-memory refresh token so the next
                    // attempt is sent after a new sign-in. Every other handled failure only waits.
                    // The refresh authenticates through the request-model GetResponse, which uses
                    // the plain policy, so the authenticate step cannot trigger another refresh.
                    switch (outcome)
                    {
                        case WebException webException when webException.Response is HttpWebResponse response && response.StatusCode == HttpStatusCode.Unauthorized:
                        case HttpRequestException httpRequestException when httpRequestException.InnerException is WebException innerWebException && innerWebException.Response is HttpWebResponse innerResponse && innerResponse.StatusCode == HttpStatusCode.Unauthorized:
                        case ApiException apiException when apiException.StatusCode == HttpStatusCode.Unauthorized:
                            // Not tied to the caller's token, so a refresh that has started
                            // completes even if the original call is cancelled. If the refresh
                            // throws, Polly stops retrying and that exception reaches the caller.
                            await RefreshAuthToken(false, CancellationToken.None);
                            break;
                        default:
                            break;
                    }
                }
                );

            // Only ApiExceptions with status 500 or above are retried. Network exceptions,
            // timeouts and every 4xx, including 401, fail on the first attempt. This policy backs
            // sign-in, posts and every call sent with a request model, so a rejected password or
            // invalid input is never sent again.
            _retryPolicy = Policy
              .Handle<ApiException>(apiEx =>      // Server error
              {
                  return apiEx.StatusCode >= HttpStatusCode.InternalServerError;
              })
              .WaitAndRetryAsync(
                2,                                                                                                // retry up to 2 times
                retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)) +                                // wait try again after increasing delay, but add some jitter
                 TimeSpan.FromMilliseconds(jitterer.Next(0, 1000))
                );

            // On Android the token-refresh policy is replaced by the plain one, so cached reads
            // there retry only 5xx ApiExceptions, and DataService never answers a 401 with a
            // refresh.
            if (_deviceInfo.Platform == DevicePlatform.Android)
            {
                _retryWithTokenRefreshPolicy = _retryPolicy;
            }

            // All three caches must exist before the first cached read, because GetCachePolicy
            // hands out these fields directly.
            ClearAndCreateSystemCache();
            ClearAndCreateLongLiveCache();
            ClearAndCreateShortLiveCache();
        }

        // <returns>Response from server or local cache</returns>
        // <exception cref="OperationCanceledException">Thrown if a individual request (attempt), a single retry, or the total of all resilience strategy attempt times out or if CancellationToken is cancelled mid request.</exception>
        async Task<TResponse> GetResponse<TResponse>(string cacheKey, Func<CancellationToken, Task<TResponse>> apiRequest, CacheType cacheType, CancellationToken cancellationToken = default, TimeSpan? timeout = null, bool retry = true)
        {
            // Central path for reads. The cache type selects one of the three cache policies or
            // none, and the result is wrapped as cache, then retry, then timeout. A cache hit
            // therefore returns without touching the network, and each attempt gets its own
            // timeout. The timeout is Polly's default optimistic kind: it works by cancelling the
            // token passed to apiRequest, so a delegate that does not pass that token on is not
            // stopped by it.
            var timeoutPolicy = Policy.TimeoutAsync((timeout == null ? DefaultTimeout : timeout.Value));

            var cachePolicy = GetCachePolicy(cacheType);
            // With CacheType.None no cache ever reads the key, so a random GUID replaces whatever
            // the caller passed. This is why uncached callers can pass CacheKey() or even an empty
            // string.
            if (cachePolicy == null)
            {
                cacheKey = $"{Guid.NewGuid()}";
            }
            else
            {
                // A cached call needs a real key because Polly's cache uses the Context operation
                // key as the MemoryCache key. Two calls with the same key share one stored result
                // even if their delegates differ.
                if (string.IsNullOrEmpty(cacheKey))
                {
                    throw new ArgumentException("Cache key cannot be empty!", nameof(cacheKey));
                }
            }


            AsyncPolicy policy;


            // Passing retry as false drops only the retry layer; the cache and timeout still
            // apply. In this class only GetTaxStatements passes false.
            if (retry)
            {
                // _retryWithTokenRefreshPolicy or _retryPolicy
                policy = cachePolicy == null ? Policy.WrapAsync(_retryWithTokenRefreshPolicy, timeoutPolicy) : Policy.WrapAsync(cachePolicy, _retryWithTokenRefreshPolicy, timeoutPolicy);
            }
            else
            {
                policy = cachePolicy == null ? (AsyncPolicy)timeoutPolicy : Policy.WrapAsync(cachePolicy, timeoutPolicy);
            }

            // The Context carries the key to the cache policy. The ct given to the delegate is the
            // token that the timeout policy combines with the caller's token, and it is the one
            // handed to apiRequest.
            return await policy.ExecuteAsync(async (context, ct) =>
            {
                return await apiRequest.Invoke(ct);
            }, new Context(cacheKey), cancellationToken);
        }

        // <returns>Response from server</returns>
        // <exception cref="OperationCanceledException">Thrown if a individual request (attempt), a single retry, or the total of all resilience strategy attempt times out or if CancellationToken is cancelled mid request.</exception>
        async Task<TResponse> GetResponse<TRequest, TResponse>(TRequest requestModel, Func<TRequest, CancellationToken, Task<TResponse>> apiRequest, CancellationToken cancellationToken = default, TimeSpan? timeout = null)
        {
            // Uncached overload for calls that send a request model, using only the plain retry
            // policy, so a 401 surfaces at once. C# picks this overload whenever the delegate
            // takes two parameters, even when the request model is a string such as a payment
            // reference id.
            var timeoutPolicy = Policy.TimeoutAsync((timeout == null ? DefaultTimeout : timeout.Value));
            var policy = Policy.WrapAsync(_retryPolicy, timeoutPolicy);

            return await policy.ExecuteAsync(async (ct) =>
            {
                return await apiRequest.Invoke(requestModel, ct);
            }, cancellationToken);
        }

        // <returns>Response from server</returns>
        // <exception cref="OperationCanceledException">Thrown if a individual request (attempt), a single retry, or the total of all resilience strategy attempt times out or if CancellationToken is cancelled mid request.</exception>
        async Task<TResponse> GetResponseWithoutRetry<TRequest, TResponse>(TRequest requestModel, Func<TRequest, CancellationToken, Task<TResponse>> apiRequest, CancellationToken cancellationToken = default, TimeSpan? timeout = null)
        {
            // A single attempt with a timeout and nothing else. AddClaim and SubmitDocument use it
            // with 5- and 3-minute limits, so a failed upload is reported once rather than sent
            // again.
            var timeoutPolicy = Policy.TimeoutAsync(timeout == null ? DefaultTimeout : timeout.Value);
            var policy = timeoutPolicy;

            return await policy.ExecuteAsync(async (ct) =>
            {
                return await apiRequest.Invoke(requestModel, ct);
            }, cancellationToken);
        }

        // <exception cref="OperationCanceledException">Thrown if a individual request (attempt), a single retry, or the total of all resilience strategy attempt times out or if CancellationToken is cancelled mid request.</exception>
        async Task PostRequest<TRequest>(TRequest requestModel, Func<TRequest, CancellationToken, Task> apiRequest, CancellationToken cancellationToken = default, TimeSpan? timeout = null)
        {
            // Same layering as the request-model GetResponse, for calls with no response body. A
            // 5xx is retried up to twice; any other failure propagates immediately.
            var timeoutPolicy = Policy.TimeoutAsync(timeout == null ? DefaultTimeout : timeout.Value);
            var policy = Policy.WrapAsync(_retryPolicy, timeoutPolicy);

            await policy.ExecuteAsync(async (ct) =>
            {
                await apiRequest.Invoke(requestModel, ct);
            }, cancellationToken);
        }

        // <exception cref="OperationCanceledException">Thrown if a individual request (attempt), a single retry, or the total of all resilience strategy attempt times out or if CancellationToken is cancelled mid request.</exception>
        async Task GetRequest(Func<CancellationToken, Task> apiRequest, CancellationToken cancellationToken = default, TimeSpan? timeout = null)
        {
            // Variant with no request model and no response body, using the same retry and timeout
            // layering as PostRequest.
            var timeoutPolicy = Policy.TimeoutAsync(timeout == null ? DefaultTimeout : timeout.Value);

            var policy = Policy.WrapAsync(_retryPolicy, timeoutPolicy);

            await policy.ExecuteAsync(async (ct) =>
            {
                await apiRequest.Invoke(ct);
            }, cancellationToken);
        }

        /// <summary>
        /// Short-lived user cache (5 minutes). It holds contact details, claims, inbox pages,
        /// notifications, account, rebate and preference details, eligible extras and contribution
        /// frequencies. Most update methods rebuild it after the server call returns.
        /// </summary>
        void ClearAndCreateShortLiveCache()
        {
            // Disposing the old MemoryCache drops every entry at once. The new cache and a new
            // policy over it replace both fields, so later calls start from an empty cache.
            if (_shortLiveMemoryCache != null)
            {
                _shortLiveMemoryCache.Dispose();
            }
            _shortLiveMemoryCache = new MemoryCache(new MemoryCacheOptions());
            var memoryCacheProvider = new MemoryCacheProvider(_shortLiveMemoryCache);
            _shortLiveUserCachePolicy = Policy.CacheAsync(memoryCacheProvider, ShortLiveUserCacheTtl);
        }

        /// <summary>
        /// Long-lived user cache (1 hour). It holds membership, cover, plan, product, benefit
        /// limits, tax statement lists and the maximum payable amount. Successful payments,
        /// declarations, cover changes and added people rebuild it, and so does ClearUserCache.
        /// </summary>
        void ClearAndCreateLongLiveCache()
        {
            if (_longLiveMemoryCache != null)
            {
                _longLiveMemoryCache.Dispose();
            }
            _longLiveMemoryCache = new MemoryCache(new MemoryCacheOptions());
            var memoryCacheProvider = new MemoryCacheProvider(_longLiveMemoryCache);
            _longLiveUserCachePolicy = Policy.CacheAsync(memoryCacheProvider, LongLiveUserCacheTtl);
        }

        /// <summary>
        /// System cache (4 hours) for data that is the same for every member, such as settings,
        /// alerts, content, product rates and lookup lists. Within this class only ClearSystemCache
        /// rebuilds it after construction, so a change of member keeps its entries.
        /// </summary>
        void ClearAndCreateSystemCache()
        {
            if (_systemMemoryCache != null)
            {
                _systemMemoryCache.Dispose();
            }
            _systemMemoryCache = new MemoryCache(new MemoryCacheOptions());
            var memoryCacheProvider = new MemoryCacheProvider(_systemMemoryCache);
            _systemCachePolicy = Policy.CacheAsync(memoryCacheProvider, SystemCacheTtl);
        }

        /// <summary>
        /// Forgets the remember-MFA token for this process only; anything already written to
        /// biometric storage is left as it is.
        /// </summary>
        public void ClearInMemeryRememberMFAToken()
        {
            InMemoryRememberMFAToken = "";
        }

        /// <summary>
        /// Rebuilds both per-user caches and keeps the system cache, whose entries are not tied to
        /// a member.
        /// </summary>
        public void ClearUserCache()
        {
            ClearAndCreateShortLiveCache();
            ClearAndCreateLongLiveCache();
        }

        public void ClearSystemCache()
        {
            ClearAndCreateSystemCache();
        }

        /// <summary>
        /// After the HTTP client service resets, the old REST clients would still hold its previous
        /// HttpClients, so both clients are rebuilt from the service's current ones. The three
        /// caches are not cleared here.
        /// </summary>
        public void ResetFund()
        {
            _httpClientService.ResetFund();
            _healthFundApi = RestService.For<IHealthFundApi>(_httpClientService.GetUnauthenticatedHttpClient(), _refitSettings);
            _authenticatedHealthFundApi = RestService.For<IAuthenticatedHealthFundApi>(_httpClientService.GetAuthenticatedHttpClient(), _refitSettings);
        }

        /// <summary>
        /// Reads the onboarding list embedded in this assembly. The resource name must match the
        /// embedded file exactly; if the resource is missing, GetManifestResourceStream returns
        /// null and the StreamReader constructor throws.
        /// </summary>
        public IList<OnboardingItem> GetOnboardingItems()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = "Fusion.MobileHealthFund.Core.Onboarding.json";

            using Stream stream = assembly.GetManifestResourceStream(resourceName);
            using var reader = new StreamReader(stream);
            var items = JsonSerializer.Deserialize<List<OnboardingItem>>(reader.ReadToEnd());
            foreach (var item in items)
            {
                // Removes the text uat directly before :// in each action link, so a scheme ending
                // in uat loses that suffix and links without it are unchanged. Every item needs a
                // non-null ActionUrl, or this line throws.
                item.ActionUrl = item.ActionUrl.Replace("uat://", "://");
            }
            return items;
        }

        /// <summary>
        /// Same loading and link rewrite as GetOnboardingItems, from a different embedded file,
        /// with the same failure when the resource is absent.
        /// </summary>
        public IList<OnboardingItem> GetUpdateCardsItems()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = "Fusion.MobileHealthFund.Core.UpdateCards.json";

            using Stream stream = assembly.GetManifestResourceStream(resourceName);
            using var reader = new StreamReader(stream);
            var items = JsonSerializer.Deserialize<List<OnboardingItem>>(reader.ReadToEnd());
            foreach (var item in items)
            {
                item.ActionUrl = item.ActionUrl.Replace("uat://", "://");
            }
            return items;
        }

        /// <summary>
        /// The embedded text is used whenever it has any non-whitespace content. Only an empty or
        /// blank file falls back to server content, which GetAppContent caches for four hours and
        /// returns as null on any error, so the result can be null.
        /// </summary>
        public async Task<string> GetClaimSubmissionTerms(CancellationToken cancellationToken)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = "Fusion.MobileHealthFund.Core.ClaimSubmissionTerms.txt";

            string result;
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                using (var reader = new StreamReader(stream))
                {
                    result = reader.ReadToEnd();
                }
            }

            if (string.IsNullOrWhiteSpace(result))
            {
                result = (await GetAppContent(ContentType.ClaimSubmissionTerms, cancellationToken))?.Text;
            }
            return result;
        }

        /// <summary>
        /// Password sign-in in a fixed order: authenticate, check for a change of member, store
        /// identity and tokens, optionally move the refresh token to biometric storage, then load
        /// the membership. GetMembership runs last so it is fetched for the member just signed in,
        /// after any previous member's caches are gone, and it also sets the suspension flag.
        /// </summary>
        public async Task SignIn(string username, string password, CancellationToken cancellationToken)
        {
            var authrequest = new AuthRequest
            {
                Username = username,
                Password = password,
                GrantType = "password",
                RememberMfaToken = InMemoryRememberMFAToken
            };

            // Goes through the request-model overload, so only server errors are retried and a
            // rejected password fails at once.
            var authResponse = await GetResponse(authrequest, _healthFundApi.Authenticate, cancellationToken);

            // Check if it's the same membership as last time.
            var previousMembershipId = await _userSettings.GetMembershipId();
            // When MembershipId is absent, the username is parsed as an integer with invariant
            // culture, so a username "12345" gives 12345. A non-numeric username throws
            // FormatException before any setting is changed.
            var membershipId = authResponse.MembershipId ?? int.Parse(authResponse.Username, NumberStyles.Integer, CultureInfo.InvariantCulture);

            // If we are logging into a different account clear the cache and reset settings values.
            if (membershipId != previousMembershipId)
            {
                // Resets the settings tied to one member, so the new member does not inherit the
                // previous member's biometric, hospital-only, sign-in reminder or remember-MFA
                // choices, and drops all cached user data.
                ClearUserCache();
                _userSettings.HasBiometricLogin = false;
                _userSettings.IsHospitalOnly = false;
                _userSettings.DontShowSignInFasterAgain = false;
                _userSettings.HasUserTurnedOnRememberMfa = false;
                ClearInMemeryRememberMFAToken();
                await _userSettings.SetPersonId(0);

                _userSettings.TermsAndConditionsDate = DateTimeOffset.UtcNow;
            }


            await _userSettings.SetUsername(authResponse.Username);
            await _userSettings.SetMembershipId(membershipId);
            // When the fund keeps the password instead of a refresh token, the password becomes
            // the in-memory refresh token and later refreshes send it with the password grant. The
            // remember-MFA token from this response is not kept, because saveRememberMFAToken is
            // left false.
            var usePasswordInsteadOfRefreshToken = FundConfiguration.Authentication?.SecurelyStorePasswordInsteadOfRefreshToken ?? false;
            await UpdateStoredTokens(authResponse.AccessToken, usePasswordInsteadOfRefreshToken ? password : authResponse.RefreshToken, authResponse.ExpiresIn, authResponse.RememberMfaToken);

            // Tokens are written to biometric storage only for members with biometric login on; a
            // change of member above has already turned it off.
            if (_userSettings.HasBiometricLogin)
            {
                await SaveRefreshTokenSecurely();
            }

            await GetMembership(cancellationToken);
        }

        /// <summary>
        /// Out-of-band MFA sign-in following the same steps as SignIn. The request carries the MFA
        /// token, out-of-band code and binding code instead of a password.
        /// </summary>
        public async Task SignInWithMFA(string username, string mfaToken, string oobCode, string bindingCode, CancellationToken cancellationToken)
        {
            var authrequest = new AuthRequest
            {
                Username = username,
                MfaToken = mfaToken,
                GrantType = "mfa_oob",
                BindingCode = bindingCode,
                OobCode = oobCode
            };

            var authResponse = await GetResponse(authrequest, _healthFundApi.Authenticate, cancellationToken);

            // Check if it's the same membership as last time
            var previousMembershipId = await _userSettings.GetMembershipId();
            var membershipId = authResponse.MembershipId ?? int.Parse(authResponse.Username, NumberStyles.Integer, CultureInfo.InvariantCulture);

            // If we are logging into a different account clear the cache and reset settings values
            if (membershipId != previousMembershipId)
            {
                ClearUserCache();
                _userSettings.HasBiometricLogin = false;
                _userSettings.IsHospitalOnly = false;
                _userSettings.DontShowSignInFasterAgain = false;
                _userSettings.HasUserTurnedOnRememberMfa = false;
                ClearInMemeryRememberMFAToken();
                await _userSettings.SetPersonId(0);
                _userSettings.TermsAndConditionsDate = DateTimeOffset.UtcNow;
            }

            await _userSettings.SetUsername(authResponse.Username);
            await _userSettings.SetMembershipId(membershipId);
            // saveRememberMFAToken is true here, so the response's remember token replaces the
            // in-memory one, even when it is null or empty.
            await UpdateStoredTokens(authResponse.AccessToken, authResponse.RefreshToken, authResponse.ExpiresIn, authResponse.RememberMfaToken, saveRememberMFAToken: true);

            if (_userSettings.HasBiometricLogin)
            {
                await SaveRefreshTokenSecurely();
            }

            await GetMembership(cancellationToken);
        }

        /// <summary>
        /// Restores a session from the token held in settings or biometric storage rather than the
        /// in-memory one, which is empty at process start.
        /// </summary>
        public async Task SignInWithRefreshToken(CancellationToken cancellationToken)
        {
            await RefreshAuthToken(true, cancellationToken);
        }

        public async Task SignOut(CancellationToken cancellationToken)
        {
            // If this isn't called then when you login with the new access token, and the refresh token was revokeAll'd as though you are a session, it will result in a 
            // login prompt.
            await _authenticatedHealthFundApi.SignOut(cancellationToken);
        }

        /// <summary>
        /// Returns false without touching storage when there is no in-memory token; otherwise it
        /// returns the result of the biometric write.
        /// </summary>
        public async Task<bool> SaveRefreshTokenSecurely()
        {
            if (string.IsNullOrWhiteSpace(InMemoryRefreshToken))
            {
                return false;
            }

            // Storage entries are keyed by username, or by the membership id as invariant text
            // when no username is saved. RefreshAuthToken and ValidatePassword build the key the
            // same way, so a read finds what was written.
            var username = await _userSettings.GetUsername() ?? (await _userSettings.GetMembershipId()).ToString(CultureInfo.InvariantCulture);

            // Blanking the settings copy first makes GetRefreshTokenAndRememberMFAToken find
            // nothing there and fall through to biometric storage.
            await _userSettings.SetRefreshToken(string.Empty);

            // Resolved from the MvvmCross container at call time, so a registration must exist
            // before the first save or read.
            var storage = Mvx.IoCProvider.GetSingleton<IBiometricStorageService>();

            if (FundConfiguration.Authentication.UsesNewMfaRegisterAndResetPasswordFlows)
            {
                if (!string.IsNullOrWhiteSpace(InMemoryRememberMFAToken))
                {

                    // The combined value is written only when the new MFA flows are on, a remember
                    // token exists, and either the fund saves it by default or the member opted
                    // in. For example, refresh token "r1" and remember token "m1" are stored as
                    // "r1<TOKEN_DIVIDER>m1". In every other case the refresh token is stored
                    // alone.
                    if (FundConfiguration.Authentication.MfaRememberMeTokenSavedByDefault || _userSettings.HasUserTurnedOnRememberMfa)
                    {
                        var newSettings = InMemoryRefreshToken + TOKEN_DIVIDER + InMemoryRememberMFAToken;
                        return await storage.SetPasswordForUsername(username, newSettings);
                    }

                }

            }

            return await storage.SetPasswordForUsername(username, InMemoryRefreshToken);
        }

        /// <summary>
        /// Gets a new access token. With refreshTokenFromSecureStorage true the refresh token comes
        /// from settings or biometric storage; with false it comes from memory, which is the path
        /// the 401 retry handler takes. Storage is read in both cases because the remember-MFA
        /// token sent here always comes from storage.
        /// </summary>
        async Task RefreshAuthToken(bool refreshTokenFromSecureStorage, CancellationToken cancellationToken)
        {
            var usePasswordInsteadOfRefreshToken = FundConfiguration.Authentication?.SecurelyStorePasswordInsteadOfRefreshToken ?? false;
            // Get existing refresh token for later use
            var username = await _userSettings.GetUsername() ?? (await _userSettings.GetMembershipId()).ToString(CultureInfo.InvariantCulture);



            var (storedRefreshToken, rememberMFAToken) = await GetRefreshTokenAndRememberMFAToken(username);
            var refreshToken = refreshTokenFromSecureStorage ? storedRefreshToken : InMemoryRefreshToken;
            // A blank remember token is sent as null rather than as an empty string.
            var rememberMfaToken = !string.IsNullOrWhiteSpace(rememberMFAToken) ? rememberMFAToken : null;

            var authrequest = new AuthRequest
            {
                Username = username,
                Password = usePasswordInsteadOfRefreshToken ? refreshToken : null,
                RefreshToken = usePasswordInsteadOfRefreshToken ? null : refreshToken,
                GrantType = usePasswordInsteadOfRefreshToken ? "password" : "refresh_token",
                RememberMfaToken = rememberMfaToken
            };

            var authResponse = await GetResponse(authrequest, _healthFundApi.Authenticate, cancellationToken);
            // In password mode the same password stays as the in-memory token; otherwise the
            // server's new refresh token replaces it. The remember token is kept only when one was
            // found, so an empty lookup does not clear the in-memory one.
            await UpdateStoredTokens(authResponse.AccessToken, usePasswordInsteadOfRefreshToken ? refreshToken : authResponse.RefreshToken, authResponse.ExpiresIn, rememberMfaToken, saveRememberMFAToken: !string.IsNullOrEmpty(rememberMfaToken));

            if (_userSettings.HasBiometricLogin)
            {
                await SaveRefreshTokenSecurely();
            }

            // Reloads the membership, from the long-lived cache when an entry exists, and updates
            // the suspension flag.
            await GetMembership(cancellationToken);
        }

        /// <summary>
        /// Returns the refresh token and the remember-MFA token, with empty strings for anything
        /// missing. Settings are checked before biometric storage, so a token still held in
        /// settings never causes a biometric read.
        /// </summary>
        async Task<(string, string)> GetRefreshTokenAndRememberMFAToken(string username)
        {
            string result = await _userSettings.GetRefreshToken();

            if (string.IsNullOrWhiteSpace(result))
            {

                var storage = Mvx.IoCProvider.GetSingleton<IBiometricStorageService>();
                result = await storage.GetPasswordForUsername(username);

                // Every path that reads biometric storage waits a further 200 ms here.
                await Task.Delay(200);
            }

            if (string.IsNullOrEmpty(result))
                return ("", "");

            // Splitting on the divider gives one part for a plain token and two for the combined
            // form; "r1<TOKEN_DIVIDER>m1" gives "r1" and "m1". Three or more parts match neither
            // branch and return two empty strings.
            var tokenParts = result.Split(new string[] { TOKEN_DIVIDER }, StringSplitOptions.None);

            if (tokenParts.Count() == 2)
            {

                // A stored remember token is ignored unless the member opted in or the fund keeps
                // it by default. Turning the option off therefore takes effect at the next read
                // without rewriting storage.
                if (!_userSettings.HasUserTurnedOnRememberMfa && !FundConfiguration.Authentication.MfaRememberMeTokenSavedByDefault)
                {
                    return (tokenParts[0], "");
                }
                return (tokenParts[0], tokenParts[1]);
            }
            else if (tokenParts.Count() == 1)
            {
                return (tokenParts[0], "");
            }


            return ("", "");

        }

        /// <summary>
        /// Re-authenticates the signed-in member with a password and replaces the stored access
        /// token and the in-memory refresh token. Unlike SignIn, it does not check for a change of
        /// member, write to biometric storage or reload the membership.
        /// </summary>
        public async Task ValidatePassword(string password, CancellationToken cancellationToken)
        {
            var username = await _userSettings.GetUsername() ?? (await _userSettings.GetMembershipId()).ToString(CultureInfo.InvariantCulture);
            var authrequest = new AuthRequest
            {
                Username = username,
                Password = password,
                GrantType = "password",
                RememberMfaToken = InMemoryRememberMFAToken
            };

            var authResponse = await GetResponse(authrequest, async (request, ct) =>
            {
                return await _healthFundApi.Authenticate(request, ct);
            }, cancellationToken);

            var usePasswordInsteadOfRefreshToken = FundConfiguration.Authentication?.SecurelyStorePasswordInsteadOfRefreshToken ?? false;
            await UpdateStoredTokens(authResponse.AccessToken, usePasswordInsteadOfRefreshToken ? password : authResponse.RefreshToken, authResponse.ExpiresIn, authResponse.RememberMfaToken);
        }

        /// <summary>
        /// Sent with the request-model overload, so only 5xx responses are retried and any 4xx
        /// fails on the first attempt.
        /// </summary>
        public async Task<UpdatePasswordResponse> UpdatePassword(string currentPassword, string newPassword, CancellationToken cancellationToken)
        {
            var request = new UpdatePasswordRequest
            {
                CurrentPassword = currentPassword,
                NewPassword = newPassword
            };
            return await GetResponse(request, async (r, ct) =>
            {
                return await _authenticatedHealthFundApi.UpdatePassword(r, ct);
            }, cancellationToken);
        }

        /// <summary>
        /// Cached for an hour under the key DataService_GetMembership. The suspension flag is
        /// updated from every result, cached or fresh, and a null result sets it to false.
        /// </summary>
        public async Task<Membership> GetMembership(CancellationToken cancellationToken)
        {
            var result = await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetMembership(ct);
                }, CacheType.LongLiveUser, cancellationToken);

            _userSettings.IsMembershipSuspended = result?.Status == CoverStatus.Suspended;

            return result;
        }

        /// <summary>
        /// Current cover details share the one-hour cache, which payments, declarations, cover
        /// changes and added people rebuild.
        /// </summary>
        public async Task<CoverDetails> GetCurrentCoverDetails(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetCurrentCoverDetails(ct);
                }, CacheType.LongLiveUser, cancellationToken);
        }

        /// <summary>
        /// The plan is cached for an hour, and its product rate is then looked up on every call,
        /// from the four-hour system cache when present. Any failure in that lookup is swallowed,
        /// so the plan is still returned.
        /// </summary>
        public async Task<Plan> GetPlan(CancellationToken cancellationToken)
        {
            var plan = await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetPlan(ct);
                }, CacheType.LongLiveUser, cancellationToken);

            if (!string.IsNullOrWhiteSpace(plan?.ProductRateCode))
            {
                try
                {
                    plan.ProductRate = await GetProductRate(plan.ProductRateCode, cancellationToken);

                    // products aren't returning it at the moment, so we need to fallback ... 
                    if (plan.ProductRate.MembershipClass == null && plan.MembershipClass != null)
                    {
                        plan.ProductRate.MembershipClass = plan.MembershipClass;
                    }
                }
                catch
                {
                    // suppress any errors - this is to make sure we can still retrieve the Plan
                }
            }

            return plan;
        }

        /// <summary>
        /// The member's own product, cached for an hour under a key with no parameters.
        /// </summary>
        public async Task<Product> GetProduct(CancellationToken cancellationToken)
        {
            return await GetResponse<Product>(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetProduct(ct);
                },
                CacheType.LongLiveUser,
                cancellationToken);
        }

        /// <summary>
        /// Looks up a product rate, then its product and membership class. Each lookup is
        /// system-cached and may fail without failing the rate. The code is URL-encoded for the
        /// request but used raw in the cache key: a code "A B" is requested as "A+B" and cached
        /// under DataService_GetProductRate_A B.
        /// </summary>
        private async Task<ProductRate> GetProductRate(string productRateCode, CancellationToken cancellationToken)
        {
            var encodedProductRateCode = System.Web.HttpUtility.UrlEncode(productRateCode);
            ProductRate productRate = await GetResponse(
                CacheKey(CallerMemberName(), productRateCode), async (ct) =>
                {
                    return await _healthFundApi.GetProductRate(encodedProductRateCode, ct);
                }, CacheType.System, cancellationToken);

            if (!string.IsNullOrWhiteSpace(productRate?.ProductCode))
            {
                try
                {
                    productRate.Product = await GetProduct(productRate.ProductCode, cancellationToken);
                }
                catch
                {
                    // suppress any errors
                }
            }

            if (!string.IsNullOrWhiteSpace(productRate?.MembershipClassCode))
            {
                try
                {
                    productRate.MembershipClass = await GetMembershipClass(productRate.MembershipClassCode, cancellationToken);
                }
                catch
                {
                    // suppress any errors
                }
            }

            return productRate;
        }

        /// <summary>
        /// Cached in the system cache per product code. It is separate from the public GetProduct,
        /// which returns the member's own product from the long-lived cache under a key without a
        /// code.
        /// </summary>
        private async Task<Product> GetProduct(string productCode, CancellationToken cancellationToken)
        {
            var encodedProductCode = System.Web.HttpUtility.UrlEncode(productCode);
            return await GetResponse<Product>(
                CacheKey(CallerMemberName(), productCode),
                async (ct) =>
                {
                    return await _healthFundApi.GetProduct(encodedProductCode, ct);
                },
                CacheType.System,
                cancellationToken);
        }

        private async Task<MembershipClass> GetMembershipClass(string membershipClassCode, CancellationToken cancellationToken)
        {
            var encodedMembershipClassCode = System.Web.HttpUtility.UrlEncode(membershipClassCode);
            return await GetResponse<MembershipClass>(
                CacheKey(CallerMemberName(), membershipClassCode),
                async (ct) =>
                {
                    return await _healthFundApi.GetMembershipClass(encodedMembershipClassCode, ct);
                },
                CacheType.System,
                cancellationToken);
        }

        #region update Address/Phone/Email APIs

        /// <summary>
        /// Contact details are cached for five minutes. Each update method below rebuilds that
        /// cache after the server call returns, so the next read fetches fresh data.
        /// </summary>
        public async Task<IList<Address>> GetAddresses(CancellationToken cancellationToken)
        {
            return await GetResponse(
                 CacheKey(),
                 async (ct) =>
                 {
                     return await _authenticatedHealthFundApi.GetAddresses(ct);
                 }, CacheType.ShortLiveUser, cancellationToken);
        }

        /// <summary>
        /// Fixed list of state codes; no network call and nothing cached.
        /// </summary>
        public async Task<IList<string>> GetStateCodes(CancellationToken cancellationToken)
        {
            return await Task.FromResult(new List<string> { "ACT", "NSW", "NT", "QLD", "SA", "TAS", "VIC", "WA" });
        }

        /// <summary>
        /// Updates in this region go straight to the REST client with no retry or timeout policy,
        /// so one failure reaches the caller and leaves the cache as it was. Rebuilding the
        /// short-lived cache also drops cached claims, messages and other five-minute data.
        /// </summary>
        public async Task<UpdateAddressResponse> UpdateAddress(Address address, CancellationToken cancellationToken)
        {
            var updateAddressResponse = await _authenticatedHealthFundApi.UpdateAddress(address, cancellationToken);
            ClearAndCreateShortLiveCache();
            return updateAddressResponse;
        }
        public async Task<IList<EmailAddress>> GetEmailAddresses(CancellationToken cancellationToken)
        {
            return await GetResponse(
                 CacheKey(),
                 async (ct) =>
                 {
                     return await _authenticatedHealthFundApi.GetEmailAddresses(ct);
                 }, CacheType.ShortLiveUser, cancellationToken);
        }
        public async Task UpdateEmail(EmailAddress emailAddress, CancellationToken cancellationToken)
        {
            await _authenticatedHealthFundApi.UpdateEmail(emailAddress, cancellationToken);
            ClearAndCreateShortLiveCache();
        }
        public async Task<IList<PhoneNumber>> GetPhoneNumbers(CancellationToken cancellationToken)
        {
            return await GetResponse(
                 CacheKey(),
                 async (ct) =>
                 {
                     return await _authenticatedHealthFundApi.GetPhoneNumbers(ct);
                 }, CacheType.ShortLiveUser, cancellationToken);
        }
        public async Task UpdatePhone(PhoneNumber phoneNumber, CancellationToken cancellationToken)
        {
            await _authenticatedHealthFundApi.UpdatePhone(phoneNumber, cancellationToken);
            ClearAndCreateShortLiveCache();
        }
        /// <summary>
        /// Validation only: no policy, no cache and no cache rebuild.
        /// </summary>
        public async Task<PhoneNumberValidateResult> ValidatePhoneNumber(PhoneNumber phoneNumber, CancellationToken cancellationToken)
        {
            return await _authenticatedHealthFundApi.ValidatePhone(phoneNumber, cancellationToken);
        }
        #endregion

        /// <summary>
        /// Reports this device to the server, sent directly without retry or timeout. The person id
        /// comes from settings, and a change of member at sign-in sets it to 0, so a call made
        /// before it is set again sends "0".
        /// </summary>
        public async Task UpdateDeviceDetails(CancellationToken cancellationToken)
        {
            var personId = await _userSettings.GetPersonId();

            var deviceDetails = new DeviceDetails
            {
                Model = $"{_deviceInfo.Manufacturer} {_deviceInfo.Model}",
                OsVersion = _deviceInfo.VersionString,
                PersonId = personId.ToString(CultureInfo.InvariantCulture),
                Platform = _deviceInfo.Platform.ToString(),
                AppVersion = _appInfo.VersionString,
                AppBuildVersion = _appInfo.BuildString
            };

            await _authenticatedHealthFundApi.UpdateDeviceDetails(deviceDetails, cancellationToken);
        }

        /// <summary>
        /// Built only from claims stored on this device, not from the server. Each local record
        /// becomes a Claim with its reference number as ClaimId, and a null local list gives a null
        /// result.
        /// </summary>
        public async Task<IList<Claim>> GetSubmittedClaims()
        {
            var cachedClaims = CachedSubmittedClaims(await _userSettings.GetMembershipId());

            return cachedClaims?.Select(c => new Claim { ClaimId = c.ReferenceNumber, Reference = c.ReferenceText, DateSubmittedUtc = c.DateSubmittedUtc }).ToList();

        }

        public IList<FileModel> GetSubmittedFiles(string referenceNumber)
        {
            return _submittedClaimService.GetSubmittedFiles(referenceNumber);
        }

        /// <summary>
        /// Local claims for one membership, limited to the number of days set in global settings.
        /// </summary>
        IList<ClaimPhotoSubmitted> CachedSubmittedClaims(int membershipId)
        {
            return _submittedClaimService.GetCachedSubmittedClaims(membershipId, _globalSettings.NumOfDaysToShowSubmittedClaims);
        }

        /// <summary>
        /// Best-effort delete: any failure, such as a missing or locked file, is ignored, so
        /// cleanup never fails a claim that was already submitted.
        /// </summary>
        void RemoveFile(string filePath)
        {
            try
            {
                File.Delete(filePath);
            }
            catch { }
        }

        #region Claims

        /// <summary>
        /// refresh rebuilds the whole short-lived cache first, not only the claims entry. The key
        /// includes searchParams.GetHashCode(), so two searches share a cached result only when
        /// their parameter objects give the same hash code.
        /// </summary>
        public async Task<(IList<Claim>, int?)> GetClaims(ClaimSearchParams searchParams, CancellationToken cancellationToken, bool refresh = false)
        {
            if (refresh)
            {
                ClearAndCreateShortLiveCache();
            }

            var cacheKey = CacheKey(CallerMemberName(), searchParams.GetHashCode().ToString(CultureInfo.InvariantCulture));
            return await GetResponse(
                cacheKey,
                async (ct) =>
                {
                    // Person name is not returned with the claims API, so we populate it here with the names in membership
                    return await GetClaimsWithPersonName(searchParams, ct);
                }, CacheType.ShortLiveUser, cancellationToken);
        }

        /// <summary>
        /// The membership is loaded first, from the long-lived cache when present, so each claim
        /// can be given a person name by matching PersonId. Claims whose person is not in the
        /// membership get a null name.
        /// </summary>
        private async Task<(IList<Claim>, int?)> GetClaimsWithPersonName(ClaimSearchParams searchParams, CancellationToken cancellationToken)
        {
            // Person name is not returned with the claims API, so we populate it here with the names in membership
            var membership = await GetMembership(cancellationToken);
            var apiResponse = await _authenticatedHealthFundApi.GetClaims(searchParams, cancellationToken);
            // The claims call returns a Refit response wrapper rather than throwing, so its error
            // is rethrown here for the retry and cache policies to handle like any other failure.
            // An error result is therefore never cached.
            if (apiResponse.Error != null)
            {
                throw apiResponse.Error;
            }

            int? total = null;
            // The total count comes from the x-total-count header, matched without regard to case.
            // A value of "42" gives 42, while a missing or non-integer value leaves the total
            // null.
            var totalResults = apiResponse.Headers.Where(h => h.Key.Equals("x-total-count", StringComparison.InvariantCultureIgnoreCase));
            if (totalResults.Any())
            {
                if (int.TryParse(totalResults.First().Value.First(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int totalInt))
                {
                    total = totalInt;
                }
            }

            var claims = apiResponse.Content;
            // Select sets PersonName on the claim objects from the response and then collects them
            // into a list.
            return (claims.Select(c =>
            {
                c.PersonName = membership?.People?.FirstOrDefault(p => p.PersonId == c.PersonId)?.FullName;
                return c;
            }).ToList(), total);
        }


        /// <summary>
        /// Uploads a photo claim and then records it on this device. All files are turned into
        /// stream parts first, so a file that cannot be opened fails the claim before anything is
        /// sent.
        /// </summary>
        public async Task<ClaimAddPhotoResponse> AddClaim(ClaimAddPhoto claimAddPhoto, CancellationToken cancellationToken)
        {
            var files = new List<StreamPart>();

            foreach (var item in claimAddPhoto.Files)
            {
                var part = await FileModelToStreamPart(item);
                files.Add(part);
            }

            // A single attempt with a five-minute timeout. If it throws, nothing is recorded
            // locally and no files are deleted, so the same files remain available. Tuple names
            // other than files are inferred from the member names, which is why the lambda can
            // read r.Reference and r.GivenName.
            var response = await GetResponseWithoutRetry(
                (files,
                claimAddPhoto.Reference,
                claimAddPhoto.ClaimableItem,
                claimAddPhoto.GivenName,
                claimAddPhoto.Surname,
                claimAddPhoto.EmailAddress,
                claimAddPhoto.IsThirdPartyClaim),
                async (r, ct) =>
                {
                    return await _authenticatedHealthFundApi.PostClaim(
                         r.files,
                         r.Reference,
                         r.ClaimableItem,
                         r.GivenName,
                         r.Surname,
                         r.EmailAddress,
                         r.IsThirdPartyClaim,
                         ct);
                }
                , cancellationToken, TimeSpan.FromMinutes(5));


            foreach (var item in files)
            {
                try
                {
                    item.Value.Dispose();
                }
                // The stream may already have been disposed by the upload.
                // https://stackoverflow.com/questions/28622265/cannot-access-a-disposed-object-named-httpcontent-in-xamarin
                catch (System.ObjectDisposedException)
                {
                }
            }

            // save the submitted file/claim locally
            var membershipId = await _userSettings.GetMembershipId();

            // The local record pairs the server's reference number with the member's own reference
            // text and the submission time in UTC.
            var submittedClaim = new ClaimPhotoSubmitted
            {
                ReferenceNumber = response.ReferenceNumber,
                ReferenceText = claimAddPhoto.Reference,
                DateSubmittedUtc = DateTime.UtcNow,
            };

            // Local storage and file cleanup happen only on a known device platform; on an unknown
            // one files are kept and nothing is recorded.
            if (_deviceInfo.Platform != DevicePlatform.Unknown)
            {
                // Keeps the bytes of each PDF that has a memory stream and of each non-PDF file
                // without a GetStream delegate, read from its path; files supplied through
                // GetStream are not stored. The bytes are read here, before the loop below deletes
                // the files they came from.
                var submittedFiles = claimAddPhoto.Files
                    .Where(f => f.IsPdf && f.PdfMemoryStream != null || f.GetStream == null)
                    .Select(i => new FileModel
                    {
                        Data = i.IsPdf ? i.PdfMemoryStream.ToArray() : File.ReadAllBytes(i.FileName)
                    })
                    .ToList();

                _submittedClaimService.AddSubmittedClaim(membershipId, submittedClaim, submittedFiles, _globalSettings.NumOfDaysToShowSubmittedClaims);


                // Deletes the path of every file in the claim, including those not stored above;
                // RemoveFile ignores any failure.
                foreach (var item in claimAddPhoto.Files)
                {
                    RemoveFile(item.FileName);
                }
            }

            return response;
        }

        // Separate method for submitting documents, kept apart from AddClaim.
        public async Task<DocumentSubmissionResponse> SubmitDocument(DocumentSubmission documentSubmission, CancellationToken cancellationToken)
        {
            // Same upload shape as AddClaim with a three-minute timeout, but nothing is stored
            // locally and no files are deleted afterwards.
            var files = new List<StreamPart>();

            foreach (var item in documentSubmission.Files)
            {
                var part = await FileModelToStreamPart(item);
                files.Add(part);

            }

            // r.Item6 is the document type name, which is null when the submission has no document
            // type.
            var response = await GetResponseWithoutRetry(
                (files,
                documentSubmission.Reference,
                documentSubmission.GivenName,
                documentSubmission.Surname,
                documentSubmission.EmailAddress,
                documentSubmission.DocumentType?.Name),
                async (r, ct) =>
                {
                    return await _authenticatedHealthFundApi.PostDocument(
                         r.files,
                         r.Reference,
                         r.GivenName,
                         r.Surname,
                         r.EmailAddress,
                         r.Item6,
                         ct);
                }
                , cancellationToken, TimeSpan.FromMinutes(3));


            foreach (var item in files)
            {
                item.Value.Dispose();
            }

            return response;
        }

        /// <summary>
        /// Builds one multipart part, preferring a stream delegate, then an open stream, then the
        /// file on disk. Content type follows the end of the name without regard to case:
        /// "scan.PDF" gives application/pdf, "photo.png" image/png, and anything else image/jpeg.
        /// </summary>
        async Task<StreamPart> FileModelToStreamPart(FileModel model)
        {
            if (model.GetStream != null)
            {
                var contentType = model.FileName.EndsWith("pdf", StringComparison.InvariantCultureIgnoreCase) ? "application/pdf"
                        : model.FileName.EndsWith("png", StringComparison.InvariantCultureIgnoreCase) ? "image/png" : "image/jpeg";
                return new StreamPart(await model.GetStream(), model.FileName, contentType);
            }

            if (model.Stream != null)
            {
                var contentType = model.FileName.EndsWith("pdf", StringComparison.InvariantCultureIgnoreCase) ? "application/pdf"
                        : model.FileName.EndsWith("png", StringComparison.InvariantCultureIgnoreCase) ? "image/png" : "image/jpeg";
                return new StreamPart(model.Stream, model.FileName, contentType);
            }

            // The disk branch tests only for png and otherwise uses image/jpeg. It sends just the
            // file name, not the directory, and the opened file stream is handed to the returned
            // part.
            var fileInfo = new FileInfo(model.FileName);
            var fileContentType = fileInfo.Extension.EndsWith("png", StringComparison.InvariantCultureIgnoreCase) ? "image/png" : "image/jpeg";
            return new StreamPart(File.OpenRead(model.FileName), fileInfo.Name, fileContentType);
        }

        /// <summary>
        /// Card request sent with the request-model overload and a one-minute timeout per attempt.
        /// </summary>
        public async Task<IList<RequestCardResponse>> RequestCards(IList<int> personIds, CancellationToken cancellationToken)
        {
            return await GetResponse(
                personIds,
                async (request, ct) =>
                {
                    return await _authenticatedHealthFundApi.RequestCards(request, ct);
                },
                cancellationToken,
                TimeSpan.FromMinutes(1));
        }


        /// <summary>
        /// Clinical categories are cached per member for five minutes.
        /// </summary>
        public async Task<IList<ClinicalCategory>> GetClinicalCategories(CancellationToken cancellationToken)
        {
            return await GetResponse(
                 CacheKey(),
                 async (ct) =>
                 {
                     return await _authenticatedHealthFundApi.GetClinicalCategories(ct);
                 }, CacheType.ShortLiveUser, cancellationToken);
        }

        /// <summary>
        /// Fixed claim-type filter values; no network call.
        /// </summary>
        public async Task<IList<ClaimType>> GetClaimTypes(CancellationToken cancellationToken)
        {
            return await Task.FromResult(new List<ClaimType>
            {
                new ClaimType { Code = "All", Name = "All"},
                new ClaimType { Code = "Anc", Name = "Ancillary"},
                new ClaimType { Code = "Hos", Name = "Hospital"},
                new ClaimType { Code = "Med", Name = "Medical"}
            });
        }

        /// <summary>
        /// Document and message types are system-wide lists fetched through the unauthenticated
        /// client and cached for four hours.
        /// </summary>
        public async Task<IList<DocumentType>> GetDocumentTypes(CancellationToken cancellationToken)
        {
            return await GetResponse(
                 CacheKey(),
                 async (ct) =>
                 {
                     return await _healthFundApi.GetDocumentTypes(ct);
                 }, CacheType.System, cancellationToken);
        }

        public async Task<IList<MessageType>> GetMessageTypes(CancellationToken cancellationToken)
        {
            return await GetResponse(
                 CacheKey(),
                 async (ct) =>
                 {
                     return await _healthFundApi.GetMessageTypes(ct);
                 }, CacheType.System, cancellationToken);
        }

        /// <summary>
        /// One-hour cache with a one-minute per-attempt timeout, longer than the default.
        /// </summary>
        public async Task<IList<PersonWithBenefitLimits>> GetBenefitLimits(CancellationToken cancellationToken)
        {
            return await GetResponse(
                 CacheKey(),
                 async (ct) =>
                 {
                     return await _authenticatedHealthFundApi.GetBenefitLimits(ct);
                 }, CacheType.LongLiveUser, cancellationToken, TimeSpan.FromMinutes(1));
        }

        /// <param name="refresh">True to clear caches and force a fresh server request</param>
        /// <param name="skip">Skip the first N messages.</param>
        /// <param name="take">Take only N messages.</param>
        /// <param name="includeCount">If true will return a value in the X-Total-Count header, if false (default) will not.</param>
        /// <param name="dateTo">Do not include messages created after this date/time.</param>

        public async Task<(IList<InboxMessage>, int?)> GetInboxMessages(DateTime? dateFrom, DateTime? dateTo, string typeCode, string messageId, int pageSize, int pageNumber, CancellationToken cancellationToken, bool refresh = false, int? skip = null, int? take = null, bool? includeCount = null)
        {
            // DateTo simulates an inclusive CalendarDate
            if (dateTo.HasValue)
            {
                // Adding one day and removing one tick makes a value at midnight become
                // 23:59:59.9999999 of the same day. A value that already has a time of day moves
                // forward by almost a day rather than to the end of its own day.
                var value = dateTo.Value;
                value = value.AddDays(1);
                dateTo = value.AddTicks(-1);
            }

            // refresh rebuilds the whole short-lived cache, which also drops cached claims and
            // contact details.
            if (refresh)
            {
                ClearAndCreateShortLiveCache();
            }

            // Every filter and paging value is part of the key, with "null" for absent ones, so
            // each page and filter combination is cached separately. Dates and numbers are
            // formatted with the current culture.
            var cacheKey = CacheKey(CallerMemberName(), dateFrom?.ToString(), dateTo?.ToString(), typeCode, messageId, pageNumber.ToString(), pageSize.ToString(), skip?.ToString(), take?.ToString(), includeCount?.ToString());
            var response = await GetResponse(
                cacheKey,
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetMessages(dateFrom, dateTo, typeCode, messageId, pageNumber, pageSize, skip, take, includeCount, cancellationToken);
                }, CacheType.ShortLiveUser, cancellationToken);

            int? total = null;
            // The cached value is the whole response, headers included, so the total count is read
            // the same way on a cache hit as on a fresh call.
            var totalResults = response.Headers.Where(h => h.Key.Equals("x-total-count", StringComparison.InvariantCultureIgnoreCase));
            if (totalResults.Any())
            {
                if (int.TryParse(totalResults.First().Value.First(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int totalInt))
                {
                    total = totalInt;
                }
            }

            var messages = response.Content;
            return (messages, total);
        }

        /// <summary>
        /// Fetches an attachment and returns its body as base64 text, caching nothing in memory or
        /// on disk. A non-success status is turned into a Refit ApiException built from the
        /// response.
        /// </summary>
        public async Task<string> GetInboxMessagesAttachmentFileForWeb(string messageId, string attachmentId, CancellationToken cancellationToken)
        {
            var result = await GetResponse(
                   Guid.NewGuid().ToString(),
                   async (ct) =>
                   {
                       // We don't store this as its potentially massive
                       return await _authenticatedHealthFundApi.GetMessageAttachmentData(messageId, attachmentId, cancellationToken);
                   }, CacheType.None, cancellationToken);

            if (!result.IsSuccessStatusCode)
            {
                throw await ApiException.Create(null, HttpMethod.Get, result, new RefitSettings(), null);
            }

            var stream = await result.Content.ReadAsStreamAsync();

            string base64Blob;
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                base64Blob = Convert.ToBase64String(ms.ToArray());
            }

            return base64Blob;
        }

        /// <summary>
        /// A file named messageId_attachmentId with a .pdf or .html extension in the Inbox cache
        /// folder is returned as a path without any network call. Nothing in this class deletes
        /// those files, so a saved attachment is always served from disk afterwards.
        /// </summary>
        public async Task<string> GetInboxMessagesAttachmentFile(string messageId, string attachmentId, CancellationToken cancellationToken)
        {
            var cacheKey = CacheKey(CallerMemberName(), messageId, attachmentId);
            var fileName = $"{messageId}_{attachmentId}";
            if (FileExistsInCache("Inbox", $"{fileName}.pdf"))
            {
                return GetCacheFilePath("Inbox", $"{fileName}.pdf");
            }
            else if (FileExistsInCache("Inbox", $"{fileName}.html"))
            {
                return GetCacheFilePath("Inbox", $"{fileName}.html");
            }

            var result = await GetResponse(
                   cacheKey,
                   async (ct) =>
                   {
                       return await _authenticatedHealthFundApi.GetMessageAttachmentData(messageId, attachmentId, cancellationToken);
                   }, CacheType.None, cancellationToken);

            if (!result.IsSuccessStatusCode)
            {
                throw await ApiException.Create(null, HttpMethod.Get, result, new RefitSettings(), null);
            }

            // Only text/html is saved as .html. Every other media type, including application/pdf,
            // gets .pdf, which is also the first name the existence check above looks for.
            var fileExtension = "pdf";
            switch (result.Content.Headers.ContentType.MediaType)
            {
                case "application/pdf":
                    fileExtension = "pdf";
                    break;
                case "text/html":
                    fileExtension = "html";
                    break;
            }

            var stream = await result.Content.ReadAsStreamAsync();
            return await SaveFileToDiskCache(stream, "Inbox", $"{fileName}.{fileExtension}");
        }

        /// <summary>
        /// Returns a path under the platform cache directory and creates the folder when needed, so
        /// even an existence check creates it. A blank folder name places the file directly in the
        /// cache directory.
        /// </summary>
        private string GetCacheFilePath(string folder, string fileName)
        {
            var cacheDirectory = FileSystem.CacheDirectory;
            var folderPath = string.IsNullOrWhiteSpace(folder) ? cacheDirectory : Path.Combine(cacheDirectory, folder);
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            var filePath = Path.Combine(folderPath, fileName);


            return filePath;
        }

        private bool FileExistsInCache(string folder, string fileName)
        {
            var filePath = GetCacheFilePath(folder, fileName);

            return File.Exists(filePath);
        }

        /// <summary>
        /// Buffers the whole response in memory, then writes it in one step, replacing any existing
        /// file with the same name.
        /// </summary>
        private async Task<string> SaveFileToDiskCache(Stream stream, string folder, string fileName)
        {
            var filePath = GetCacheFilePath(folder, fileName);

            using (var memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream);
                File.WriteAllBytes(filePath, memoryStream.ToArray());
            }

            return filePath;
        }
        #endregion

        #region Misc API Requests

        /// <summary>
        /// Chooses the client by sign-in state, so feedback is sent for the member when one is
        /// signed in and through the unauthenticated client otherwise. No retry or timeout policy
        /// is applied.
        /// </summary>
        public async Task SubmitFeedback(Feedback feedback, CancellationToken cancellationToken)
        {
            if (_authenticationHelper.IsAuthenticated)
            {
                await _authenticatedHealthFundApi.SubmitFeedback(feedback, cancellationToken);
            }
            else
            {
                await _healthFundApi.SubmitFeedback(feedback, cancellationToken);
            }
        }

        /// <summary>
        /// Same client choice as SubmitFeedback, also without retry or timeout.
        /// </summary>
        public async Task AddAuditLog(AuditLog auditLog, CancellationToken cancellationToken)
        {
            if (_authenticationHelper.IsAuthenticated)
            {
                await _authenticatedHealthFundApi.AddAuditLog(auditLog, cancellationToken);
            }
            else
            {
                await _healthFundApi.AddAuditLog(auditLog, cancellationToken);
            }
        }

        /// <summary>
        /// Fund settings, alerts, contact details and search terms are system-wide and cached for
        /// four hours; only ClearSystemCache shows a change sooner.
        /// </summary>
        public async Task<FundSettings> GetFundSettings(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _healthFundApi.GetSettings(ct);
                }, CacheType.System, cancellationToken);
        }

        public async Task<IList<Alert>> GetAlerts(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _healthFundApi.GetAlerts(ct);
                }, CacheType.System, cancellationToken);
        }

        /// <summary>
        /// A null parameters object is replaced by a default one before the key is built. The key
        /// uses parameters.GetHashCode(), so cached lists are shared only between parameter objects
        /// with equal hash codes.
        /// </summary>
        public async Task<IList<NotificationMessage>> GetNotifications(CancellationToken cancellationToken, NotificationsParams parameters = null, bool refresh = false)
        {
            if (refresh)
            {
                ClearAndCreateShortLiveCache();
            }

            parameters = parameters ?? new NotificationsParams();

            var cacheKey = CacheKey(CallerMemberName(), parameters.GetHashCode().ToString(CultureInfo.InvariantCulture));
            return await GetResponse(
                cacheKey,
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetNotifications(parameters, ct);
                }, CacheType.ShortLiveUser, cancellationToken);
        }

        /// <summary>
        /// Posted with 5xx retries. The cached notification list is not rebuilt, so
        /// GetNotifications returns the earlier list for up to five minutes unless refresh is true.
        /// </summary>
        public async Task UpdateNotification(NotificationMessage notification, CancellationToken cancellationToken)
        {
            await PostRequest(
                notification,
                async (n, ct) =>
                {
                    await _authenticatedHealthFundApi.UpdateNotification(n, ct);
                }, cancellationToken);
        }

        /// <summary>
        /// The key depends on the feature, but CacheType.None replaces it with a GUID, so every
        /// call goes to the server.
        /// </summary>
        public async Task<IList<DowntimeAlert>> GetDowntimeAlerts(AppFeature? appFeature, CancellationToken cancellationToken)
        {
            var cacheKey = CacheKey(CallerMemberName(), appFeature?.ToString());
            return await GetResponse(
                cacheKey,
                async (ct) =>
                {
                    return await _healthFundApi.GetDowntimeAlerts(appFeature, ct);
                }, CacheType.None, cancellationToken);
        }

        public async Task<FundContactDetails> GetFundContactDetails(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _healthFundApi.GetContactDetails(ct);
                }, CacheType.System, cancellationToken);
        }

        public async Task<TextContent> GetTermsAndConditions(CancellationToken cancellationToken)
        {
            return await GetAppContent(ContentType.TermsAndConditions, cancellationToken);
        }
        public async Task<TextContent> GetPrivacyPolicy(CancellationToken cancellationToken)
        {
            return await GetAppContent(ContentType.PrivacyPolicy, cancellationToken);
        }
        public async Task<TextContent> GetPaymentTerms(CancellationToken cancellationToken)
        {
            return await GetAppContent(ContentType.PaymentTerms, cancellationToken);
        }
        public async Task<TextContent> GetGeneralHelp(CancellationToken cancellationToken)
        {
            return await GetAppContent(ContentType.GeneralHelp, cancellationToken);
        }

        /// <summary>
        /// Builds the help sections in a fixed order: membership, claims, contact, general.
        /// GetAppContent already turns errors into null, so a failed section is skipped and the
        /// list can be empty.
        /// </summary>
        public async Task<IList<TextContent>> GetHelp(CancellationToken cancellationToken)
        {
            var contents = new List<TextContent>();
            try
            {
                var membershipHelp = await GetAppContent(ContentType.MembershipHelp, cancellationToken);
                if (membershipHelp != null)
                    contents.Add(membershipHelp);
            }
            catch { }

            try
            {
                var claimsHelp = await GetAppContent(ContentType.ClaimsHelp, cancellationToken);
                if (claimsHelp != null)
                    contents.Add(claimsHelp);
            }
            catch
            {
            }

            try
            {
                var contactUsHelp = await GetAppContent(ContentType.ContactUsHelp, cancellationToken);
                if (contactUsHelp != null)
                    contents.Add(contactUsHelp);
            }
            catch
            {
            }

            try
            {
                var generalHelp = await GetAppContent(ContentType.GeneralHelp, cancellationToken);
                if (generalHelp != null)
                    contents.Add(generalHelp);
            }
            catch
            {
            }


            return contents;
        }

        /// <summary>
        /// Claims first, then membership, then contact; general help is left out. Results are added
        /// without a null check, so a section that could not be loaded appears as a null entry.
        /// </summary>
        public async Task<IList<TextContent>> GetHelpClaimsFirst(CancellationToken cancellationToken)
        {
            var contents = new List<TextContent>();
            try
            {
                var claimsHelp = await GetAppContent(ContentType.ClaimsHelp, cancellationToken);
                contents.Add(claimsHelp);
            }
            catch
            {
            }

            try
            {
                var membershipHelp = await GetAppContent(ContentType.MembershipHelp, cancellationToken);
                contents.Add(membershipHelp);
            }
            catch
            {
            }

            try
            {
                var contactUsHelp = await GetAppContent(ContentType.ContactUsHelp, cancellationToken);
                contents.Add(contactUsHelp);
            }
            catch
            {
            }


            return contents;
        }

        /// <summary>
        /// Every app content type is cached for four hours under its own key. Any exception,
        /// including cancellation and timeouts, is swallowed and returned as null, so callers must
        /// handle null.
        /// </summary>
        public async Task<TextContent> GetAppContent(ContentType contentType, CancellationToken cancellationToken)
        {
            try
            {
                var cacheKey = CacheKey(CallerMemberName(), contentType.ToString());
                return await GetResponse(
                    cacheKey,
                    async (ct) =>
                    {
                        return await _healthFundApi.GetAppContent(contentType, ct);
                    }, CacheType.System, cancellationToken);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<IList<SearchTerm>> GetSearchTerms(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _healthFundApi.GetSearchTerms(ct);
                }, CacheType.System, cancellationToken);
        }
        #endregion
        /// <summary>
        /// Fund locations are system-wide and cached for four hours.
        /// </summary>
        public async Task<IList<FundLocation>> GetLocations(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _healthFundApi.GetLocations(ct);
                }, CacheType.System, cancellationToken);
        }

        /// <summary>
        /// Claimable items are system-wide, while claimable services below come from the
        /// authenticated client and are cached per member for five minutes.
        /// </summary>
        public async Task<IList<ClaimableItem>> GetClaimableItems(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _healthFundApi.GetClaimableItems(ct);
                }, CacheType.System, cancellationToken);
        }

        public async Task<IList<ClaimableItem>> GetClaimableServices(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetClaimableServices(ct);
                }, CacheType.ShortLiveUser, cancellationToken);
        }

        /// <summary>
        /// Page numbers start at 1: page 3 with a page size of 10 skips 20 articles. The key holds
        /// skip and size, so the same page at a different size is cached separately.
        /// </summary>
        public async Task<IList<Article>> GetArticles(int pageNumber, int pageSize, CancellationToken cancellationToken)
        {
            var skip = (pageNumber - 1) * pageSize;
            var cacheKey = CacheKey(CallerMemberName(), skip.ToString(CultureInfo.InvariantCulture), pageSize.ToString(CultureInfo.InvariantCulture));

            return await GetResponse(
                cacheKey,
                async (ct) =>
                {
                    return await _healthFundApi.GetArticles(skip, pageSize, ct);
                }, CacheType.System, cancellationToken);
        }

        /// <summary>
        /// Writes the access token and its expiry to settings and keeps the refresh token in memory
        /// only. Expiry is counted from now, so an expiresIn of 3600 sets it one hour ahead. The
        /// remember-MFA token changes only when saveRememberMFAToken is true; callers that pass
        /// false keep the previous one.
        /// </summary>
        async Task UpdateStoredTokens(string authToken, string refreshToken, int expiresIn, string rememberMFAToken, bool saveRememberMFAToken = false)
        {
            await _userSettings.SetAccessToken(authToken);

            _userSettings.TokenExpires = DateTimeOffset.UtcNow.AddSeconds(expiresIn);

            InMemoryRefreshToken = refreshToken;

            if (saveRememberMFAToken)
            {
                InMemoryRememberMFAToken = rememberMFAToken;
            }
        }

        /// <summary>
        /// Returns the compiler-supplied name of the calling member, which starts composite cache
        /// keys with the caller's name.
        /// </summary>
        string CallerMemberName([CallerMemberName] string caller = "")
        {
            return caller;
        }

        /// <summary>
        /// Builds keys of the form DataService_&lt;caller&gt;, such as DataService_GetPlan when
        /// called from GetPlan with no arguments. An empty caller throws, which can only happen
        /// when an empty string is passed explicitly.
        /// </summary>
        string CacheKey([CallerMemberName] string caller = "")
        {
            if (string.IsNullOrEmpty(caller))
            {
                throw new ArgumentException("DataService.CacheKey() caller cannot be empty");
            }
            return $"DataService_{caller}";
        }

        /// <summary>
        /// Appends each parameter after an underscore and writes null as "null". Caller
        /// GetCommsPrefs with "7" gives DataService_GetCommsPrefs_7, and GetEligibleExtrasProducts
        /// with a null code gives DataService_GetEligibleExtrasProducts_null.
        /// </summary>
        string CacheKey(string caller, params string[] parameters)
        {
            var key = CacheKey(caller) ?? "";
            foreach (var parameter in parameters)
            {
                key += "_" + (parameter ?? "null");
            }
            return key;
        }

        /// <summary>
        /// Maps a cache type to the current policy field, read at call time so it follows any
        /// rebuild. Unlisted values fall back to the short-lived cache; only None returns null,
        /// which GetResponse treats as no caching.
        /// </summary>
        Polly.Caching.AsyncCachePolicy GetCachePolicy(CacheType cache)
        {
            switch (cache)
            {
                case CacheType.ShortLiveUser:
                    return _shortLiveUserCachePolicy;
                case CacheType.LongLiveUser:
                    return _longLiveUserCachePolicy;
                case CacheType.System:
                    return _systemCachePolicy;
                case CacheType.None:
                    return null;
                default:
                    return _shortLiveUserCachePolicy;
            }
        }

        #region Membership Registration

        /// <summary>
        /// Registration calls go through the unauthenticated client with the request-model
        /// overload, so nothing is cached and only 5xx responses are retried.
        /// </summary>
        public async Task<IList<Communication>> RegisterCommunications(RegisterCommunicationRequest communicationRequest, CancellationToken cancellationToken)
        {
            return await GetResponse(
                communicationRequest,
                async (request, ct) =>
                {
                    return await _healthFundApi.RegisterCommunications(request, ct);
                },
                cancellationToken);
        }

        public async Task<PasswordValidateCodeResponse> RegisterValidateCode(RegisterValidate validCodeRequest, CancellationToken cancellationToken)
        {
            return await GetResponse(
                validCodeRequest,
                async (r, ct) =>
                {
                    return await _healthFundApi.RegisterValidateCode(r, ct);
                },
                cancellationToken);
        }

        public async Task<RegisterResponse> RegisterRequest(Models.RegisterRequest request, CancellationToken cancellationToken)
        {
            return await GetResponse(
                request,
                async (r, ct) =>
                {
                    return await _healthFundApi.RegisterRequest(r, ct);
                },
                cancellationToken);
        }

        public async Task<RegisterSubmissionResponse> RegisterSubmit(RegisterSubmission submit, CancellationToken cancellationToken)
        {
            var registerResponse = await GetResponse(
                submit,
                async (r, ct) =>
                {
                    return await _healthFundApi.RegisterSubmit(r, ct);
                },
                cancellationToken);
            // The remember-MFA token from registration replaces the in-memory one, even when the
            // response has none.
            InMemoryRememberMFAToken = registerResponse.RememberMfaToken;

            return registerResponse;
        }

        #endregion Membership Registration

        #region Reset Password

        /// <summary>
        /// Password reset calls follow the same pattern as registration: unauthenticated, uncached,
        /// and retried only on 5xx.
        /// </summary>
        public async Task<IList<Communication>> ResetPasswordCommunications(ResetPasswordCommunicationRequest communicationRequest, CancellationToken cancellationToken)
        {
            return await GetResponse(
                communicationRequest,
                async (request, ct) =>
                {
                    return await _healthFundApi.ResetPasswordCommunications(request, ct);
                },
                cancellationToken);
        }

        public async Task<ResetPasswordResponse> ResetPasswordRequest(ResetPasswordRequest request, CancellationToken cancellationToken)
        {
            return await GetResponse(
                request,
                async (r, ct) =>
                {
                    return await _healthFundApi.ResetPasswordRequest(r, ct);
                },
                cancellationToken);
        }

        public async Task<ResetPasswordValidateCodeResponse> ResetPasswordValidateCode(ResetPasswordValidate validate, CancellationToken cancellationToken)
        {
            return await GetResponse(
                validate,
                async (r, ct) =>
                {
                    return await _healthFundApi.ResetPasswordValidateCode(r, ct);
                },
                cancellationToken);
        }

        public async Task<ResetPasswordSubmissionResponse> ResetPasswordSubmit(ResetPasswordSubmission submit, CancellationToken cancellationToken)
        {
            return await GetResponse(
                submit,
                async (r, ct) =>
                {
                    return await _healthFundApi.ResetPasswordSubmit(r, ct);
                },
                cancellationToken);
        }

        #endregion Reset Password
        /// <summary>
        /// Pays through the provider's form. The server describes the fields and where to post
        /// them; card values are filled in locally and posted with the separate payment HttpClient,
        /// and 302 redirects are followed by hand. The returned reference id is what
        /// RetrievePaymentResult later sends to read the outcome.
        /// </summary>
        public async Task<string> SubmitPayment(PaymentModel model, CancellationToken cancellationToken)
        {
            var request = new PaymentFormRequest
            {
                EmailAddress = model.EmailAddress,
                MobileNumber = model.MobileNumber
            };

            // Auto-detect enabling UseRedirect for payment provider from platform 
            if (_deviceInfo.Platform != DevicePlatform.Unknown)
            {
                // UseRedirect is set on every known platform, and a 302 is then required as the
                // provider's first response, as checked below.
                request.UseRedirect = true;
            }

            // Receipt methods combine as flags: an email and a mobile number give Email | Sms, and
            // neither gives None.
            request.ReceiptMethods = PaymentReceiptMethods.None;
            if (!string.IsNullOrWhiteSpace(request.EmailAddress))
            {
                request.ReceiptMethods = request.ReceiptMethods | PaymentReceiptMethods.Email;
            }
            if (!string.IsNullOrWhiteSpace(request.MobileNumber))
            {
                request.ReceiptMethods = request.ReceiptMethods | PaymentReceiptMethods.Sms;
            }

            // Pay-by-amount and pay-by-date are checked separately, so a model with both flags set
            // sends both Amount and PaidTo.
            if (model.IsPayByAmount)
            {
                request.Amount = Convert.ToDecimal(model.Amount);
            }

            if (model.IsPayByDate)
            {
                request.PaidTo = model.NewPayToDate;
            }

            // Fetched directly, with no retry or timeout policy and no cache.
            var paymentForm = await _authenticatedHealthFundApi.GetPaymentForm(request, cancellationToken);

            // Submit first request
            var content = new Dictionary<string, string>();
            var referenceId = "";
            // Every field starts with its server default, and card fields are overwritten with the
            // model's values. The reference id field keeps its default, which is also the value
            // returned. A repeated field key would make Dictionary.Add throw ArgumentException.
            foreach (var field in paymentForm.Fields)
            {
                content.Add(field.Key, field.DefaultValue);
                switch (field.Type)
                {
                    case PaymentFieldType.CreditCardExpiryMonth:
                        content[field.Key] = model.CreditCardExpiryMonth;
                        break;
                    case PaymentFieldType.CreditCardExpiryYear:
                        content[field.Key] = model.CreditCardExpiryYear;
                        break;
                    case PaymentFieldType.CreditCardNumber:
                        content[field.Key] = model.CardNumber;
                        break;
                    case PaymentFieldType.Cvv:
                        content[field.Key] = model.CardCVV;
                        break;
                    case PaymentFieldType.CardHolderName:
                        content[field.Key] = model.CardHolderName;
                        break;
                    case PaymentFieldType.ReferenceId:
                        referenceId = field.DefaultValue;
                        break;
                    default:
                        break;
                }
            }

            var formContent = new FormUrlEncodedContent(content);

            var paymentHttpClient = _httpClientService.GetPaymentHttpClient();

            // This post and the redirect requests below take no cancellation token, so
            // cancellationToken does not stop them.
            var response = await paymentHttpClient.PostAsync(paymentForm.ActionUrl, formContent);

            // When redirects are expected, any first status other than 302 Found is rejected as an
            // invalid provider response before any redirect is followed.
            if (request.UseRedirect && response.StatusCode != HttpStatusCode.Found)
            {
                throw new Exception("Invalid response from provider");
            }

            // follow redirects
            while (response.StatusCode == HttpStatusCode.Found)
            {
                // Each 302 location is requested with GET. The loop ends at the first status that
                // is not 302, including other redirect codes, and that last response is not
                // checked.
                var redirectLocation = response.Headers.Location;

                const string PAN = "pan";
                const string MERCHANT = "merchant";
                const string EXPIRYDATE = "expirydate";

                // Before each GET the card number, merchant and expiry date query parameters are
                // removed from the location, so they are not sent in the follow-up request.
                var valuesToRemove = new string[] { EXPIRYDATE, MERCHANT, PAN };

                redirectLocation = RemoveQueryStringByKeys(redirectLocation, valuesToRemove);

                response = await paymentHttpClient.GetAsync(redirectLocation);
            }

            return referenceId;
        }

        /// <summary>
        /// Reads the outcome of a payment by the reference id from SubmitPayment, sent as the
        /// request model. A successful payment rebuilds the long-lived cache, so membership, plan
        /// and amounts payable are fetched again.
        /// </summary>
        public async Task<PaymentResult> RetrievePaymentResult(string referenceId, CancellationToken cancellationToken)
        {
            var paymentResult = await GetResponse(
                referenceId,
                async (request, ct) =>
                {
                    return await _authenticatedHealthFundApi.GetPaymentResult(request, ct);
                },
                cancellationToken);

            // If it's successful, we want to clear relevant caches, so balances are refreshed
            if (paymentResult.IsSuccess)
            {
                ClearAndCreateLongLiveCache();
            }
            return paymentResult;
        }

        /// <summary>
        /// Server-side conversion from an amount to a paid-to date; the result is not cached and
        /// may be null.
        /// </summary>
        public async Task<DateTime?> GetPaidToDate(decimal amount, CancellationToken cancellationToken)
        {
            var request = new CalculatePaidToDateRequest() { Amount = amount };
            var response = await GetResponse(
                request,
                async (r, ct) =>
                {
                    return await _authenticatedHealthFundApi.GetPaidToDate(r, ct);
                },
                cancellationToken);
            return response.PaidTo;
        }

        /// <summary>
        /// The reverse conversion, from a paid-to date to an amount, also uncached and possibly
        /// null.
        /// </summary>
        public async Task<decimal?> GetPaymentAmount(DateTime paidToDate, CancellationToken cancellationToken)
        {
            var request = new CalculatePaymentAmountRequest() { PaidTo = paidToDate };
            var response = await GetResponse(
                request,
                async (r, ct) =>
                {
                    return await _authenticatedHealthFundApi.GetPaymentAmount(r, ct);
                },
                cancellationToken);
            return response.Amount;
        }

        /// <summary>
        /// Each server string is parsed with Enum.TryParse, which is case-sensitive. Names that
        /// match no member are dropped, while a numeric string such as "3" parses to that number
        /// even if no member has it.
        /// </summary>
        public async Task<IList<ContributionFrequency>> ValidContributionFrequencies(CancellationToken cancellationToken)
        {
            var result = await GetResponse<IList<string>>(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetValidContributionFrequencies(ct);
                },
                CacheType.ShortLiveUser,
                cancellationToken);


            var frequencies = new List<ContributionFrequency>();
            foreach (string item in result)
            {
                if (Enum.TryParse<ContributionFrequency>(item, out var frequency))
                {
                    frequencies.Add(frequency);
                }
            }

            return frequencies;
        }
        public async Task<ContributionAmountResponse> CalculateContributionAmount(ContributionAmountRequest contributionAmountRequest, CancellationToken cancellationToken)
        {
            return await GetResponse(
                contributionAmountRequest,
                async (request, ct) =>
                {
                    return await _authenticatedHealthFundApi.CalculateContributionAmount(request, ct);
                },
                cancellationToken);
        }
        /// <summary>
        /// Posted with 5xx retries; no cache is rebuilt here.
        /// </summary>
        public async Task UpdateContributionFrequency(UpdateContributionFrequencyRequest updateContributionFrequencyRequest, CancellationToken cancellationToken)
        {
            await PostRequest(
                updateContributionFrequencyRequest,
                async (request, ct) =>
                {
                    await _authenticatedHealthFundApi.UpdateContributionFrequency(request, ct);
                },
                cancellationToken);
        }

        /// <summary>
        /// Cached for an hour and rebuilt with the long-lived cache after a successful payment.
        /// </summary>
        public async Task<CalculateMaximumPaymentAmountResponse> GetMaximumAmountPayable(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetMaximumAmountPayable(ct);
                },
                CacheType.LongLiveUser,
                cancellationToken);
        }



        /// <summary>
        /// Rebuilds a URI without the named query keys, keeping scheme, host, port and path. A
        /// query pan=1&amp;x=2 with pan removed becomes ?x=2; when no keys remain, the question
        /// mark is dropped too. The parsed collection's ToString re-encodes the remaining values.
        /// </summary>
        static Uri RemoveQueryStringByKeys(Uri uri, IEnumerable<string> keys)
        {
            var nvc = System.Web.HttpUtility.ParseQueryString(uri.Query);

            foreach (var key in keys)
            {
                nvc.Remove(key);
            }

            var uriWithoutQuery = uri.GetLeftPart(UriPartial.Path);

            return new Uri(nvc.Count > 0 ? $"{uriWithoutQuery}?{nvc}" : uriWithoutQuery);
        }


        /// <summary>
        /// Cached for five minutes; UpdateMembershipContributionAccount rebuilds that cache.
        /// </summary>
        public async Task<ContributionAccount> GetMembershipContributionAccount(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetMembershipContributionAccount(ct);
                },
                CacheType.ShortLiveUser,
                cancellationToken);
        }

        /// <summary>
        /// The cache is rebuilt only after the server call returns; a failure leaves it as it was.
        /// </summary>
        public async Task<UpdateContributionAccountResponse> UpdateMembershipContributionAccount(UpdateContributionAccount updateContributionAccount, CancellationToken cancellationToken)
        {
            // Call the API and clear the short cache
            var response = await GetResponse(
                updateContributionAccount,
                async (request, ct) =>
                {
                    return await _authenticatedHealthFundApi.UpdateMembershipContributionAccount(request, ct);
                },
                cancellationToken);
            ClearAndCreateShortLiveCache();
            return response;
        }

        /// <summary>
        /// Replaces the contribution card using the same provider form mechanism as SubmitPayment.
        /// When the server returns an accept message, the method returns only that message, and no
        /// card data is posted.
        /// </summary>
        public async Task<UpdateCreditCardResponse> UpdateCreditCardDetails(CreditCardDetails creditCardDetails, bool hasAcceptedDiscountChange, CancellationToken cancellationToken)
        {
            var paymentForm = await _authenticatedHealthFundApi.GetContributionCreditCardForm(
                hasAcceptedDiscountChange,
                cancellationToken);

            if (!string.IsNullOrWhiteSpace(paymentForm.AcceptMessage))
            {
                return new UpdateCreditCardResponse()
                {
                    AcceptMessage = paymentForm.AcceptMessage
                };
            }

            // Submit first request
            var content = new Dictionary<string, string>();
            var referenceId = "";
            foreach (var field in paymentForm.Fields)
            {
                content.Add(field.Key, field.DefaultValue);
                switch (field.Type)
                {
                    case PaymentFieldType.CreditCardExpiryMonth:
                        content[field.Key] = creditCardDetails.CreditCardExpiryMonth;
                        break;
                    case PaymentFieldType.CreditCardExpiryYear:
                        content[field.Key] = creditCardDetails.CreditCardExpiryYear;
                        break;
                    case PaymentFieldType.CreditCardNumber:
                        // Spaces are removed from the card number, so "1234 5678" is posted as
                        // "12345678". Unlike SubmitPayment, there is no CVV field here.
                        content[field.Key] = creditCardDetails.CardNumber.Replace(" ", string.Empty);
                        break;
                    case PaymentFieldType.CardHolderName:
                        content[field.Key] = creditCardDetails.CardHolderName;
                        break;
                    case PaymentFieldType.ReferenceId:
                        referenceId = field.DefaultValue;
                        break;
                    default:
                        break;
                }
            }

            var formContent = new FormUrlEncodedContent(content);

            var paymentHttpClient = _httpClientService.GetPaymentHttpClient();

            var response = await paymentHttpClient.PostAsync(paymentForm.ActionUrl, formContent);

            // Redirects are followed without stripping query parameters and without the
            // first-response 302 check that SubmitPayment makes.
            while (response.StatusCode == HttpStatusCode.Found)
            {
                var redirectLocation = response.Headers.Location;
                response = await paymentHttpClient.GetAsync(redirectLocation);
            }

            // Only the reference id is returned; the outcome is read later with
            // RetrieveCreditCardUpdateResult.
            return new UpdateCreditCardResponse() { ReferenceId = referenceId };

        }

        public async Task<PaymentResult> RetrieveCreditCardUpdateResult(string referenceId, CancellationToken cancellationToken)
        {
            // The same payment result call as RetrievePaymentResult; the null-conditional check
            // below treats a null result as a failure.
            var paymentResult = await GetResponse(
                referenceId,
                async (request, ct) =>
                {
                    return await _authenticatedHealthFundApi.GetPaymentResult(request, ct);
                },
                cancellationToken);
            // An accepted card replaces the account held in the short-lived cache, as the bank
            // update does.
            if (paymentResult?.IsSuccess == true)
            {
                ClearAndCreateShortLiveCache();
            }
            return paymentResult;
        }

        /// <summary>
        /// Explicit type arguments make the string BSB the request model, so the lookup is uncached
        /// and retried only on 5xx.
        /// </summary>
        public async Task<BsbDetails> GetBsbDetails(string bsb, CancellationToken cancellationToken)
        {
            return await GetResponse<string, BsbDetails>(
                bsb,
                async (request, ct) =>
                {
                    return await _healthFundApi.GetBsbDetails(request, ct);
                },
                cancellationToken);
        }

        /// <summary>
        /// Cached for five minutes; UpdateMembershipBenefitAccount rebuilds that cache after the
        /// call returns.
        /// </summary>
        public async Task<BenefitAccount> GetMembershipBenefitAccount(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetMembershipBenefitAccount(ct);
                },
                CacheType.ShortLiveUser,
                cancellationToken);
        }

        public async Task<UpdateBenefitAccountResponse> UpdateMembershipBenefitAccount(BenefitAccount benefitAccount, CancellationToken cancellationToken)
        {
            // Call the API and clear the short cache
            var response = await GetResponse(
                benefitAccount,
                async (request, ct) =>
                {
                    return await _authenticatedHealthFundApi.UpdateMembershipBenefitAccount(request, ct);
                },
                cancellationToken);
            ClearAndCreateShortLiveCache();
            return response;
        }

        /// <summary>
        /// Content blocks are system-cached per block type.
        /// </summary>
        public async Task<ContentBlock> GetContentBlock(ContentBlockType contentBlockType, CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(CallerMemberName(), contentBlockType.ToString()),
                async (ct) =>
                {
                    return await _healthFundApi.GetContentBlock(contentBlockType, ct);
                },
                CacheType.System,
                cancellationToken);
        }

        /// <summary>
        /// One-hour cache per person with a one-minute timeout and no retry, so a failure reaches
        /// the caller after a single attempt.
        /// </summary>
        public async Task<IList<TaxStatement>> GetTaxStatements(int personId, CancellationToken cancellationToken)
        {
            var cacheKey = CacheKey(CallerMemberName(), personId.ToString());
            return await GetResponse(
                cacheKey,
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetTaxStatements(personId, ct);
                },
                CacheType.LongLiveUser,
                cancellationToken,
                TimeSpan.FromMinutes(1),
                false);
        }

        /// <summary>
        /// On known platforms this returns a local path, reusing a cached PDF or HTML file named
        /// from the statement year and person id. On an unknown platform the disk is not used: the
        /// file is stored as base64 in taxStatement.FileContent and an empty path is returned, so
        /// callers must check for that.
        /// </summary>
        public async Task<string> GetTaxStatmentFile(int personId, TaxStatement taxStatement, CancellationToken cancellationToken)
        {
            var fileName = string.Format("{0}TaxStatement_{1}", taxStatement.Year, personId);

            if (_deviceInfo.Platform != DevicePlatform.Unknown)
            {
                if (FileExistsInCache("TaxStatements", $"{fileName}.pdf"))
                {
                    return GetCacheFilePath("TaxStatements", $"{fileName}.pdf");
                }
                else if (FileExistsInCache("TaxStatements", $"{fileName}.html"))
                {
                    return GetCacheFilePath("TaxStatements", $"{fileName}.html");
                }
            }

            // The empty key is accepted because CacheType.None replaces it with a GUID.
            var result = await GetResponse(
                   "",
                   async (ct) =>
                   {
                       // We don't store this as its potentially massive
                       return await _authenticatedHealthFundApi.GetTaxStatmentData(taxStatement.Year, personId, cancellationToken);
                   }, CacheType.None, cancellationToken, null, true);

            if (!result.IsSuccessStatusCode)
            {
                throw await ApiException.Create(null, HttpMethod.Get, result, new RefitSettings(), null);
            }

            // As with inbox attachments, only text/html becomes .html, and every other media type
            // is saved as .pdf.
            var fileExtension = "pdf";
            switch (result.Content.Headers.ContentType.MediaType)
            {
                case "application/pdf":
                    fileExtension = "pdf";
                    break;
                case "text/html":
                    fileExtension = "html";
                    break;
            }

            var stream = await result.Content.ReadAsStreamAsync();

            var path = string.Empty;
            if (_deviceInfo.Platform != DevicePlatform.Unknown)
            {
                path = await SaveFileToDiskCache(stream, "TaxStatements", $"{fileName}.{fileExtension}");
            }
            else
            {
                string base64Blob;
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    base64Blob = Convert.ToBase64String(ms.ToArray());
                }

                taxStatement.FileContent = base64Blob;
            }

            return path;
        }

        /// <summary>
        /// Rebate income, Medicare and declaration details are cached for five minutes; the update
        /// and submit methods below rebuild that cache.
        /// </summary>
        public async Task<RebateIncomeDetails> GetRebateIncomeDetails(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetRebateIncomeDetails(ct);
                },
                CacheType.ShortLiveUser,
                cancellationToken);
        }

        public async Task<RebateDeclarationResponse> UpdateRebateIncomeDetails(UpdateRebateIncomeTierRequest request, CancellationToken cancellationToken)
        {
            var result = await GetResponse(
                request,
                async (r, ct) =>
                {
                    return await _authenticatedHealthFundApi.UpdateRebateIncomeDetails(r, ct);
                },
                cancellationToken);
            // Rebate details are cached short-lived, so the cache is rebuilt to show the new tier.
            ClearAndCreateShortLiveCache();
            return result;
        }

        public async Task<MedicareDetails> GetRebateMedicareDetails(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetRebateMedicareDetails(ct);
                },
                CacheType.ShortLiveUser,
                cancellationToken);
        }

        /// <summary>
        /// The cache is rebuilt after the post, so the next GetRebateMedicareDetails returns the
        /// new values.
        /// </summary>
        public async Task UpdateRebateMedicareDetails(MedicareDetails medicareDetails, CancellationToken cancellationToken)
        {
            await PostRequest(
                medicareDetails,
                async (r, ct) =>
                {
                    await _authenticatedHealthFundApi.UpdateRebateMedicareDetails(r, ct);
                },
                cancellationToken);
            ClearAndCreateShortLiveCache();
        }

        public async Task<RebateDeclarationDetails> GetRebateDeclarationDetails(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetRebateDeclarationDetails(ct);
                },
                CacheType.ShortLiveUser,
                cancellationToken);
        }

        public async Task<RebateDeclarationResponse> SubmitRebateDeclaration(RebateDeclarationSubmission rebateDeclarationSubmission, CancellationToken cancellationToken)
        {
            var result = await GetResponse(
                rebateDeclarationSubmission,
                async (r, ct) =>
                {
                    return await _authenticatedHealthFundApi.PostRebateDeclaration(r, ct);
                },
                cancellationToken);
            // A declaration can change premiums held in the long-lived cache, and the rebate
            // details held in the short-lived one.
            ClearAndCreateLongLiveCache();
            ClearAndCreateShortLiveCache();

            return result;
        }

        /// <summary>
        /// The long-lived cache is rebuilt only after the post succeeds.
        /// </summary>
        public async Task SubmitStudentDeclaration(int personId, StudentDeclaration studentDeclaration, CancellationToken cancellationToken)
        {
            await PostRequest(
                studentDeclaration,
                async (request, ct) =>
                {
                    await _authenticatedHealthFundApi.SubmitStudentDeclaration(personId, request, ct);
                },
                cancellationToken);
            ClearAndCreateLongLiveCache();
        }

        /// <summary>
        /// Cover requests for a person are posted with 5xx retries and rebuild no cache.
        /// </summary>
        public async Task SubmitExtendedCoverRequest(int personId, ExtendedCoverRequest extendedCoverRequest, CancellationToken cancellationToken)
        {
            await PostRequest(
                extendedCoverRequest,
                async (request, ct) =>
                {
                    await _authenticatedHealthFundApi.SubmitExtendedCover(personId, request, ct);
                },
                cancellationToken);
        }

        public async Task SubmitTransferCoverRequest(int personId, TransferCoverRequest transferCoverRequest, CancellationToken cancellationToken)
        {
            await PostRequest(
                transferCoverRequest,
                async (request, ct) =>
                {
                    await _authenticatedHealthFundApi.SubmitTransferCover(personId, request, ct);
                },
                cancellationToken);
        }

        public async Task SubmitEndCoverRequest(int personId, EndCoverRequest endCoverRequest, CancellationToken cancellationToken)
        {
            await PostRequest(
                endCoverRequest,
                async (request, ct) =>
                {
                    await _authenticatedHealthFundApi.SubmitEndCover(personId, request, ct);
                },
                cancellationToken);
        }

        /// <summary>
        /// True when the server lists a callback of this type for the person initiated within the
        /// last five days of local time. With now at day 10, a callback from day 6 counts and one
        /// from day 4 does not. Each call goes to the server.
        /// </summary>
        public async Task<bool> HasTransferCoverCallback(int personId, CancellationToken cancellationToken)
        {
            var callbacks = (await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetCallbacksForPerson(CallbackType.TransferCover, personId, ct);
                },
                CacheType.None,
                cancellationToken));
            return callbacks.Any(c => DateTimeOffset.Now.AddDays(-5) < c.DateTimeInitiated);
        }

        public async Task<bool> HasExtendedCoverCallback(int personId, CancellationToken cancellationToken)
        {
            var callbacks = (await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetCallbacksForPerson(CallbackType.ExtendedCover, personId, ct);
                },
                CacheType.None,
                cancellationToken));
            return callbacks.Any(c => DateTimeOffset.Now.AddDays(-5) < c.DateTimeInitiated);
        }

        public async Task<bool> HasEndCoverCallback(int personId, CancellationToken cancellationToken)
        {
            var callbacks = (await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetCallbacksForPerson(CallbackType.EndCover, personId, ct);
                },
                CacheType.None,
                cancellationToken));
            return callbacks.Any(c => DateTimeOffset.Now.AddDays(-5) < c.DateTimeInitiated);
        }

        public async Task RequestCallback(CallbackRequest callbackRequest, CancellationToken cancellationToken)
        {
            await PostRequest(
                callbackRequest,
                async (request, ct) =>
                {
                    await _authenticatedHealthFundApi.RequestCallback(request, ct);
                },
                cancellationToken);
        }

        /// <summary>
        /// Preferences are cached per person for five minutes; UpdateCommsPrefs rebuilds the whole
        /// short-lived cache.
        /// </summary>
        public async Task<CommsPrefs> GetCommsPrefs(int personId, CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(CallerMemberName(), personId.ToString(CultureInfo.InvariantCulture)),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetCommsPrefs(personId, ct);
                },
                CacheType.ShortLiveUser,
                cancellationToken);
        }

        public async Task UpdateCommsPrefs(int personId, CommsPrefs commsPrefs, CancellationToken cancellationToken)
        {
            await PostRequest(
                commsPrefs,
                async (request, ct) =>
                {
                    await _authenticatedHealthFundApi.UpdateCommsPrefs(personId, request, ct);
                },
                cancellationToken);
            // Preferences are cached short-lived, so the cache is rebuilt to show the new values.
            ClearAndCreateShortLiveCache();
        }

        public async Task<DigitalCard> GetDigitalCard(CancellationToken cancellationToken)
        {
            // Not cached: the card belongs to the current person, who may change, and a verified
            // person must see the card straight after verification.
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetDigitalCard(ct);
                },
                CacheType.None,
                cancellationToken);
        }

        /// <summary>
        /// FAQ lists are system-cached per FAQ type.
        /// </summary>
        public async Task<IList<DigitalCardFaq>> GetDigitalCardFaq(FaqType faqType, CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(CallerMemberName(), faqType.ToString()),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetDigitalCardFaq(faqType, ct);
                },
                CacheType.System,
                cancellationToken);
        }

        /// <summary>
        /// Verification codes are never cached, so each call goes to the server.
        /// </summary>
        public async Task<PersonVerificationCodeResponse> GetPersonVerificationCode(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetPersonVerificationCode(ct);
                },
                CacheType.None,
                cancellationToken);
        }

        public async Task<PersonVerificationResponse> SubmitPersonVerificationCode(PersonVerificationRequest request, CancellationToken cancellationToken)
        {
            return await GetResponse(
                request,
                async (r, ct) =>
                {
                    return await _authenticatedHealthFundApi.SubmitPersonVerificationCode(r, ct);
                },
                cancellationToken);
        }

        /// <summary>
        /// Returns the initiation time of the first callback the server lists, or null when there
        /// is none. No date window or ordering is applied here.
        /// </summary>
        public async Task<DateTimeOffset?> GetCoverReviewCallbackInitiated(CancellationToken cancellationToken)
        {
            var callbacks = await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetCallbacksForMembership(Models.CallbackType.CoverReview, ct);
                },
                CacheType.None,
                cancellationToken);
            return callbacks.FirstOrDefault()?.DateTimeInitiated;
        }

        public async Task<DateTimeOffset?> GetHospitalCoverCallbackInitiated(CancellationToken cancellationToken)
        {
            var callbacks = await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetCallbacksForMembership(Models.CallbackType.HospitalCover, ct);
                },
                CacheType.None,
                cancellationToken);
            return callbacks.FirstOrDefault()?.DateTimeInitiated;
        }

        public async Task<DateTimeOffset?> GetExtrasCoverCallbackInitiated(CancellationToken cancellationToken)
        {

            var callbacks = await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetCallbacksForMembership(Models.CallbackType.ExtrasCover, ct);
                },
                CacheType.None,
                cancellationToken);
            return callbacks.FirstOrDefault()?.DateTimeInitiated;
        }

        /// <summary>
        /// Sent as the request model, so every call reaches the server and only 5xx responses are
        /// retried.
        /// </summary>
        public async Task<WebViewResponse> GetWebViewResponse(WebViewTarget webViewTarget, CancellationToken cancellationToken)
        {
            var webViewResponse = await GetResponse(
                webViewTarget,
                async (request, ct) =>
                {
                    return await _authenticatedHealthFundApi.GetWebViewResponse(request, ct);
                },
                cancellationToken);

            return webViewResponse;
        }

        #region MFA

        /// <summary>
        /// The MFA token is sent in an explicit Bearer header through the unauthenticated client,
        /// and nothing is cached.
        /// </summary>
        public async Task<IList<MfaAuthenticator>> MfaGetAuthenticators(string MFAToken, CancellationToken cancellationToken)
        {
            var header = $"Bearer {MFAToken}";
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _healthFundApi.MfaGetAuthenticators(header, ct);
                },
                CacheType.None,
                cancellationToken);

        }

        /// <summary>
        /// Starts an MFA challenge through the request-model overload, so only server errors are
        /// retried.
        /// </summary>
        public async Task<MfaChallengeResponse> MfaChallenge(MfaChallengeRequest mfaChallengeRequest, CancellationToken cancellationToken)
        {
            return await GetResponse(
                mfaChallengeRequest,
                async (r, ct) =>
                {
                    return await _healthFundApi.MfaChallenge(r, ct);
                },
                cancellationToken);
        }


        #endregion

        // CHANGE COVER METHODS:

        public async Task<IList<Models.ChangeCover.HospitalProductGroup>> GetEligibleHospitalProductGroups(EligibleHospitalProductRequest eligibleHospitalProductRequest, CancellationToken cancellationToken)
        {
            // Eligible hospital products depend on the whole request and are fetched uncached on
            // each call.
            return await this.GetResponse(
                eligibleHospitalProductRequest,
                async (r, ct) =>
                {
                    return await _authenticatedHealthFundApi.GetEligibleHospitalProductGroups(r, ct);
                },
                cancellationToken
           );
        }

        /// <summary>
        /// Cached for five minutes per hospital set code; a null code is keyed as "null".
        /// </summary>
        public async Task<IList<ExtrasProduct>> GetEligibleExtrasProducts(string hospitalSetCode, CancellationToken cancellationToken)
        {

            var cacheKey = CacheKey(CallerMemberName(), hospitalSetCode);
            return await GetResponse(
                cacheKey,
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetEligibleExtrasProducts(hospitalSetCode, ct);
                }, CacheType.ShortLiveUser, cancellationToken);
        }

        public async Task<HealthProductQuote> GetMemberProductQuote(MemberProductQuoteRequest memberProductQuoteRequest, CancellationToken cancellationToken)
        {
            return await this.GetResponse(
                memberProductQuoteRequest,
                async (r, ct) =>
                {
                    return await _authenticatedHealthFundApi.GetMemberProductQuote(r, ct);
                },
                cancellationToken
           );
        }

        public async Task<UpdateMembershipPlanCoverResponse> UpdateMembershipPlanCover(MembershipPlanCover plan, CancellationToken cancellationToken)
        {
            // fix for api bug which has been occuring when membership has only a hospital cover and hospital income tier is "None" the API fails, but works when sending null
            if (plan.IncomeTier == 4)
            {
                plan.IncomeTier = null;
            }

            var response = await this.GetResponse(
                plan,
                async (request, ct) =>
                {
                    return await _authenticatedHealthFundApi.UpdateMembershipPlanCover(plan, ct);
                },
                cancellationToken
           );

            // The long-lived cache is rebuilt only when the server reports success, so cover, plan
            // and product are fetched again; a failed update leaves it as it was.
            if (response.IsSucessful)
            {
                ClearAndCreateLongLiveCache();
            }

            return response;
        }

        // ADD PERSON METHODS:

        public async Task<ValidateChangeCoverDateResponse> ValidateChangeCoverDate(ValidateChangeCoverDateRequest request, CancellationToken cancellationToken)
        {
            // Date validation is sent as the request model, so it is never cached.
            return await GetResponse(
                request,
                async (r, ct) =>
                {
                    return await _authenticatedHealthFundApi.ValidateChangeCoverDate(r, ct);
                },
                cancellationToken);
        }

        /// <summary>
        /// Returns the latest ChangeCover callback initiated in the last five days, as local time,
        /// or null. Wrapping each time as DateTimeOffset? makes Max return null on an empty
        /// sequence instead of throwing InvalidOperationException.
        /// </summary>
        public async Task<DateTime?> HasChangeCoverCallback(CancellationToken cancellationToken)
        {
            var callbacks = await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetCallbacksForMembership(Models.CallbackType.ChangeCover, ct);
                },
                CacheType.None,
                cancellationToken);

            if (callbacks == null)
            {
                return null;
            }

            // Get the latest in the last 5 days
            var callback = callbacks.Where(c => c != null && (DateTimeOffset.Now.AddDays(-5) < c.DateTimeInitiated)).Max(c => new DateTimeOffset?(c.DateTimeInitiated));
            return callback?.LocalDateTime;
        }

        public async Task<AddMembershipPeopleResponse> AddPeople(AddMembershipPeopleRequest addMembershipPeopleRequest, CancellationToken cancellationToken)
        {
            var response = await GetResponse(
                addMembershipPeopleRequest,
                async (request, ct) =>
                {
                    return await _authenticatedHealthFundApi.AddPeople(request, ct);
                },
                cancellationToken);

            // Rebuilt only on success, since added people change the membership held in the
            // long-lived cache.
            if (response.IsSuccess)
            {
                ClearAndCreateLongLiveCache();
            }
            return response;
        }

        /// <summary>
        /// Rules come through the authenticated client but are held in the four-hour system cache,
        /// so they are shared by every member signed in during that time.
        /// </summary>
        public async Task<AddPersonRules> GetAddPersonRules(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _authenticatedHealthFundApi.GetAddPersonRules(ct);
                },
                CacheType.System,
                cancellationToken);
        }

        /// <summary>
        /// Uses the same request model as AddPeople, but no cache is rebuilt afterwards.
        /// </summary>
        public async Task<AddMembershipPeopleReviewResponse> ReviewAddPeople(AddMembershipPeopleRequest addMembershipPeopleRequest, CancellationToken cancellationToken)
        {
            return await GetResponse(
                addMembershipPeopleRequest,
                async (request, ct) =>
                {
                    return await _authenticatedHealthFundApi.ReviewAddPeople(request, ct);
                },
                cancellationToken);
        }

        /// <summary>
        /// Titles, relationships and health funds are system-wide lookup lists cached for four
        /// hours.
        /// </summary>
        public async Task<IList<Title>> GetTitles(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _healthFundApi.GetTitles(ct);
                },
                CacheType.System,
                cancellationToken);
        }

        public async Task<IList<Relationship>> GetRelationships(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _healthFundApi.GetRelationships(ct);
                },
                CacheType.System,
                cancellationToken);
        }

        public async Task<IList<HealthFund>> GetHealthFunds(CancellationToken cancellationToken)
        {
            return await GetResponse(
                CacheKey(),
                async (ct) =>
                {
                    return await _healthFundApi.GetHealthFunds(ct);
                },
                CacheType.System,
                cancellationToken);
        }
    }
}
