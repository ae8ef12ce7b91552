/*
 * Runs the server-driven processing loop: ask the server for a batch, download each file, parse it
 * with the inherited ProcessFileForParsing, and post the result back through APIAccessor. Every
 * async call is awaited synchronously with GetAwaiter().GetResult(), so the whole loop runs on the
 * BackgroundWorker's thread, one file at a time. The inner loop polls and then waits
 * CoolingPeriod. An exception escaping it reaches the outer catch, which posts errored results for
 * the batch, waits, and starts polling again. Cancellation is checked only between polls, so a
 * batch already fetched is finished first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.Storage;
using OCRReaderDesktopApp.Accessor;
using OCRReaderDesktopApp.Helpers;
using OCRReaderDesktopApp.Model;
using Common;

namespace OCRReaderDesktopApp.Business
{
    internal sealed class APIProcessingHandler : FileProcessingHandlerAbstract
    {
        public APIProcessingHandler()
        {
            processingMode = "Api";
        }

        public override void StartProcessingFiles(BackgroundWorker worker)
        {
            while (!worker.CancellationPending)
            {
                // Declared outside the try so the outer catch can report on the batch most
                // recently fetched.
                List<FileDetailsModel> allFilesGotFromServer = null;
                try
                {
                    Logger.WriteInformationLog("Starting processing of files at: " + DateTime.Now.ToString());
                    while (!worker.CancellationPending)
                    {
                        _Worker = worker;
                        UpdateProgress(false, "Checking for files at server ...", "Idle");

                        // Passing false restarts the fallback sequence at priority 1 on every
                        // poll; an empty list means either no work or that every configured server
                        // failed.
                        allFilesGotFromServer = APIAccessor.GetFileSlot(false).GetAwaiter().GetResult();

                        if (allFilesGotFromServer != null && allFilesGotFromServer.Count > 0)
                        {
                            // API2BaseURLToUse is the server that answered with this batch, which
                            // may be a fallback tier rather than priority 1.
                            UpdateProgress(false, "Got files from server for processing", "Processing", APIAccessor.API2BaseURLToUse);
                            Logger.WriteInformationLog("Got " + allFilesGotFromServer.Count + " files from the server for processing");

                            for (int i = 0; i < allFilesGotFromServer.Count; i++)
                            {
                                FileDetailsModel file = allFilesGotFromServer[i];
                                // Null entries and ids of zero or less are skipped, and no result
                                // is posted for them.
                                if (file != null && file.Id > 0)
                                {
                                    UpdateFileResultsModel updateFileResult = new UpdateFileResultsModel();
                                    // Set before the try so the error path below can still post
                                    // against this file id.
                                    updateFileResult.FileId = file.Id;
                                    try
                                    {
                                        string url = string.Empty;
                                        
                                        // Absolute URLs are used as given. Other paths are
                                        // appended directly to the API 1 base of the selected tier
                                        // with no separator, so the slash between them has to come
                                        // from one of the two.
                                        if (file.IsURL)
                                        {
                                            url = file.FilePath;
                                        }
                                        else
                                        {
                                            url = APIAccessor.API1BaseURLToUse + file.FilePath;
                                        }
                                        using (HttpClient client = new HttpClient())
                                        {
                                            // Process-wide settings, reapplied before each
                                            // download; SecurityProtocol allows TLS 1.0, 1.1 and
                                            // 1.2 for later HTTPS connections.
                                            ServicePointManager.Expect100Continue = true;
                                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                                            HttpResponseMessage response = client.GetAsync(new Uri(url)).GetAwaiter().GetResult();
                                            // A non-success status throws here, which skips saving
                                            // and parsing and sends the file to the per-file catch
                                            // below.
                                            response.EnsureSuccessStatusCode();
                                            byte[] fileData = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                                            string ext = string.Empty;

                                            // Extensions are tried in order: first the one mapped
                                            // from the response media type, if IsValidExtension
                                            // accepts it; then UserSelectedExtension, used without
                                            // that check; then whatever Path.GetExtension finds in
                                            // the URL. If all of these are empty, the saved name
                                            // is the bare GUID.
                                            if (response.Content.Headers.ContentType != null)
                                            {
                                                ext = CommonMethods.GetExtensionFromContentType(response.Content.Headers.ContentType.MediaType);
                                            }

                                            if (string.IsNullOrEmpty(ext) || !CommonMethods.IsValidExtension(ext))
                                            {
                                                if (!string.IsNullOrEmpty(file.UserSelectedExtension))
                                                {
                                                    ext = file.UserSelectedExtension;
                                                }
                                                else
                                                {
                                                    ext = Path.GetExtension(url);
                                                }
                                            }

                                            // A new GUID per download keeps names from colliding
                                            // in ImagesFolder, so ReplaceExisting does not replace
                                            // another download.
                                            string fileName = Guid.NewGuid().ToString() + ext;

                                            StorageFile downloadedFile = ImagesFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting).AsTask().GetAwaiter().GetResult();
                                            FileIO.WriteBytesAsync(downloadedFile, fileData).AsTask().GetAwaiter().GetResult();
                                            // Fills updateFileResult in place through ref;
                                            // whatever this call leaves in the model is what gets
                                            // posted next.
                                            ProcessFileForParsing(downloadedFile, file, ext, ref updateFileResult);

                                            // Upload failures are caught here and only logged;
                                            // letting them reach the catch below would post a
                                            // second, errored result for a file that was parsed.
                                            // The return value of UpdateFileResult is not used, so
                                            // success means no exception.
                                            try
                                            {
                                                APIAccessor.UpdateFileResult(updateFileResult, true).GetAwaiter().GetResult();
                                            }
                                            catch (Exception exc)
                                            {
                                                Logger.WriteInformationLog("Error occurred when uploading records for the file: " + downloadedFile.Name);
                                                Logger.WriteErrorLog(exc);
                                            }
                                        }

                                    }
                                    catch (Exception exc)
                                    {
                                        Logger.WriteInformationLog("Error occurred for the file: " + file.FilePath);
                                        Logger.WriteErrorLog(exc);
                                        try
                                        {
                                            // Any failure from building the URL through parsing
                                            // ends up here. The result is marked errored, its
                                            // parse results are replaced by a single errored
                                            // entry, and it is posted. If that post also fails, it
                                            // is only logged and the loop moves on to the next
                                            // file.
                                            updateFileResult.IsErrored = true;
                                            updateFileResult.ErrorMessage = "Unable to process the file. Please check if the file has sufficient permissions and allows access and is not corrupt.";
                                            updateFileResult.ErrorDetails = "Unable to process the file. Please check if the file has sufficient permissions and allows access and is not corrupt.";
                                            updateFileResult.FileParseResults = new List<FileParseResultModel>();
                                            updateFileResult.FileParseResults.Add(
                                                new FileParseResultModel
                                                {
                                                    IsErrored = true,
                                                    ErrorMessage = "Unable to process the file. Please check if the file has sufficient permissions and allows access and is not corrupt.",
                                                    ErrorDetails = "Unable to process the file. Please check if the file has sufficient permissions and allows access and is not corrupt."
                                                });
                                            APIAccessor.UpdateFileResult(updateFileResult, false).GetAwaiter().GetResult();
                                        }
                                        catch (Exception subExc)
                                        {
                                            Logger.WriteInformationLog("Error occurred when updating results for the file: " + file.FilePath);
                                            Logger.WriteErrorLog(subExc);
                                        }
                                    }
                                }
                            }
                        }

                        // CoolingPeriod is converted to an int and used as milliseconds; the wait
                        // runs after every poll, whether or not files came back.
                        Task.Delay(Convert.ToInt32(Settings.CoolingPeriod)).GetAwaiter().GetResult();
                    }
                }
                catch (Exception exc)
                {
                    Logger.WriteInformationLog("Fatal error occurred in processing the files. Restarting the process...");
                    Logger.WriteErrorLog(exc);
                    // Each file of the batch fetched on this pass gets an errored result posted,
                    // including files whose results were already posted before the exception.
                    if (allFilesGotFromServer != null)
                    {
                        for (int i = 0; i < allFilesGotFromServer.Count; i++)
                        {
                            FileDetailsModel file = allFilesGotFromServer[i];
                            try
                            {
                                UpdateFileResultsModel updateFileResult = new UpdateFileResultsModel
                                {
                                    FileId = file.Id,
                                    IsErrored = true,
                                    ErrorMessage = "Some error occurred when processing the file. Please try again. Contact admin if this occurs repeatedly",
                                    ErrorDetails = "Some error occurred when processing the file. Please try again. Contact admin if this occurs repeatedly",
                                    FileParseResults = new List<FileParseResultModel>()
                                };
                                updateFileResult.FileParseResults.Add(
                                    new FileParseResultModel
                                    {
                                        IsErrored = true,
                                        ErrorMessage = "Some error occurred when processing the file. Please try again. Contact admin if this occurs repeatedly",
                                        ErrorDetails = "Some error occurred when processing the file. Please try again. Contact admin if this occurs repeatedly"
                                    }
                                );
                                // A posting failure for one file is logged and does not stop the
                                // remaining files from being reported.
                                APIAccessor.UpdateFileResult(updateFileResult, false).GetAwaiter().GetResult();
                            }
                            catch (Exception subExc)
                            {
                                Logger.WriteInformationLog("Error occurred when updating results for the file: " + file.FilePath);
                                Logger.WriteErrorLog(subExc);
                            }
                        }
                    }
                    UpdateProgress(false, "Error occurred. Restarting processing. Check logs for details...", "idle");
                    // Waits CoolingPeriod before the outer loop checks cancellation again and
                    // resumes polling.
                    Task.Delay(Convert.ToInt32(Settings.CoolingPeriod)).GetAwaiter().GetResult();
                }
            }


        }
    }
}
