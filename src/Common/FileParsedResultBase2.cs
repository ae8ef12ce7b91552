using OCRReaderDesktopApp.Helpers;

namespace Common
{
    /// <summary>
    /// One parsed result of an OCR.space-style result.
    /// </summary>
    public class FileParsedResultBase2
    {
        public Overlay TextOverlay { get; set; }

        public string ParsedText { get; set; }

        public string ErrorMessage { get; set; }

        public string ErrorDetails { get; set; }
    }
}
