/*
 * Bundles the navigation, data, settings, dialog, device and helper services into one interface,
 * so each view model takes a single constructor argument and hands it to its base class. Derived
 * view models may also read members directly, as ClaimSearchViewModel and DependantDetailViewModel
 * do with NavigationService.
 */
using Acr.UserDialogs;
using MvvmCross.Navigation;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Services;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    /// <summary>
    /// The shared services every view model receives through one constructor argument.
    /// </summary>
    public interface IBvmConstructor
    {
        IMvxNavigationService NavigationService { get; }

        IAnalyticsService AnalyticsService { get; }

        IDataService DataService { get; }

        IGlobalSettings GlobalSettings { get; }

        IUserSettings UserSettings { get; }

        IUserDialogs UserDialogs { get; }

        IPermissions Permissions { get; }

        IDeviceInfo DeviceInfo { get; }

        IConnectivity Connectivity { get; }

        IVersionTracking VersionTracking { get; }

        IBrowser Browser { get; }

        IEmail Email { get; }

        IPhoneDialer PhoneDialer { get; }

        IClipboard Clipboard { get; }

        ILauncher Launcher { get; }

        ICreditCardHelper CreditCardHelper { get; }

        IFilePicker FilePicker { get; }

        ICrashService CrashService { get; }

        IAuthenticationHelper AuthenticationHelper { get; }

        IMediaPicker MediaPicker { get; }
    }
}
