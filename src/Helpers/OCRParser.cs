/*
 * Runs Windows OCR on SoftwareBitmaps and turns the recognised lines into plain text plus an
 * optional overlay of line and word boxes. ParseImage creates an OcrEngine for the language and
 * blocks until recognition finishes. It passes each OcrLine to ParseLineText, which measures the
 * line and, when an overlay is being prepared, calls PrepareOverlayWord for each word. A large
 * image is handled as slices stacked top to bottom: the bitmap-array overload parses slice i with
 * a vertical offset of i times Settings.MaxImagePartSize, so word tops land in full-image
 * coordinates, then joins text and overlay lines. The other overload merges results that were
 * already parsed that way. When the bitmap was enlarged before recognition, coordinates are
 * divided by scalingFactor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Globalization;

namespace OCRReaderDesktopApp.Helpers
{
    public class OCRParser
    {

        #region Methods

        #region Public methods

        /// <summary>
        /// Parses the image.
        /// </summary>
        /// <param name="bitmapImage">The bitmap image.</param>
        /// <param name="languageCode">The language code.</param>
        /// <param name="isOverlayRequired">if set to <c>true</c> [is overlay required].</param>
        /// <param name="isOverlayAllowedByApp">if set to <c>true</c> [is overlay allowed by application].</param>
        /// <param name="addToTop">add to top component, used for stitching large images</param>
        /// <returns>Parsed JSON</returns>
        public static ParserResult2 ParseImage(SoftwareBitmap bitmapImage, string languageCode, bool isOverlayRequired, bool isOverlayAllowedByApp, int addToTop = 0, bool isImageScaled=false, double scalingFactor=2.0,bool isOneColumnOnly=false)
        {
            ParserResult2 result = new ParserResult2
            {
                ParsedText = "",
                TextOverlay = null
            };
            StringBuilder parsedText = new StringBuilder();
            Overlay overlay = new Overlay
            {
                Lines = new List<Line>()
            };
            double minTop = addToTop;
            // && binds tighter than ||, so this means (required and allowed) or isOneColumnOnly.
            // One-column mode builds line and word geometry even when no overlay was requested.
            bool isPrepareOverlay = isOverlayRequired && isOverlayAllowedByApp||isOneColumnOnly;
            try
            {
                if(OcrEngine.IsLanguageSupported(new Language(languageCode)))
                {
                    OcrEngine ocrEngine = OcrEngine.TryCreateFromLanguage(new Language(languageCode));
                    if (ocrEngine != null)
                    {
                        // Lines in zh-Hans, zh-Hant and ja-JP have their spaces removed. The
                        // language comparison is case-insensitive.
                        bool isIncludeSpace = IsIncludeSpaceForLanguage(languageCode);
                        var resultTask = ocrEngine.RecognizeAsync(bitmapImage);
                        // Recognition is asynchronous. AsTask().GetAwaiter().GetResult() blocks
                        // the calling thread until it completes and rethrows the engine's
                        // exception without wrapping it in an AggregateException.
                        OcrResult ocrresult = resultTask.AsTask().GetAwaiter().GetResult();
                        if (ocrresult != null && ocrresult.Lines != null)
                        {
                            foreach (var line in ocrresult.Lines)
                            {
                                Line resultLine = ParseLineText(line, isPrepareOverlay, languageCode,isImageScaled,scalingFactor,minTop,isIncludeSpace, isOneColumnOnly);
                                if (isPrepareOverlay)
                                {
                                    if (resultLine != null)
                                    {
                                        overlay.Lines.Add(resultLine);
                                    }
                                }
                                // ParseLineText never returns null. However, LineText stays null
                                // for a line with no text outside Arabic, and AppendLine then adds
                                // only a line break.
                                parsedText.AppendLine(resultLine.LineText);
                            }
                            // The overlay status is set here. When no overlay was prepared, Lines
                            // is still an empty list, so callers that merge slices can AddRange
                            // it.
                            if (isPrepareOverlay && overlay.Lines.Count > 0)
                            {
                                overlay.HasOverlay = true;
                                overlay.Message = "Total lines: " + overlay.Lines.Count.ToString();
                            }
                            else if (isPrepareOverlay && overlay.Lines.Count == 0)
                            {
                                overlay.HasOverlay = false;
                                overlay.Message = "No lines found";
                            }

                            else if (!isPrepareOverlay && !isOverlayAllowedByApp)
                            {
                                overlay.HasOverlay = false;
                                overlay.Message = "Text overlay is currently not available. Please try again after some time";
                            }
                            else if (!isPrepareOverlay && isOverlayAllowedByApp && !isOverlayRequired)
                            {
                                overlay.HasOverlay = false;
                                overlay.Message = "Text overlay is not provided as it is not requested";
                            }
                        }
                        else
                        {
                            throw new Exception("Unable to parse the image. Please check if the image is malformed or too blurry and if you have specified correct language with the image.");
                        }
                    }
                    else
                    {
                        throw new Exception("Unable to parse the image. Language not supported");
                    }
                }
                else
                {
                    throw new Exception("Unable to parse the image. Language not supported");
                }
            }
            catch (ArgumentException)
            {
                string message = OcrEngine.MaxImageDimension.ToString();

                ArgumentException arexp = new ArgumentException(
                    "Image dimensions are too large! " + "Max image dimensions supported: " + message + " x " + message + ".");
                throw arexp;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            result.ParsedText = parsedText.ToString();
            result.TextOverlay = overlay;
            return result;
        }

        /// <summary>
        /// Parses the very large image.
        /// </summary>
        /// <param name="bitmapImages">The bitmap images.</param>
        /// <param name="languageCode">The language code.</param>
        /// <param name="isOverlayRequired">if set to <c>true</c> [is overlay required].</param>
        /// <param name="isOverlayAllowedByApp">if set to <c>true</c> [is overlay allowed by application].</param>
        /// <returns>Parsed JSON</returns>
        public static ParserResult2 ParseVeryLargeImage(SoftwareBitmap[] bitmapImages, string languageCode, bool isOverlayRequired, bool isOverlayAllowedByApp,bool isImageScaled = false,double scalingFactor=2.0, bool isOneColumnOnly=false)
        {
            ParserResult2 result = new ParserResult2()
            {
                ParsedText = "",
                TextOverlay = null
            };
            // The array must hold at least one bitmap, because the summary below reads
            // result.TextOverlay and only ParseImage fills it in.
            for (int i = 0; i < bitmapImages.Count(); i++)
            {
                if (i == 0)
                {
                    result = ParseImage(bitmapImages[i], languageCode, isOverlayRequired, isOverlayAllowedByApp,0,isImageScaled,scalingFactor, isOneColumnOnly);
                    result.TextOverlay.Message = string.Empty;
                }
                else
                {
                    // Each later slice is shifted down by its index times MaxImagePartSize. With
                    // MaxImageSize 4000 and MaxOverlapSize 500, slice 2 gets 2 * 3500 = 7000 added
                    // to every word top before storage.
                    ParserResult2 temp = ParseImage(bitmapImages[i], languageCode, isOverlayRequired, isOverlayAllowedByApp, i==0? 0: i * Settings.MaxImagePartSize,isImageScaled,scalingFactor, isOneColumnOnly);

                    result.TextOverlay.Lines.AddRange(temp.TextOverlay.Lines);
                    // Slice texts are joined with CRLF. Per-slice messages are cleared so that
                    // only the summary below remains.
                    result.ParsedText = result.ParsedText + "\r\n" + temp.ParsedText;
                    result.TextOverlay.Message = string.Empty;
                }
            }
            // Unlike ParseImage, this summary depends on isOverlayRequired alone. If the overlay
            // is required but not allowed, the merged lines are empty and the message reads No
            // lines found.
            if (isOverlayRequired && result.TextOverlay.Lines.Count > 0)
            {
                result.TextOverlay.HasOverlay = true;
                result.TextOverlay.Message = "Total lines: " + result.TextOverlay.Lines.Count.ToString();
            }
            else if (isOverlayRequired && result.TextOverlay.Lines.Count == 0)
            {
                result.TextOverlay.HasOverlay = false;
                result.TextOverlay.Message = "No lines found";
            }

            else if (!isOverlayRequired && !isOverlayAllowedByApp)
            {
                result.TextOverlay.HasOverlay = false;
                result.TextOverlay.Message = "Text overlay is currently not available. Please try again after some time";
            }
            else if (!isOverlayRequired && isOverlayAllowedByApp && !isOverlayRequired)
            {
                result.TextOverlay.HasOverlay = false;
                result.TextOverlay.Message = "Text overlay is not provided as it is not requested";
            }

            return result;
        }

        /// <summary>
        /// Parses the very large image.
        /// </summary>
        /// <param name="parserResults">The parser results.</param>
        /// <param name="isOverlayRequired">if set to <c>true</c> [is overlay required].</param>
        /// <param name="isOverlayAllowedByApp">if set to <c>true</c> [is overlay allowed by application].</param>
        /// <returns></returns>
        public static ParserResult2 ParseVeryLargeImage(ParserResult2[] parserResults,bool isOverlayRequired, bool isOverlayAllowedByApp)
        {
            ParserResult2 result = new ParserResult2()
            {
                ParsedText = "",
                TextOverlay = null
            };
            // Results are merged in array order, with text joined by CRLF. Each result must
            // already carry full-image offsets, and the array needs at least one element for
            // TextOverlay to be set.
            for (int i = 0; i < parserResults.Count(); i++)
            {
                if (i == 0)
                {
                    result = parserResults[i];
                    result.TextOverlay.Message = string.Empty;
                }
                else
                {
                    ParserResult2 temp = parserResults[i];
                    result.TextOverlay.Lines.AddRange(temp.TextOverlay.Lines);
                    result.ParsedText = result.ParsedText + "\r\n" + temp.ParsedText;
                    result.TextOverlay.Message = string.Empty;
                }
            }
            if (isOverlayRequired && result.TextOverlay.Lines.Count > 0)
            {
                result.TextOverlay.HasOverlay = true;
                result.TextOverlay.Message = "Total lines: " + result.TextOverlay.Lines.Count.ToString();
            }
            else if (isOverlayRequired && result.TextOverlay.Lines.Count == 0)
            {
                result.TextOverlay.HasOverlay = false;
                result.TextOverlay.Message = "No lines found";
            }

            else if (!isOverlayRequired && !isOverlayAllowedByApp)
            {
                result.TextOverlay.HasOverlay = false;
                result.TextOverlay.Message = "Text overlay is currently not available. Please try again after some time";
            }
            else if (!isOverlayRequired && isOverlayAllowedByApp && !isOverlayRequired)
            {
                result.TextOverlay.HasOverlay = false;
                result.TextOverlay.Message = "Text overlay is not provided as it is not requested";
            }

            return result;
        }
        #endregion Public methods

        #region Private methods

        private static bool IsIncludeSpaceForLanguage(string languageCode)
        {
            // This comparison ignores case, whereas ParseLineText checks "ar" and "ja-JP" with
            // exact case.
            if (languageCode.ToLower().Equals("zh-Hans".ToLower()) || languageCode.ToLower().Equals("zh-Hant".ToLower()) || languageCode.ToLower().Equals("ja-JP".ToLower()))
                return false;
            return true;
        }

        private static Line ParseLineText(OcrLine resultLine, bool isPrepareOverlay, string languageCode, bool isImageScaled,double scalingFactor,double minTop,bool isIncludeSpace,bool isOneColumnOnly)
        {


            Line outputLine = new Line
            {
                Words = new List<Word>()
            };

            if (resultLine.Words != null && resultLine.Words.Count > 0)
            {

                // Line metrics come from the word boxes, divided by scalingFactor when the image
                // was scaled. Only MinTop and MaxBottom get the slice offset; heights and
                // MinLeftDistance stay relative. For example, word tops 120 and 130 at factor 2
                // with offset 3500 give MinTop 60 + 3500 = 3560.
                double maxHeight = resultLine.Words.Max(x => !isImageScaled ? x.BoundingRect.Height : x.BoundingRect.Height / scalingFactor);
                double minTopAdj = minTop  + resultLine.Words.Min(x => !isImageScaled ? x.BoundingRect.Top : x.BoundingRect.Top / scalingFactor);
                double maxBottom = minTop + resultLine.Words.Max(x => !isImageScaled ? x.BoundingRect.Bottom : x.BoundingRect.Bottom / scalingFactor);
                double meanHeight = resultLine.Words.Average(x => !isImageScaled ? x.BoundingRect.Height : x.BoundingRect.Height / scalingFactor);
                double minLeftDistance = resultLine.Words.Min(x => !isImageScaled ? x.BoundingRect.Left : x.BoundingRect.Left / scalingFactor);

                if (isPrepareOverlay)
                {
                    outputLine.MaxHeight = maxHeight;
                    outputLine.MinTop = minTopAdj;
                    outputLine.MaxBottom = maxBottom;
                    outputLine.MeanHeight = meanHeight;
                    outputLine.MinLeftDistance = minLeftDistance;

                }
                // The engine's text is used as it is, or with spaces removed where
                // IsIncludeSpaceForLanguage returns false. For Arabic, this value is overwritten
                // below.
                if (!String.IsNullOrEmpty(resultLine.Text))
                {
                        outputLine.LineText = isIncludeSpace? resultLine.Text:resultLine.Text.Replace(" ", string.Empty);
                                        
                }
                // For exactly "ar", the words are sorted by Left and then walked from the last
                // index down to 0, so the rightmost word comes first. All other languages walk
                // left to right, and ja-JP keeps the engine's word order instead of sorting.
                int start = languageCode == "ar"?resultLine.Words.Count -1 :0;
                int end = languageCode == "ar" ? -1 : resultLine.Words.Count;
                var words = languageCode != "ja-JP" ? resultLine.Words.OrderBy(x => x.BoundingRect.Left).ToList():resultLine.Words.ToList();
                StringBuilder temp = null;
                if(languageCode=="ar")
                {
                     temp = new StringBuilder();

                }
                // The step is -1 for Arabic and +1 otherwise, so the loop stops exactly at end (-1
                // or Count). Overlay words are added in this same order.
                for (int i =start; i !=end; i=i+(languageCode=="ar"?-1:1))
                {
                    var word = words[i];
                    if (isPrepareOverlay)
                    {
                        Word word1 = PrepareOverlayWord(word, isImageScaled, scalingFactor, minTop);
                        outputLine.Words.Add(word1);
                    }
                    if(temp!=null)
                    {
                        // Arabic text is rebuilt from trimmed words, each followed by a space, so
                        // the resulting line ends with a trailing space.
                        temp.Append(word.Text.Trim() + (isIncludeSpace?" ":string.Empty));
                    }
                }
                if(temp!=null)
                {
                    outputLine.LineText = temp.ToString();
                }
            }
            return outputLine;

        }

        private static Word PrepareOverlayWord(OcrWord resultWord, bool isImageScaled,double scalingFactor,double minTop)
        {
            // Left, Height and Width are only scaled, while Top is scaled and then shifted by
            // minTop, so the offset is applied in unscaled pixels. For example, Top 400 at factor
            // 2 with offset 3500 becomes 3700. Bottom is derived afterwards from the final Top and
            // Height.
            Word overlayWord = new Word
            {
                Left = isImageScaled?resultWord.BoundingRect.Left/scalingFactor:resultWord.BoundingRect.Left,
                Top = isImageScaled? resultWord.BoundingRect.Top / scalingFactor + minTop: resultWord.BoundingRect.Top + minTop,
                Height = isImageScaled? resultWord.BoundingRect.Height / scalingFactor : resultWord.BoundingRect.Height,
                Width = isImageScaled? resultWord.BoundingRect.Width / scalingFactor:  resultWord.BoundingRect.Width,
                WordText = resultWord.Text
            };
            overlayWord.Bottom = overlayWord.Height + overlayWord.Top;
            return overlayWord;
        }
        #endregion Private methods
        #endregion Methods
    }
}
