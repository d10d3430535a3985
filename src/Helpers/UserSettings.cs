/*
 * Keeps per-user settings on the device through two injected stores. Flags, dates, alert ids and
 * the device id go to IPreferences; tokens, username, membership and person ids go to
 * ISecureStorage through async get/set methods. Each preference property reads its own key with a
 * typed default, so an unset value comes back as false, zero, null or the Unix epoch. Dates are
 * stored as whole Unix seconds. The refresh token is also cached in memory, and three flags live
 * only in memory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross;
using Xamarin.Essentials.Interfaces;

namespace Fusion.MobileHealthFund.Core.Helpers
{

    public class UserSettings : IUserSettings
    {
        /// <summary>
        /// AccessToken, RefreshToken, Username, MembershipId and PersonId are keys into
        /// SecureStorage, reached through the async methods below.
        /// </summary>
        private const string AccessTokenKey = "AccessToken";
        private const string AccessTokenDefault = "";

        private const string RefreshTokenKey = "RefreshToken";
        private const string RefreshTokenDefault = "";

        private const string UsernameKey = "Username";
        private const string UsernameDefault = default;

        private const string MembershipIdKey = "MembershipId";
        private const int MembershipIdDefault = default;

        private const string PersonIdKey = "PersonId";
        private const int PersonIdDefault = default;

        /// <summary>
        /// The device id is kept in Preferences, not SecureStorage; see GetDeviceId.
        /// </summary>
        private const string DeviceIdKey = "DeviceId";
        private const string DeviceIdDefault = "";

        /// <summary>
        /// Keys built with nameof equal their property names. Renaming a property therefore changes
        /// its key, and values saved under the old name are no longer found.
        /// </summary>
        private const string HasRegisteredKey = nameof(HasRegistered);
        private const bool HasRegisteredDefault = default;

        private const string HasBiometricLoginKey = nameof(HasBiometricLogin);
        private const bool HasBiometricLoginDefault = default;

        private const string HasSeenBenefitLimitsSwipeIntroKey = nameof(HasSeenBenefitLimitsSwipeIntro);
        private const bool HasSeenBenefitLimitsSwipeIntroDefault = default;

        private const string HasSeenIntroCardsKey = nameof(HasSeenIntroCards);
        private const bool HasSeenIntroCardsDefault = default;

        private const string HasSeenPdfTooltipKey = nameof(HasSeenPdfTooltip);
        private const bool HasSeenPdfTooltipDefault = default;

        private const string TermsAndConditionsDateKey = nameof(TermsAndConditionsDate);
        /// <summary>
        /// Dates are stored as long Unix seconds, so a zero default reads back as the epoch.
        /// </summary>
        private const long TermsAndConditionsDateDefault = default;

        private const string DismissedAlertIdKey = nameof(DismissedAlertId);
        private const int DismissedAlertIdDefault = default;

        private const string DismissedDependantManagementAlertsKey = nameof(DismissedDependantManagementAlerts);
        private const string DismissedDependantManagementAlertsDefault = "";

        private const string IsSecondaryFundKey = nameof(IsSecondaryFund);
        private const bool IsSecondaryFundDefault = default;

        private const string IsFundDeterminedKey = nameof(IsFundDetermined);
        private const bool IsFundDeterminedDefault = default;

        private const string ChangedPasswordDateKey = nameof(ChangedPasswordDate);
        private static readonly long ChangedPasswordDateDefault = default;

        private const string InboxAccessedDateKey = nameof(InboxAccessedDate);
        private static readonly long InboxAccessedDateDefault = default;

        private const string TokenExpiresKey = nameof(TokenExpires);
        private static readonly long TokenExpiresDefault = default;

        private const string IsHospitalOnlyKey = nameof(IsHospitalOnly);
        private static readonly bool IsHospitalOnlyDefault = default;

        private const string DontShowSignInFasterAgainKey = nameof(DontShowSignInFasterAgain);
        private static readonly bool DontShowSignInFasterAgainDefault = default;

        private const string HasUserTurnedOnRememberMfaKey = nameof(HasUserTurnedOnRememberMfa);
        private static readonly bool HasUserTurnedOnRememberMfaDefault = default;

        private const string HasCookieConsentKey = nameof(HasCookieConsent);
        private const bool HasCookieConsentDefault = default;

        /// <summary>
        /// These three flags and RefreshTokenLocal are not persisted; they reset to false or null
        /// with each new instance.
        /// </summary>
        public bool IsMediaInitialized { get; set; }

        public bool IsMembershipSuspended { get; set; }

        public bool HasAuthority { get; set; }

        /// <summary>
        /// An in-memory copy of the refresh token that lets GetRefreshToken skip a SecureStorage
        /// read.
        /// </summary>
        private string RefreshTokenLocal { get; set; }

        public UserSettings(Xamarin.Essentials.Interfaces.IPreferences preferences, Xamarin.Essentials.Interfaces.ISecureStorage secureStorage)
        {
            Preferences = preferences;
            SecureStorage = secureStorage;
        }

        public IPreferences Preferences { get; }

        public ISecureStorage SecureStorage { get; }

        public bool HasRegistered
        {
            get => Preferences.Get(HasRegisteredKey, HasRegisteredDefault);
            set => Preferences.Set(HasRegisteredKey, value);
        }

        public bool HasBiometricLogin
        {
            get => Preferences.Get(HasBiometricLoginKey, HasBiometricLoginDefault);
            set => Preferences.Set(HasBiometricLoginKey, value);
        }

        public bool HasSeenBenefitLimitsSwipeIntro
        {
            get => Preferences.Get(HasSeenBenefitLimitsSwipeIntroKey, HasSeenBenefitLimitsSwipeIntroDefault);
            set => Preferences.Set(HasSeenBenefitLimitsSwipeIntroKey, value);
        }

        public bool HasCookieConsent
        {
            get => Preferences.Get(HasCookieConsentKey, HasCookieConsentDefault);
            set => Preferences.Set(HasCookieConsentKey, value);
        }

        public bool HasSeenIntroCards
        {
            get => Preferences.Get(HasSeenIntroCardsKey, HasSeenIntroCardsDefault);
            set => Preferences.Set(HasSeenIntroCardsKey, value);
        }

        public bool HasSeenPdfTooltip
        {
            get => Preferences.Get(HasSeenPdfTooltipKey, HasSeenPdfTooltipDefault);
            set => Preferences.Set(HasSeenPdfTooltipKey, value);
        }

        /// <summary>
        /// Sub-second parts and the offset are dropped on write. For example, 12:00:00.750 at
        /// +10:00 reads back as 02:00:00 at offset zero, the same instant without the fraction.
        /// </summary>
        public DateTimeOffset TermsAndConditionsDate
        {
            get => DateTimeOffset.FromUnixTimeSeconds(Preferences.Get(TermsAndConditionsDateKey, TermsAndConditionsDateDefault));
            set
            {
                var date = value.ToUnixTimeSeconds();
                Preferences.Set(TermsAndConditionsDateKey, date);
            }
        }

        public DateTimeOffset ChangedPasswordDate
        {
            get => DateTimeOffset.FromUnixTimeSeconds(Preferences.Get(ChangedPasswordDateKey, ChangedPasswordDateDefault));
            set
            {
                var date = value.ToUnixTimeSeconds();
                Preferences.Set(ChangedPasswordDateKey, date);
            }
        }

        /// <summary>
        /// Zero and negative seconds both read as null, and writing null stores 0, so null
        /// round-trips. A date before the epoch also reads back as null.
        /// </summary>
        public DateTimeOffset? InboxAccessedDate
        {
            get
            {
                var date = Preferences.Get(InboxAccessedDateKey, InboxAccessedDateDefault);
                if (date <= 0)
                {
                    return null;
                }

                return DateTimeOffset.FromUnixTimeSeconds(date);
            }
            set
            {
                var date = value.HasValue ? value.Value.ToUnixTimeSeconds() : 0;
                Preferences.Set(InboxAccessedDateKey, date);
            }
        }

        /// <summary>
        /// An unset value reads as the epoch, which is earlier than any current time.
        /// </summary>
        public DateTimeOffset TokenExpires
        {
            get => DateTimeOffset.FromUnixTimeSeconds(Preferences.Get(TokenExpiresKey, TokenExpiresDefault));
            set
            {
                var date = value.ToUnixTimeSeconds();
                Preferences.Set(TokenExpiresKey, date);
            }
        }

        public bool IsHospitalOnly
        {
            get => Preferences.Get(IsHospitalOnlyKey, IsHospitalOnlyDefault);
            set => Preferences.Set(IsHospitalOnlyKey, value);
        }

        public async Task<string> GetAccessToken()
        {
            return await SecureStorage.GetAsync(AccessTokenKey);
        }

        public async Task SetAccessToken(string accessToken)
        {
            await SecureStorage.SetAsync(AccessTokenKey, accessToken);
        }

        /// <summary>
        /// Reads the memory copy first and falls back to SecureStorage when it is null or
        /// whitespace, as after a new instance. The fallback does not refill the cache, so each
        /// such call reads storage again.
        /// </summary>
        public async Task<string> GetRefreshToken()
        {
            var token = RefreshTokenLocal;
            if (string.IsNullOrWhiteSpace(token))
            {
                token = await SecureStorage.GetAsync(RefreshTokenKey);
            }

            return token;
        }

        /// <summary>
        /// The cache is set before the storage write is awaited, so a later GetRefreshToken sees
        /// the new token even while the write is pending or if it throws.
        /// </summary>
        public async Task SetRefreshToken(string refreshToken)
        {
            RefreshTokenLocal = refreshToken;
            await SecureStorage.SetAsync(RefreshTokenKey, refreshToken);
        }

        /// <summary>
        /// A missing or whitespace-only username is returned as null, so callers only need a null
        /// check.
        /// </summary>
        public async Task<string> GetUsername()
        {
            return (await SecureStorage.GetAsync(UsernameKey)) is string username && !string.IsNullOrWhiteSpace(username) ? username : null;
        }

        public async Task SetUsername(string username)
        {
            await SecureStorage.SetAsync(UsernameKey, username);
        }

        /// <summary>
        /// Missing or non-numeric text gives 0, e.g. "12345" gives 12345 and null gives 0. A stored
        /// 0 cannot be told apart from no value.
        /// </summary>
        public async Task<int> GetMembershipId()
        {
            return int.TryParse(await SecureStorage.GetAsync(MembershipIdKey), NumberStyles.Integer, CultureInfo.InvariantCulture, out var membershipId) ? membershipId : 0;
        }

        /// <summary>
        /// The invariant culture keeps the stored digits parseable by GetMembershipId on any device
        /// culture; SetPersonId relies on the same pairing.
        /// </summary>
        public async Task SetMembershipId(int membershipId)
        {
            await SecureStorage.SetAsync(MembershipIdKey, membershipId.ToString(CultureInfo.InvariantCulture));
        }

        public async Task<int> GetPersonId()
        {
            return int.TryParse(await SecureStorage.GetAsync(PersonIdKey), NumberStyles.Integer, CultureInfo.InvariantCulture, out var personId) ? personId : 0;
        }

        public async Task SetPersonId(int personId)
        {
            await SecureStorage.SetAsync(PersonIdKey, personId.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Creates the id lazily as 32 hex digits with no dashes (GUID format "N") and saves it.
        /// Later calls return the same value until the preference is cleared.
        /// </summary>
        public string GetDeviceId()
        {
            var deviceId = Preferences.Get(DeviceIdKey, DeviceIdDefault);
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                deviceId = Guid.NewGuid().ToString("N");
                Preferences.Set(DeviceIdKey, deviceId);
            }
            return deviceId;
        }

        /// <summary>
        /// Holds a single int, so recording a new dismissed alert replaces the previous one.
        /// </summary>
        public int DismissedAlertId
        {
            get => Preferences.Get(DismissedAlertIdKey, DismissedAlertIdDefault);
            set => Preferences.Set(DismissedAlertIdKey, value);
        }

        /// <summary>
        /// Stored as JSON text in Preferences. The getter returns null when the text is missing,
        /// blank or fails to deserialize, because the exception is swallowed. The setter ignores
        /// null, so assign an empty list to clear the stored alerts.
        /// </summary>
        public IList<DependantManagementAlert> DismissedDependantManagementAlerts
        {
            get
            {
                var json = Preferences.Get(DismissedDependantManagementAlertsKey, DismissedDependantManagementAlertsDefault);
                if (!string.IsNullOrWhiteSpace(json))
                {
                    try
                    {
                        return JsonSerializer.Deserialize<IList<DependantManagementAlert>>(json);
                    }
                    catch
                    {
                    }
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    Preferences.Set(DismissedDependantManagementAlertsKey, JsonSerializer.Serialize(value));
                }
            }
        }

        public bool IsSecondaryFund
        {
            get => Preferences.Get(IsSecondaryFundKey, IsSecondaryFundDefault);
            set => Preferences.Set(IsSecondaryFundKey, value);
        }

        /// <summary>
        /// Kept separate from IsSecondaryFund because both default to false: a false
        /// IsSecondaryFund alone cannot show whether the fund was ever set.
        /// </summary>
        public bool IsFundDetermined
        {
            get => Preferences.Get(IsFundDeterminedKey, IsFundDeterminedDefault);
            set => Preferences.Set(IsFundDeterminedKey, value);
        }

        /// <summary>
        /// A persisted opt-out flag that stays false until set.
        /// </summary>
        public bool DontShowSignInFasterAgain
        {
            get => Preferences.Get(DontShowSignInFasterAgainKey, DontShowSignInFasterAgainDefault);
            set => Preferences.Set(DontShowSignInFasterAgainKey, value);
        }

        /// <summary>
        /// Defaults to false until set, like the other flags here.
        /// </summary>
        public bool HasUserTurnedOnRememberMfa
        {
            get => Preferences.Get(HasUserTurnedOnRememberMfaKey, HasUserTurnedOnRememberMfaDefault);
            set => Preferences.Set(HasUserTurnedOnRememberMfaKey, value);
        }
    }

}
