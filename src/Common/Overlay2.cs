using OCRReaderDesktopApp.Helpers;

namespace Common
{
    /// <summary>
    /// The text overlay held in FileParseResultModel.ParsedJSON.
    /// </summary>
    public class Overlay2
    {
        public Overlay TextOverlay { get; set; }
    }
}
