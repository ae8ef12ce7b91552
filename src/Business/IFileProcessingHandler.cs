/*
 * Declares the single entry point that runs file processing on a BackgroundWorker.
 */
using System.ComponentModel;
namespace OCRReaderDesktopApp.Business
{
    internal interface IFileProcessingHandler
    {
        void StartProcessingFiles(BackgroundWorker worker);
    }
}
