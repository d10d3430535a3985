using System.IO;

namespace Fusion.MobileHealthFund.Core.Services
{
    /// <summary>
    /// Implemented by the platform: reads a picked PDF into memory for upload and preview.
    /// </summary>
    public interface IPdfSupportService
    {
        MemoryStream GetImageStream(Stream stream, string fileName, string fullPath);
    }
}
