// Stands for the Plugin.Fingerprint library's static entry point.
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        /// <summary>The phone's biometric sensor; set by the host.</summary>
        public static IFingerprint Current { get; set; }
    }
}
