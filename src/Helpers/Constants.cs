/*
 * Fixed UI strings: captions and tooltips for starting and stopping processing, the caption shown
 * while cancelling, and the lowercase keys for the api and file processing modes.
 */
namespace OCRReaderDesktopApp.Helpers
{
    static class Constants
    {
        public const string _START_PROCESSING = "Start Processing";
        public const string _START_PROCESSING_TOOLTIP = "Click to start processing images";
        public const string _STOP_PROCESSING = "Stop Processing";
        public const string _STOP_PROCESSING_TOOLTIP = "Click to stop processing images";
        public const string _CANCELLING = "Cancelling...";
        public const string _PROCESSING_MODE_API = "api";
        public const string _PROCESSING_MODE_FILE = "file";
    }
}
