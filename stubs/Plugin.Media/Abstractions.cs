// Stands for the Plugin.Media library's abstractions: the camera interface, the photo options and
// the taken file, with only the members the core uses.
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }

        /// <summary>The taken photo, or null when the user cancels the camera.</summary>
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public bool SaveMetaData { get; set; } = true;
    }

    public enum PhotoSize
    {
        Full,
        Large
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
