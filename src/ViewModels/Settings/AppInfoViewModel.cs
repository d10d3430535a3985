/*
 * Collects label/value rows for an app info screen. Initialize appends the app version, build and
 * OS version from Xamarin.Essentials, then camera and when-in-use location permission status, to
 * the list held in AppInfoProperties. The rows are added to that list in place without going
 * through the setter, so no property change notification is raised for them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using Xamarin.Essentials;

namespace Fusion.MobileHealthFund.Core.ViewModels.Settings
{
	[AllowAnonymousAccess]
	public class AppInfoViewModel : BaseViewModel
	{
		private IList<AppInfoProperty> _appInfoProperties = new List<AppInfoProperty>();

		public AppInfoViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
		{
		}

		public override string Title => Resources.AppInfo;

		public override string ScreenName => "app_info";

		public IList<AppInfoProperty> AppInfoProperties
		{
			get => _appInfoProperties;
			private set
			{
				// Assigning the same list instance returns early without raising a change
				// notification.
				if (Equals(_appInfoProperties, value))
					return;

				_appInfoProperties = value;
				RaisePropertyChanged(() => AppInfoProperties);
			}
		}

		public override async Task Initialize()
		{
			await base.Initialize();

			var osVersion = DeviceInfo.VersionString;
			var version = VersionTracking.CurrentVersion;
			var build = VersionTracking.CurrentBuild;

			AppInfoProperties.Add(new AppInfoProperty
			{
				Property = "App version",
				Value = version
			});

			AppInfoProperties.Add(new AppInfoProperty
			{
				Property = "Build version",
				Value = build
			});

			AppInfoProperties.Add(new AppInfoProperty
			{
				Property = "OS version",
				Value = osVersion
			});

			// Any exception from a permission check is swallowed. If the camera check throws,
			// neither permission row is added; if only the location check throws, the camera row
			// stays.
			try
			{
				var cameraPermissionStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
				// Only Granted shows Enabled; every other status, such as Denied or Unknown, shows
				// Disabled.
				AppInfoProperties.Add(new AppInfoProperty
				{
					Property = "Camera permissions",
					Value = cameraPermissionStatus == PermissionStatus.Granted ? "Enabled" : "Disabled"
				});

			    var locationPermissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
			    AppInfoProperties.Add(new AppInfoProperty
			    {
			        Property = "Location permissions",
			        Value = locationPermissionStatus == PermissionStatus.Granted ? "Enabled" : "Disabled"
			    });
			}
			catch
			{
			    // Ignored
			}
		}
	}
}
