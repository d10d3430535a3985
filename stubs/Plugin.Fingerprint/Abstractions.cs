// Stands for the Plugin.Fingerprint library's abstractions: the biometric sensor interface and the
// types it takes and returns, with only the members the core uses.
using System.Threading.Tasks;

namespace Plugin.Fingerprint.Abstractions
{
    /// <summary>
    /// Unlike the library's interface, this one has no IsAvailableAsync.
    /// </summary>
    public interface IFingerprint
    {
        Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false);
        Task<AuthenticationType> GetAuthenticationTypeAsync();
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig);
    }

    /// <summary>
    /// The library's CancelTitle, FallbackTitle and other prompt options are absent here.
    /// </summary>
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
        public bool AllowAlternativeAuthentication { get; set; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
        public FingerprintAuthenticationResultStatus Status { get; set; }
        public string ErrorMessage { get; set; }
    }

    public enum FingerprintAuthenticationResultStatus
    {
        Unknown,
        Succeeded,
        Failed,
        Canceled,
        TooManyAttempts,
        Denied,
        UnknownError
    }

    /// <summary>
    /// The library also has NoImplementation, NoApi, NoSensor and Unknown.
    /// </summary>
    public enum FingerprintAvailability
    {
        Available,
        NoFingerprint,
        NoPermission,
        Denied
    }

    public enum AuthenticationType
    {
        None,
        Fingerprint,
        Face
    }
}
