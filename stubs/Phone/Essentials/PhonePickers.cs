// The phone's file and photo pickers (Xamarin.Essentials.Interfaces.IFilePicker, IMediaPicker): the user types the
// path of a file on this machine; an empty answer cancels (null). A path that is not an existing file (or not of the
// file type asked for) is refused and asked again.
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Phone
{
    public class PhoneFilePicker : IFilePicker
    {
        public Task<FileResult> PickAsync(PickOptions options)
        {
            var extensions = options?.FileTypes?.Extensions;
            var kind = extensions == null ? "a file" : $"a {string.Join("/", extensions)} file";
            return PathPicker.Pick($"Pick {kind}: type its path (empty to cancel)", extensions);
        }
    }

    public class PhoneMediaPicker : IMediaPicker
    {
        public Task<FileResult> PickPhotoAsync() => PathPicker.Pick("Pick a photo: type its path (empty to cancel)", null);
    }

    static class PathPicker
    {
        public static async Task<FileResult> Pick(string prompt, string[] extensions)
        {
            while (true)
            {
                var path = (await PhoneConsole.Ask(prompt))?.Trim().Trim('"');
                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }
                if (!File.Exists(path))
                {
                    PhoneConsole.Show($"No such file: {path}");
                }
                else if (extensions != null && !extensions.Contains(Path.GetExtension(path).ToLowerInvariant()))
                {
                    PhoneConsole.Show($"Not {string.Join("/", extensions)}: {path}");
                }
                else
                {
                    return new FileResult(Path.GetFullPath(path));
                }
            }
        }
    }
}
