/*
 * Configures the MvvmCross app at startup: it tracks the app version, registers service types by
 * their interfaces, and then sets AppStart as the custom start.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Services;
using Fusion.MobileHealthFund.Core.ViewModels;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using Polly;
using Polly.Registry;
using Xamarin.Essentials.Interfaces;

namespace Fusion.MobileHealthFund.Core
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {

            Mvx.IoCProvider.GetSingleton<IVersionTracking>().Track();

            // Services are registered lazily, so each one is built on its first resolve.
            CreatableTypes().EndingWith("Service").AsInterfaces().RegisterAsLazySingleton();

            RegisterCustomAppStart<AppStart>();
        }
    }
}
