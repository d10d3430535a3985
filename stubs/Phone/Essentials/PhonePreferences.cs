// The phone's app preferences (Xamarin.Essentials.Interfaces.IPreferences), kept in preferences.json in the app-data folder.
using Xamarin.Essentials.Interfaces;

namespace Phone
{
    public class PhonePreferences : IPreferences
    {
        /// <summary>
        /// There are no sharedName overloads here, so every key shares this one file.
        /// </summary>
        readonly JsonFileStore _store = new JsonFileStore("preferences.json");

        public string Get(string key, string defaultValue) => _store.Get(key, defaultValue);
        public bool Get(string key, bool defaultValue) => _store.Get(key, defaultValue);
        public int Get(string key, int defaultValue) => _store.Get(key, defaultValue);
        public long Get(string key, long defaultValue) => _store.Get(key, defaultValue);

        public void Set(string key, string value) => _store.Set(key, value);
        public void Set(string key, bool value) => _store.Set(key, value);
        public void Set(string key, int value) => _store.Set(key, value);
        public void Set(string key, long value) => _store.Set(key, value);
    }
}
