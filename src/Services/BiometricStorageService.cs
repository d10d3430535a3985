/*
 * Stores one secret per username in secure storage under a key derived from the username, and
 * hands it back only after the device's biometric check succeeds. Deleting blanks the entry
 * instead of removing it.
 */
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials.Interfaces;

namespace Fusion.MobileHealthFund.Core.Services
{
    /// <summary>
    /// Keeps one secret per username in secure storage. Reading it back needs a successful
    /// fingerprint (or face) check first.
    /// </summary>
    public class BiometricStorageService : IBiometricStorageService
    {
        private readonly ISecureStorage _secureStorage;
        private readonly IFingerprint _fingerprint;

        public BiometricStorageService(ISecureStorage secureStorage, IFingerprint fingerprint)
        {
            _secureStorage = secureStorage;
            _fingerprint = fingerprint;
        }

        /// <summary>
        /// For example, username "member01" gives the key "BiometricStorage_member01". All three
        /// methods build the key the same way.
        /// </summary>
        static string Key(string username) => $"BiometricStorage_{username}";

        public async Task<bool> DeletePasswordForUsername(string username)
        {
            var existing = await _secureStorage.GetAsync(Key(username));
            if (string.IsNullOrEmpty(existing))
            {
                return false;
            }

            // Blanking is enough here because Get and Delete both treat an empty value as no
            // entry.
            await _secureStorage.SetAsync(Key(username), string.Empty);
            return true;
        }

        public async Task<bool> SetPasswordForUsername(string username, string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }

            await _secureStorage.SetAsync(Key(username), password);
            return true;
        }

        public async Task<string> GetPasswordForUsername(string username)
        {
            var stored = await _secureStorage.GetAsync(Key(username));
            if (string.IsNullOrEmpty(stored))
            {
                return null;
            }

            // The prompt appears only when something is stored. A failed or cancelled check
            // returns null, the same result as no entry.
            var result = await _fingerprint.AuthenticateAsync(new AuthenticationRequestConfiguration("Secure login", "Confirm it's you to sign in"));
            return result.Authenticated ? stored : null;
        }
    }
}
