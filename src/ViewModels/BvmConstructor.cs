/*
 * Bundles the services a view model needs into one object, so a view model constructor takes a
 * single parameter. BenefitViewModel, for example, reads its navigation and analytics services
 * from it and hands the rest to its base class. The constructor stores each of the twenty services
 * in a matching get-only property. Values are kept exactly as passed, with no checks or defaults,
 * and never change afterwards.
 */
using Acr.UserDialogs;
using MvvmCross.Navigation;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Services;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Fusion.MobileHealthFund.Core.ViewModels
{
    public class BvmConstructor : IBvmConstructor
    {
        /// <summary>
        /// Whoever builds this object must supply every service. A null argument is stored as null
        /// and only shows up when a view model uses that property.
        /// </summary>
        public BvmConstructor(
            IMvxNavigationService navigationService,
            IAnalyticsService analyticsService,
            IDataService dataService,
            IGlobalSettings globalSettings,
            IUserSettings userSettings,
            IUserDialogs userDialogs,
            IPermissions permissions,
            IDeviceInfo deviceInfo,
            IConnectivity connectivity,
            IVersionTracking versionTracking,
            IBrowser browser,
            IEmail email,
            IPhoneDialer phoneDialer,
            IClipboard clipboard,
            ILauncher launcher,
            ICreditCardHelper creditCardHelper,
            IFilePicker filePicker,
            ICrashService crashService,
            IAuthenticationHelper authenticationHelper,
            IMediaPicker mediaPicker)
        {
            NavigationService = navigationService;
            AnalyticsService = analyticsService;
            DataService = dataService;
            GlobalSettings = globalSettings;
            UserSettings = userSettings;
            UserDialogs = userDialogs;
            Permissions = permissions;
            DeviceInfo = deviceInfo;
            Connectivity = connectivity;
            VersionTracking = versionTracking;
            Browser = browser;
            Email = email;
            PhoneDialer = phoneDialer;
            Clipboard = clipboard;
            Launcher = launcher;
            CreditCardHelper = creditCardHelper;
            FilePicker = filePicker;
            CrashService = crashService;
            AuthenticationHelper = authenticationHelper;
            MediaPicker = mediaPicker;
        }

        /// <summary>
        /// Each of these properties returns the instance given to the constructor. Consumers share
        /// these objects rather than getting their own copies.
        /// </summary>
        public IMvxNavigationService NavigationService { get; }

        public IAnalyticsService AnalyticsService { get; }

        public IDataService DataService { get; }

        public IGlobalSettings GlobalSettings { get; }

        public IUserSettings UserSettings { get; }

        public IUserDialogs UserDialogs { get; }

        public IPermissions Permissions { get; }

        public IDeviceInfo DeviceInfo { get; }

        public IConnectivity Connectivity { get; }

        public IVersionTracking VersionTracking { get; }

        public IBrowser Browser { get; }

        public IEmail Email { get; }

        public IPhoneDialer PhoneDialer { get; }

        public IClipboard Clipboard { get; }

        public ILauncher Launcher { get; }

        public ICreditCardHelper CreditCardHelper { get; }

        public IFilePicker FilePicker { get; }

        public ICrashService CrashService { get; }

        public IAuthenticationHelper AuthenticationHelper { get; }

        public IMediaPicker MediaPicker { get; }
    }
}
