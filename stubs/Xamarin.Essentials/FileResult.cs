// Stands for Xamarin.Essentials' FileResult and picker options: a file the user picked, read from disk.
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FilePickerFileType
    {
        FilePickerFileType(params string[] extensions)
        {
            Extensions = extensions;
        }

        public static FilePickerFileType Pdf { get; } = new FilePickerFileType(".pdf");

        /// <summary>The file extensions of this type.</summary>
        public string[] Extensions { get; }
    }

    public class PickOptions
    {
        public FilePickerFileType FileTypes { get; set; }
    }
}
