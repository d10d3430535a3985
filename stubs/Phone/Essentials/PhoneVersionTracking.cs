// Version tracking (Xamarin.Essentials.Interfaces.IVersionTracking): the versions and builds of the app seen on this
// phone, kept through the app preferences, so every start adds the running version to the history.
using System.Linq;
using Xamarin.Essentials.Interfaces;

namespace Phone
{
    public class PhoneVersionTracking : IVersionTracking
    {
        const string VersionsKey = "VersionTracking.Versions";
        const string BuildsKey = "VersionTracking.Builds";

        readonly IPreferences _preferences;
        readonly IAppInfo _appInfo;

        public PhoneVersionTracking(IPreferences preferences, IAppInfo appInfo)
        {
            _preferences = preferences;
            _appInfo = appInfo;
        }

        public string CurrentVersion => _appInfo.VersionString;

        public string CurrentBuild => _appInfo.BuildString;

        /// <summary>Records the running version and build in the history, once each.</summary>
        public void Track()
        {
            Add(VersionsKey, CurrentVersion);
            Add(BuildsKey, CurrentBuild);
        }

        void Add(string key, string value)
        {
            var seen = _preferences.Get(key, string.Empty).Split('|', System.StringSplitOptions.RemoveEmptyEntries).ToList();
            if (!seen.Contains(value))
            {
                seen.Add(value);
                _preferences.Set(key, string.Join("|", seen));
            }
        }
    }
}
