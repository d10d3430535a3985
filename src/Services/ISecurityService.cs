namespace Fusion.MobileHealthFund.Core.Services
{
    /// <summary>
    /// Implemented by the platform: the device and install checks AppStart makes before the first
    /// screen.
    /// </summary>
    public interface ISecurityService
    {
        bool IsRunningOnEmulator();

        bool InDebugMode();

        bool IsRooted();

        bool InstalledFromStore();
    }
}
