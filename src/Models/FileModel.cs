/*
 * Holds a file in several forms (raw bytes, an open stream, a stream factory and a PDF memory
 * stream) alongside its name, size and a PDF flag. Every setter returns early on an equal value
 * and otherwise notifies through the base model. Nothing here keeps these forms or the size in
 * step with each other, so whoever fills one form must also set any others that readers expect.
 */
using System;
using System.IO;
using System.Threading.Tasks;
namespace Fusion.MobileHealthFund.Core.Models
{
    public class FileModel : BaseModel
    {
        #region Properties
        private string fileName;
        public string FileName
        {
            get => fileName;
            set
            {
                // Ordinal comparison treats names that differ only by case as different, so such a
                // rename still notifies.
                if (string.Equals(fileName, value, StringComparison.Ordinal))
                    return;

                fileName = value;
                RaisePropertyChanged(nameof(FileName));
            }
        }

        private byte[] data;
        public byte[] Data
        {
            get => data;
            set
            {
                // Arrays compare by reference, so assigning a new array holding identical bytes
                // still notifies.
                if (Equals(data, value))
                    return;

                data = value;
                RaisePropertyChanged(nameof(Data));
            }
        }

        /// <summary>
        /// Invoking this factory yields a stream when one is needed; two delegates compare equal
        /// when they wrap the same method and target.
        /// </summary>
        private Func<Task<Stream>> getStream;
        public Func<Task<Stream>> GetStream
        {
            get => getStream;
            set
            {
                if (Equals(getStream, value))
                    return;

                getStream = value;
                RaisePropertyChanged(nameof(GetStream));
            }
        }

        private Stream stream;
        public Stream Stream
        {
            get => stream;
            set
            {
                if (Equals(stream, value))
                    return;

                stream = value;
                RaisePropertyChanged(nameof(Stream));
            }
        }

        private MemoryStream pdfMemoryStream;
        public MemoryStream PdfMemoryStream
        {
            get => pdfMemoryStream;
            set
            {
                if (Equals(pdfMemoryStream, value))
                    return;

                pdfMemoryStream = value;
                RaisePropertyChanged(nameof(PdfMemoryStream));
            }
        }

        bool isPdf;
        public bool IsPdf
        {
            get => isPdf;
            set
            {
                if (isPdf == value)
                    return;
                isPdf = value;
                RaisePropertyChanged(nameof(IsPdf));
            }
        }

        long fileSize;
        public long FileSize
        {
            get => fileSize;
            set
            {
                if (fileSize == value)
                    return;
                fileSize = value;
                RaisePropertyChanged(nameof(FileSize));
            }
        }
        #endregion
    }
}
