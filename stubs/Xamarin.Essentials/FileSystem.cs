// Stands for Xamarin.Essentials' FileSystem: the app's private folders. They are real folders under the app-data
// folder: the environment variable APP_DATA_DIR if set, else ./.appdata under the current directory.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>The app-data folder itself.</summary>
        public static string AppDataDirectory => Folder(null);

        public static string CacheDirectory => Folder("cache");

        static string Folder(string name)
        {
            var root = Environment.GetEnvironmentVariable("APP_DATA_DIR");
            if (string.IsNullOrWhiteSpace(root))
            {
                root = Path.Combine(Directory.GetCurrentDirectory(), ".appdata");
            }
            var path = Path.GetFullPath(name == null ? root : Path.Combine(root, name));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
