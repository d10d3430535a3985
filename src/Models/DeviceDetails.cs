/*
 * Describes the app and the device for a person: app version and build, model, OS version and
 * platform, all as strings.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class DeviceDetails
    {
        public string PersonId { get; set; }

        public string AppVersion { get; set; }

        public string AppBuildVersion { get; set; }

        public string Model { get; set; }

        public string OsVersion { get; set; }

        public string Platform { get; set; }
    }
}
