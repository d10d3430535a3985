// A small key/value store kept in a JSON file in the app-data folder (Xamarin.Essentials.FileSystem.AppDataDirectory):
// loaded when created and written back on each change, so the next start of the app sees the same values.
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xamarin.Essentials;

namespace Phone
{
    class JsonFileStore
    {
        readonly string _path;
        readonly JsonObject _values;

        public JsonFileStore(string fileName)
        {
            _path = Path.Combine(FileSystem.AppDataDirectory, fileName);
            _values = File.Exists(_path) ? JsonNode.Parse(File.ReadAllText(_path)) as JsonObject ?? new JsonObject() : new JsonObject();
        }

        /// <summary>The stored value, or defaultValue when the key is missing or holds another type.</summary>
        public T Get<T>(string key, T defaultValue)
        {
            lock (_values)
            {
                try
                {
                    return _values[key] is JsonValue value ? value.GetValue<T>() : defaultValue;
                }
                catch (System.Exception e) when (e is System.InvalidOperationException || e is System.FormatException)
                {
                    return defaultValue;
                }
            }
        }

        /// <summary>Stores the value (null removes the key) and writes the file.</summary>
        public void Set<T>(string key, T value)
        {
            lock (_values)
            {
                if (value == null)
                {
                    _values.Remove(key);
                }
                else
                {
                    // Kept as JSON elements, as after loading, so an int written now reads back as a long too.
                    _values[key] = JsonValue.Create(JsonSerializer.SerializeToElement(value));
                }
                File.WriteAllText(_path, _values.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
        }
    }
}
