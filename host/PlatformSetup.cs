/*
 * Builds a new MvvmCross container and makes it the global provider. It then fills the container
 * with the phone's services, navigation and the core's helper classes, and finally creates and
 * initialises the App. Everything that resolves from Mvx.IoCProvider depends on Register having
 * run first; the host runs it on its main thread and waits for it to finish.
 */
using Acr.UserDialogs;
using Fusion.MobileHealthFund.Core;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Services;
using Fusion.MobileHealthFund.Core.ViewModels;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Phone;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.PayCards;
using Xamarin.Essentials.Interfaces;

namespace Fusion.MobileHealthFund.Host
{
    /// <summary>
    /// What a phone platform's setup does: registers the platform's services and the core classes
    /// it hands to the core by their interfaces, then initialises the app.
    /// </summary>
    public static class PlatformSetup
    {
        /// <summary>
        /// Because it replaces Mvx.IoCProvider with a fresh container, calling it again drops every
        /// singleton registered before.
        /// </summary>
        public static void Register(IMvxViewPresenter presenter)
        {
            var ioc = new MvxIoCContainer();
            Mvx.IoCProvider = ioc;

            // The phone.
            ioc.RegisterSingleton<IMvxViewPresenter>(presenter);
            // Instances already built are registered as they are; LazyConstruct types are built at
            // their first resolve, with constructor arguments taken from the container by then.
            ioc.RegisterSingleton<IPreferences>(new PhonePreferences());
            ioc.RegisterSingleton<ISecureStorage>(new PhoneSecureStorage());
            ioc.LazyConstructAndRegisterSingleton<IAppInfo, PhoneAppInfo>();
            ioc.LazyConstructAndRegisterSingleton<IVersionTracking, PhoneVersionTracking>();
            ioc.LazyConstructAndRegisterSingleton<IDeviceInfo, PhoneDeviceInfo>();
            ioc.LazyConstructAndRegisterSingleton<IConnectivity, PhoneConnectivity>();
            ioc.RegisterSingleton<IPermissions>(new PhonePermissions());
            ioc.LazyConstructAndRegisterSingleton<IBrowser, PhoneBrowser>();
            ioc.LazyConstructAndRegisterSingleton<IEmail, PhoneEmail>();
            ioc.LazyConstructAndRegisterSingleton<IPhoneDialer, PhonePhoneDialer>();
            ioc.LazyConstructAndRegisterSingleton<IClipboard, PhoneClipboard>();
            ioc.LazyConstructAndRegisterSingleton<ILauncher, PhoneLauncher>();
            ioc.LazyConstructAndRegisterSingleton<IFilePicker, PhoneFilePicker>();
            ioc.LazyConstructAndRegisterSingleton<IMediaPicker, PhoneMediaPicker>();
            // The plugin's static instance and the container registration are the same object, so
            // code reaching it either way gets the same dialogs, and the same holds for
            // fingerprint and media below.
            UserDialogs.Instance = new ConsoleUserDialogs();
            ioc.RegisterSingleton(UserDialogs.Instance);
            CrossFingerprint.Current = new PhoneFingerprint();
            ioc.RegisterSingleton(CrossFingerprint.Current);
            CrossMedia.Current = new PhoneMedia();
            ioc.RegisterSingleton(CrossMedia.Current);
            ioc.LazyConstructAndRegisterSingleton<IPayCardsRecognizerService, PhoneCardScanner>();
            ioc.LazyConstructAndRegisterSingleton<ISecurityService, PhoneSecurity>();
            ioc.LazyConstructAndRegisterSingleton<ICrashService, PhoneCrashLog>();
            ioc.LazyConstructAndRegisterSingleton<IAnalyticsService, PhoneAnalytics>();
            ioc.LazyConstructAndRegisterSingleton<IDigitalCardService, PhoneNfc>();
            ioc.LazyConstructAndRegisterSingleton<ISmsListenerService, PhoneSmsListener>();
            ioc.LazyConstructAndRegisterSingleton<IPdfSupportService, PhonePdfSupport>();
            ioc.LazyConstructAndRegisterSingleton<ILocalFileProvider, PhoneDownloads>();

            // Navigation.
            ioc.LazyConstructAndRegisterSingleton<IMvxViewModelLoader, MvxViewModelLoader>();
            ioc.LazyConstructAndRegisterSingleton<IMvxNavigationService, MvxNavigationService>();

            // The core's classes that the platform hands in.
            ioc.LazyConstructAndRegisterSingleton<IUserSettings, UserSettings>();
            ioc.LazyConstructAndRegisterSingleton<IGlobalSettings, GlobalSettings>();
            ioc.LazyConstructAndRegisterSingleton<ICreditCardHelper, CreditCardHelper>();
            ioc.LazyConstructAndRegisterSingleton<IBvmConstructor, BvmConstructor>();
            ioc.LazyConstructAndRegisterSingleton<IAuthenticationHelper, AuthenticationHelper>();
            ioc.LazyConstructAndRegisterSingleton<IDeepLinkHelper, DeepLinkHelper>();
            // RoutingFacade is registered under its own class, so it is resolved by that type
            // rather than by an interface.
            ioc.LazyConstructAndRegisterSingleton<RoutingFacade, RoutingFacade>();

            // The App is registered before Initialize runs, so anything resolved during
            // initialisation can already find IMvxApplication.
            var app = new App();
            ioc.RegisterSingleton<IMvxApplication>(app);
            app.Initialize();
        }
    }
}
