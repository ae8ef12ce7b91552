/*
 * Holds one progress update: an image-processed flag, a status message, a processing mode and two
 * API URL strings.
 */
namespace OCRReaderDesktopApp.Model
{
    sealed class WorkerProgressModel
    {
        internal bool IsImageProcessed { get; set; }
        internal string StatusMessage { get; set; }
        internal string ProcessingMode { get; set; }
        internal string APIURL1InUse { get; set; }
        internal string APIURL2InUse { get; set; }
    }
}
