/*
 * Turns one queued image or PDF file into OCR results for a background worker's processing loop.
 * Subclasses implement StartProcessingFiles and call ProcessFileForParsing for each file, passing
 * a results model by reference. A PDF has each allowed page rendered to a PNG in the images
 * folder; any other file is read as a single image. Every image goes through ProcessImage to
 * OCRParser, and the results collect in the model. Progress reaches the worker through
 * UpdateProgress, so _Worker must be set before any file is processed. Afterwards the source file
 * is deleted or renamed with an _Error or _Processed suffix.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Common;
using Newtonsoft.Json;
using OCRReaderDesktopApp.Accessor;
using OCRReaderDesktopApp.Helpers;
using OCRReaderDesktopApp.Model;
using Windows.Data.Pdf;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;

namespace OCRReaderDesktopApp.Business
{
    internal abstract class FileProcessingHandlerAbstract : IFileProcessingHandler
    {
        #region Fields

        /// <summary>
        /// The handler's mode as shown in the window: File or Api.
        /// </summary>
        protected string processingMode;

        /// <summary>
        /// The worker that the handler runs on and reports progress to.
        /// </summary>
        protected BackgroundWorker _Worker;

        /// <summary>
        /// How many files one query of the images folder takes.
        /// </summary>
        protected uint _maxNoOfFilesAtATime = 100;

        /// <summary>
        /// Filled on the first read of ImagesFolder and reused after that, so a later change to
        /// Settings.LocalFilePath is not picked up by this handler.
        /// </summary>
        private StorageFolder _ImagesFolder;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the images folder of the settings, created when missing.
        /// </summary>
        protected StorageFolder ImagesFolder
        {
            get
            {
                if (_ImagesFolder == null)
                {
                    // CreateDirectory makes the folder when missing and leaves an existing one
                    // alone. FullName turns a relative setting into an absolute path before it
                    // goes to GetFolderFromPathAsync. GetResult blocks until the folder is
                    // returned, so this runs synchronously on the calling thread.
                    _ImagesFolder = StorageFolder.GetFolderFromPathAsync(Directory.CreateDirectory(Settings.LocalFilePath).FullName).AsTask().GetAwaiter().GetResult();
                }
                return _ImagesFolder;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Processes files until the worker is cancelled.
        /// </summary>
        /// <param name="worker">The worker.</param>
        public abstract void StartProcessingFiles(BackgroundWorker worker);

        /// <summary>
        /// Reports the progress to the worker.
        /// </summary>
        /// <param name="isImageProcessed">if set to <c>true</c> a file has been processed.</param>
        /// <param name="statusMessage">The status message.</param>
        /// <param name="status">The status of the processing mode.</param>
        /// <param name="apiUrl">The API 2 url in use; the accessor's when not given.</param>
        protected void UpdateProgress(bool isImageProcessed, string statusMessage, string status, string apiUrl = null)
        {
            WorkerProgressModel progress = new WorkerProgressModel
            {
                IsImageProcessed = isImageProcessed,
                StatusMessage = statusMessage,
                ProcessingMode = processingMode + " - " + status
            };
            // The URL fields are set only in Api mode. MainViewModel copies whatever they hold to
            // the window on every report, in either mode. A null processingMode still reports,
            // with a mode text that begins with " - ".
            if (processingMode == "Api")
            {
                progress.APIURL1InUse = APIAccessor.API1BaseURLToUse;
                // A caller passes apiUrl to show a second-API address other than the accessor's
                // current one.
                progress.APIURL2InUse = apiUrl ?? APIAccessor.API2BaseURLToUse;
            }
            // The percentage is always 0, because the view model reads only UserState. This needs
            // a worker created with WorkerReportsProgress, as MainViewModel does.
            _Worker.ReportProgress(0, progress);
        }

        /// <summary>
        /// Reads each image or PDF page of the file into the results, then deletes or renames the file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="fileDetails">The file details.</param>
        /// <param name="ext">The file's extension.</param>
        /// <param name="updateFileResult">The results of the file.</param>
        protected void ProcessFileForParsing(StorageFile file, FileDetailsModel fileDetails, string ext, ref UpdateFileResultsModel updateFileResult)
        {
            Logger.WriteInformationLog("Processing the file: " + file.Name);
            // Reported with isImageProcessed false, so the window's processed count does not move
            // until the report after the work.
            UpdateProgress(false, "Processing the file: " + file.Name, "Processing");
            // The list is replaced on each call, so any results already in the passed model are
            // dropped.
            updateFileResult.FileParseResults = new List<FileParseResultModel>();
            string fileNameWOExtension = Path.GetFileNameWithoutExtension(file.Name);
            try
            {
                // The caller's ext decides PDF or image, not the file's content. The comparison
                // ignores case, so ".PDF" also counts.
                if (ext.ToLower() == ".pdf")
                {
                    PdfDocument pdfDocument = PdfDocument.LoadFromFileAsync(file).AsTask().GetAwaiter().GetResult();
                    // Stops at the smaller of the page count and AllowedPages. A 5-page PDF with
                    // AllowedPages 2 renders only pages 0 and 1, as _Page1 and _Page2.
                    // AllowedPages 0 yields no results and no error.
                    for (uint i = 0; i < pdfDocument.PageCount && i < fileDetails.AllowedPages; i++)
                    {
                        // ReplaceExisting overwrites a page image left from an earlier run of a
                        // file with the same name.
                        StorageFile pageImage = ImagesFolder.CreateFileAsync(fileNameWOExtension + "_UnderProcessing_Page" + (i + 1) + ".png", CreationCollisionOption.ReplaceExisting).AsTask().GetAwaiter().GetResult();
                        // The using blocks close the page and the output stream before
                        // ProcessImage opens the same PNG to read it.
                        using (PdfPage pdfPage = pdfDocument.GetPage(i))
                        using (IRandomAccessStream stream = pageImage.OpenAsync(FileAccessMode.ReadWrite).AsTask().GetAwaiter().GetResult())
                        {
                            pdfPage.RenderToStreamAsync(stream).AsTask().GetAwaiter().GetResult();
                        }
                        // ProcessImage catches OCR failures itself and returns an errored entry,
                        // so the loop goes on to the next page. Its decoder is created outside
                        // that catch, so a decode failure throws into the catch below and ends the
                        // whole file.
                        updateFileResult.FileParseResults.Add(ProcessImage(pageImage, fileDetails));
                        if (Settings.IsRemoveTransformedFile)
                        {
                            pageImage.DeleteAsync().AsTask().GetAwaiter().GetResult();
                        }
                    }
                }
                else
                {
                    // Any extension other than .pdf is passed straight to the decoder as one
                    // image.
                    updateFileResult.FileParseResults.Add(ProcessImage(file, fileDetails));
                }
            }
            catch (Exception exc)
            {
                // Results added before the failure stay in FileParseResults; only the file-level
                // error fields are set.
                Logger.WriteInformationLog("Unable to open or decode the file: " + file.Name);
                Logger.WriteErrorLog(exc);
                updateFileResult.IsErrored = true;
                updateFileResult.ErrorMessage = "Unable to process the file. Please check if the file is a valid image or PDF and is not corrupt.";
                updateFileResult.ErrorDetails = exc.Message;
            }

            // Sent on success and on error alike, once per file rather than per page, so failed
            // files also raise the processed count.
            UpdateProgress(true, "Processed the file: " + file.Name, "Processing");
            Logger.WriteInformationLog("Processed the file: " + file.Name);

            // This runs after the try, so an exception while deleting or renaming is not caught
            // here and goes to the caller.
            if (Convert.ToBoolean(Settings.DeleteImageAfterProcessing))
            {
                file.DeleteAsync().AsTask().GetAwaiter().GetResult();
            }
            else
            {
                // For example, "scan.pdf" becomes "scan_Processed.pdf", or "scan_Error.pdf" after
                // a failure. ReplaceExisting overwrites a file of that name from an earlier run.
                file.RenameAsync(fileNameWOExtension + (updateFileResult.IsErrored ? "_Error" : "_Processed") + ext, NameCollisionOption.ReplaceExisting).AsTask().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Reads the image; an image taller than the max image size is read in strips.
        /// </summary>
        /// <param name="imageFile">The image file.</param>
        /// <param name="fileDetails">The file details.</param>
        /// <returns>The result of the image</returns>
        private FileParseResultModel ProcessImage(StorageFile imageFile, FileDetailsModel fileDetails)
        {
            FileParseResultModel fileParseResult = new FileParseResultModel { FileId = fileDetails.Id };
            bool isOverlayAllowedByApp = Convert.ToBoolean(Settings.OverlaySupportEnabled);
            ParserResult2 parserResult;
            // The stream and decoder are opened outside the try below, so a file that cannot be
            // opened or decoded throws to the caller instead of giving an errored result.
            using (IRandomAccessStream stream = imageFile.OpenAsync(FileAccessMode.Read).AsTask().GetAwaiter().GetResult())
            {
                BitmapDecoder decoder = BitmapDecoder.CreateAsync(stream).AsTask().GetAwaiter().GetResult();
                try
                {
                    // A tall image is cut into strips of MaxImageSize rows, each starting
                    // MaxImagePartSize rows below the last. With MaxImageSize 4000,
                    // MaxImagePartSize 3000 and a height of 10000, the strips cover rows 0-3999,
                    // 3000-6999 and 6000-9999, each overlapping the next by 1000 rows.
                    if (decoder.PixelHeight > Settings.MaxImageSize)
                    {
                        List<SoftwareBitmap> imageParts = new List<SoftwareBitmap>();
                        for (uint top = 0; top < decoder.PixelHeight; top += (uint)Settings.MaxImagePartSize)
                        {
                            BitmapTransform transform = new BitmapTransform
                            {
                                Bounds = new BitmapBounds { X = 0, Y = top, Width = decoder.PixelWidth, Height = Math.Min((uint)Settings.MaxImageSize, decoder.PixelHeight - top) }
                            };
                            imageParts.Add(decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied, transform,
                                ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage).AsTask().GetAwaiter().GetResult());
                            // Stops once a strip reaches the bottom. In the example above, top
                            // 9000 would otherwise add rows 9000-9999, which already lie inside
                            // the last strip.
                            if (top + Settings.MaxImageSize >= decoder.PixelHeight)
                            {
                                break;
                            }
                        }
                        parserResult = OCRParser.ParseVeryLargeImage(imageParts.ToArray(), fileDetails.Language.LanguageCode, fileDetails.IsOverlayRequired, isOverlayAllowedByApp, isOneColumnOnly: fileDetails.IsOneColumnOnly);
                        // The strip bitmaps are released once the parser has returned.
                        imageParts.ForEach(x => x.Dispose());
                    }
                    else
                    {
                        using (SoftwareBitmap bitmap = decoder.GetSoftwareBitmapAsync().AsTask().GetAwaiter().GetResult())
                        {
                            parserResult = OCRParser.ParseImage(bitmap, fileDetails.Language.LanguageCode, fileDetails.IsOverlayRequired, isOverlayAllowedByApp, isOneColumnOnly: fileDetails.IsOneColumnOnly);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // The error goes back as a result, not an exception: ErrorMessage holds the
                    // short message and ErrorDetails the full exception text with its stack.
                    Logger.WriteInformationLog("Unable to parse the image: " + imageFile.Name);
                    Logger.WriteErrorLog(exc);
                    fileParseResult.IsErrored = true;
                    fileParseResult.ErrorMessage = exc.Message;
                    fileParseResult.ErrorDetails = exc.ToString();
                    return fileParseResult;
                }
            }

            fileParseResult.ParsedText = parserResult.ParsedText;
            // The orientation is always reported as "0".
            fileParseResult.TextOrientation = "0";
            string boxesJSON = parserResult.BoxesJSON;
            // boxesJSON is spliced in raw, so it must already be valid JSON; null or empty becomes
            // "". A null overlay with no boxes gives
            // {"TextOverlay":null,"CheckBoxParsingResult":""}.
            fileParseResult.ParsedJSON = @"{""TextOverlay"":" + JsonConvert.SerializeObject(parserResult.TextOverlay) + @",""CheckBoxParsingResult"":" + (!string.IsNullOrEmpty(boxesJSON) ? boxesJSON : @"""""") + "}";
            return fileParseResult;
        }

        #endregion Methods
    }
}
