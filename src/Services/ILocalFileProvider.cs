using System.IO;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.Services
{
    /// <summary>
    /// Implemented by the platform: gives the member a copy of a file in the device's downloads.
    /// </summary>
    public interface ILocalFileProvider
    {
        Task AddToDownloads(FileInfo fileInfo);
    }
}
