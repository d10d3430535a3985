// Stand-in for the phone's camera (Plugin.Media): the photo taken is an image file the user names.
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Phone
{
    public class PhoneMedia : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        /// <summary>An empty answer closes the camera without a photo (null).</summary>
        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            PhoneConsole.Show("Camera is open.");
            while (true)
            {
                var path = ((await PhoneConsole.Ask("Path of the image file the camera takes (empty = cancel):")) ?? string.Empty).Trim();
                if (path.Length == 0)
                {
                    return null;
                }
                if (File.Exists(path))
                {
                    return new MediaFile(Path.GetFullPath(path));
                }
                PhoneConsole.Show("No such file: " + path);
            }
        }
    }
}
