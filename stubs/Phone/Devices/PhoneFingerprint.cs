// Stand-in for the phone's biometric sensor (Plugin.Fingerprint): a phone with a fingerprint sensor
// and an enrolled finger; the touch is the user's answer on the console.
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Phone
{
    public class PhoneFingerprint : IFingerprint
    {
        /// <summary>
        /// In this stub availability is always Available and allowAlternativeAuthentication is
        /// ignored, unlike Plugin.Fingerprint, which asks the device whether a sensor exists and a
        /// finger is enrolled.
        /// </summary>
        public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false)
            => Task.FromResult(FingerprintAvailability.Available);

        public Task<AuthenticationType> GetAuthenticationTypeAsync()
            => Task.FromResult(AuthenticationType.Fingerprint);

        public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig)
        {
            PhoneConsole.Show(authRequestConfig.Title);
            PhoneConsole.Show(authRequestConfig.Reason);
            while (true)
            {
                var answer = ((await PhoneConsole.Ask("Touch the sensor: (y = recognised / n = not recognised / c = cancel)")) ?? string.Empty).Trim().ToLowerInvariant();
                switch (answer)
                {
                    case "y":
                        return new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Succeeded };
                    case "n":
                        return new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Failed };
                    case "c":
                        return new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Canceled };
                }
            }
        }
    }
}
