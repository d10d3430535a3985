namespace Fusion.MobileHealthFund.Core.Helpers
{
    /// <summary>
    /// Switches for UI test runs. All are off in the app: submissions go to the server, and the
    /// image pickers show the real picker.
    /// </summary>
    public static class UITestHelper
    {
        /// <summary>Submissions are faked instead of sent.</summary>
        public static bool IsFakeSubmit { get; set; }

        /// <summary>A faked payment reports success.</summary>
        public static bool IsPaymentSuccessSubmit { get; set; }

        /// <summary>An image file name used instead of the picker's.</summary>
        public static string TestImage { get; set; }

        /// <summary>Document bytes used instead of a picked PDF.</summary>
        public static byte[] FakePdfData { get; set; }
    }
}
