// The phone's secure storage (Xamarin.Essentials.Interfaces.ISecureStorage). A stand-in: the values are kept as
// PLAIN TEXT in secure-storage.json in the app-data folder, not encrypted as a phone's keychain/keystore would.
using System;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Phone
{
    public class PhoneSecureStorage : ISecureStorage
    {
        readonly JsonFileStore _store = new JsonFileStore("secure-storage.json");

        /// <summary>The stored value, or null when there is none.</summary>
        public Task<string> GetAsync(string key) => Task.FromResult(_store.Get<string>(key, null));

        public Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            _store.Set(key, value);
            return Task.CompletedTask;
        }
    }
}
