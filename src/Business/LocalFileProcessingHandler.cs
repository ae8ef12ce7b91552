/*
 * Runs the folder-driven processing loop: list files with allowed extensions in ImagesFolder,
 * parse each with the inherited ProcessFileForParsing, and write the outcome to a text file beside
 * it. The model passed to parsing is built from the local file alone: its path, plus a language
 * code and overlay flag derived from the file name. The inner loop polls and waits CoolingPeriod.
 * Any exception restarts it from the outer loop after a wait, and nothing is written for the files
 * of that pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Search;
using OCRReaderDesktopApp.Helpers;
using OCRReaderDesktopApp.Model;
using Common;

namespace OCRReaderDesktopApp.Business
{
    internal sealed class LocalFileProcessingHandler : FileProcessingHandlerAbstract
    {
        public LocalFileProcessingHandler()
        {
            processingMode = "File";
        }

        public override void StartProcessingFiles(BackgroundWorker worker)
        {
            while (!worker.CancellationPending)
            {
                try
                {
                    // Split on commas with no trimming, so ".jpg,.png" gives .jpg and .png, while
                    // ".jpg, .png" keeps a leading space on the second entry. The setting is read
                    // again only when the outer loop restarts.
                    List<string> allowedExtensions = Settings.AllowedExtensions.Split(',').ToList();


                    while (!worker.CancellationPending)
                    {
                        _Worker = worker;
                        UpdateProgress(false, "Checking for files in local images folder ...", "Idle");

                        QueryOptions queryOptions = new QueryOptions(CommonFileQuery.DefaultQuery, allowedExtensions);
                        // Fetches at most _maxNoOfFilesAtATime matching files per poll, starting
                        // from index 0.
                        IReadOnlyList<StorageFile> localFiles = ImagesFolder.CreateFileQueryWithOptions(queryOptions).GetFilesAsync(0, _maxNoOfFilesAtATime).AsTask().GetAwaiter().GetResult();

                        if (localFiles != null && localFiles.Count > 0)
                        {

                            for (int i = 0; i < localFiles.Count; i++)
                            {
                                StorageFile sf = localFiles[i];
                                // Names containing any of these words, such as a _Error.txt
                                // output, are skipped. Contains is case-sensitive, so
                                // Scan_Error.png is skipped but scan_error.png is not.
                                if (!sf.Name.Contains("UnderProcessing") && !sf.Name.Contains("Processed") && !sf.Name.Contains("Error") )
                                {

                                    string fileNameWOExtension = Path.GetFileNameWithoutExtension(sf.Name);
                                    string ext = Path.GetExtension(sf.Name);

                                    string languageCode = CommonMethods.ExtractLanguageCodeFromFileName(fileNameWOExtension);
                                    bool isOverlayReq = CommonMethods.IsOverlayRequiredForFile(fileNameWOExtension);
                                    FileDetailsModel file = new FileDetailsModel();
                                    file.AllowedPages = 999;
                                    file.FilePath = sf.Path;
                                    file.IsOverlayRequired = isOverlayReq;
                                    file.Language = new LanguageModel { LanguageCode = languageCode };

                                    UpdateFileResultsModel updateFileResult = new UpdateFileResultsModel();
                                    // Fills updateFileResult through ref; no FileId is set here,
                                    // because the outcome goes to a local text file rather than to
                                    // the server.
                                    ProcessFileForParsing(sf, file, ext, ref updateFileResult);

                                    WriteResultsInFile(fileNameWOExtension, updateFileResult);
                                }
                            }
                        }

                        Task.Delay(Convert.ToInt32(Settings.CoolingPeriod)).GetAwaiter().GetResult();
                    }
                }
                catch (Exception exc)
                {
                    Logger.WriteInformationLog("Fatal error occurred in processing the files. Restarting the process...");
                    Logger.WriteErrorLog(exc);
                    UpdateProgress(false, "Error occurred. Restarting processing. Check logs for details...", "idle");
                    Task.Delay(Convert.ToInt32(Settings.CoolingPeriod)).GetAwaiter().GetResult();
                }
            }
        }

        /// <summary>
        /// Writes name_Error.txt when the whole result is errored and name_Result.txt otherwise,
        /// replacing any earlier file of that name in ImagesFolder.
        /// </summary>
        private void WriteResultsInFile(string processedFileNameWOExtension, UpdateFileResultsModel updateFileResultsModel)
        {
            string fileNameToCreate = updateFileResultsModel.IsErrored ? (processedFileNameWOExtension + "_Error.txt") : (processedFileNameWOExtension + "_Result.txt");

            StorageFile fileToWrite = ImagesFolder.CreateFileAsync(fileNameToCreate, CreationCollisionOption.ReplaceExisting).AsTask().GetAwaiter().GetResult();
            string resultText = string.Empty;
            if (updateFileResultsModel.IsErrored)
            {
                resultText = "Error occurred in processing the file. Error message: " + updateFileResultsModel.ErrorMessage + ".\r\nError Details: " + updateFileResultsModel.ErrorDetails;
            }
            else if (updateFileResultsModel.FileParseResults != null && updateFileResultsModel.FileParseResults.Count > 0)
            {
                // Each parse result becomes a block with a 1-based header, so two results produce
                // blocks for Page/Image 1 and 2. An errored entry contributes its message and
                // details, and a null entry contributes only the header and footer.
                for (int i = 0; i < updateFileResultsModel.FileParseResults.Count; i++)
                {
                    FileParseResultModel fileParseResult = updateFileResultsModel.FileParseResults[i];

                    resultText = resultText + "/**************** Parse Result For Page/Image " + (i + 1) + "********************************/" + "\r\n";

                    if (fileParseResult != null && fileParseResult.IsErrored)
                    {
                        resultText = resultText + "Error occurred in processing. Error message: " + fileParseResult.ErrorMessage + ".\r\nError Details: " + fileParseResult.ErrorDetails;
                    }
                    else if (fileParseResult != null)
                    {
                        resultText = resultText + fileParseResult.ParsedText;
                    }
                    resultText = resultText + "/************************************************************************************************/" + "\r\n";
                }
            }
            else if (updateFileResultsModel.FileParseResults != null)
            {
                // Reached for an empty, non-null list; a null list matches no branch, so an empty
                // file is written.
                resultText = "No results found";
            }

            FileIO.WriteTextAsync(fileToWrite, resultText).AsTask().GetAwaiter().GetResult();
        }
    }
}
