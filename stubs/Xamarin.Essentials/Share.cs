// Stands for Xamarin.Essentials' Share: the phone's share sheet. The console phone prints what is shared.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            PhoneScreen.Show($"Share {request.Title}: {request.File?.FullPath}");
            return Task.CompletedTask;
        }
    }
}
