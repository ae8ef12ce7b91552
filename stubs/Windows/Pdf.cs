// Stand-in for the Windows Runtime API on machines without it: Windows.Data.Pdf,
// handing on to Debian's poppler-utils (pdfinfo, pdftoppm).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Windows.Data.Pdf
{
    public sealed class PdfDocument
    {
        private readonly string _Path;

        private PdfDocument(string path, uint pageCount)
        {
            _Path = path;
            PageCount = pageCount;
        }

        public uint PageCount { get; }

        /// <summary>
        /// Opens the PDF file; fails when it is not one.
        /// </summary>
        public static Task<PdfDocument> LoadFromFileAsync(StorageFile file)
        {
            return Task.Run(() =>
            {
                string pages = ExternalTool.Run("pdfinfo", file.Path).Split('\n').First(x => x.StartsWith("Pages:"));
                return new PdfDocument(file.Path, uint.Parse(pages.Substring("Pages:".Length).Trim()));
            });
        }

        /// <summary>
        /// Gets the page at the zero-based index.
        /// </summary>
        public PdfPage GetPage(uint pageIndex)
        {
            return new PdfPage(_Path, pageIndex);
        }
    }

    public sealed class PdfPage : IDisposable
    {
        private readonly string _Path;
        private readonly uint _Index;

        internal PdfPage(string path, uint index)
        {
            _Path = path;
            _Index = index;
        }

        /// <summary>
        /// Writes the page into the stream as a PNG image.
        /// </summary>
        public Task RenderToStreamAsync(IRandomAccessStream outputStream)
        {
            return Task.Run(() =>
            {
                string imageRoot = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                string pageNumber = (_Index + 1).ToString();
                try
                {
                    ExternalTool.Run("pdftoppm", "-png", "-singlefile", "-f", pageNumber, "-l", pageNumber, _Path, imageRoot);
                    byte[] image = File.ReadAllBytes(imageRoot + ".png");
                    ((RandomAccessStream)outputStream).Stream.Write(image, 0, image.Length);
                }
                finally
                {
                    File.Delete(imageRoot + ".png");
                }
            });
        }

        public void Dispose()
        {
        }
    }
}
