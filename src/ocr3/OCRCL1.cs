/*
 * A command-line tool that either lists the Windows OCR languages as three-letter codes or
 * recognizes text in one image and writes a JSON result. Run reads the arguments, turns the
 * three-letter code into a Windows tag in the ocrlang field, then blocks on GetStringFromImage2.
 * That method has ProcessImage decode the image and call OCRParser.ParseImage, then reshapes the
 * result and writes it to a file or the console. Run sets the fields that the later methods read,
 * and the program reports outcomes through process exit codes.
 */
using Common;
using Newtonsoft.Json;
using OCRReaderDesktopApp.Helpers;
using OCRReaderDesktopApp.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;


namespace ocr3
{
    /// <summary>
    /// Writes doubles as raw JSON numbers with at most two decimals in the invariant culture, so
    /// 12.3456 becomes 12.35 and 3.0 becomes 3.
    /// </summary>
    public class MyDoubleJsonConverter : JsonConverter<double>
    {
        public override double ReadJson(JsonReader reader, Type objectType, double existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Reading is not supported, so this converter belongs only in settings used for
            // writing, as in GetStringFromImage2.
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, double value, JsonSerializer serializer)
        {
            //if you want no decimal places, use "0"
            //see https://msdn.microsoft.com/en-us/library/dwhawy9k(v=vs.110).aspx for difference formatting options
            writer.WriteRawValue(value.ToString("0.##", CultureInfo.InvariantCulture)); 
        }
    }

    internal class Program
    {
        /// <summary>
        /// Log path from the optional fourth argument; logging stays off unless the path is longer
        /// than five characters.
        /// </summary>
        private string fileLog = "";
        /// <summary>
        /// Output target from the second argument; a value starting with "echo" sends the JSON to
        /// the console instead of a file.
        /// </summary>
        private string fileOutJSON = "";
        /// <summary>
        /// Windows language tag chosen in Run from the three-letter input code; an unknown code
        /// leaves it empty, and the run then exits with -50.
        /// </summary>
        private string ocrlang = "";
        private string ocrlanginput = "";
        private Boolean bLog = false;

        static void Main(string[] args)
        { 
            new Program().Run(args);
        }

        /// <summary>
        /// Expects args[0] as the image path or "get-installed-lng", args[1] as the output target,
        /// args[2] as a language code, and an optional args[3] as the log path. Each failure ends
        /// the process through Environment.Exit with its own negative code.
        /// </summary>
        private void Run(string[] args)
        {
            String fileName;

            if (args.Length > 0)
            {
                fileName = args[0];

                // Both modes need the output target, so this check runs before the listing branch;
                // a single argument exits with -32.
                if (args.Length < 2)
                    Environment.Exit(-32); // "please provide an output file or output to console as argument";

                fileOutJSON = args[1];

                if (fileName == "get-installed-lng")
                {
                    int langACount = Windows.Media.Ocr.OcrEngine.AvailableRecognizerLanguages.Count;

                    Windows.Globalization.Language[] tocrLangs = Windows.Media.Ocr.OcrEngine.AvailableRecognizerLanguages.ToArray();
                    String[] localOCRLangs = new String[langACount];

                    // This local shadows the ocrlang field, so listing mode leaves the field
                    // untouched.
                    var ocrlang = "";
                    var ocrlangshort = "";
                    var ocrscript = "";

                    String ocrlangtag = "";

                    // "en-US" gives the short code "en" and becomes "eng". "zh-Hans-CN" gives the
                    // script "zh-Hans" and becomes "chs"; "zh" has no case below, so "chs" stands.
                    // An unmatched tag such as "ro-RO" is kept whole.
                    for (int i = 0; i < langACount; i++)
                    {
                        ocrlangtag = tocrLangs[i].LanguageTag;
                        ocrlang = ocrlangtag;

                        ocrlangshort = ocrlangtag.Substring(0, 2);

                        // The length check keeps Substring(0, 7) from throwing on short tags like
                        // "en-US".
                        if (ocrlangtag.Length > 6)
                            ocrscript = ocrlangtag.Substring(0, 7);
                        else
                            ocrscript = "";

                        if (ocrscript == "zh-Hans")
                            ocrlang = "chs";

                        if (ocrscript == "zh-Hant")
                            ocrlang = "cht";

                        switch (ocrlangshort)
                        {
                            case "ar":
                                ocrlang = "ara";
                                break;
                            case "bg":
                                ocrlang = "bul";
                                break;
                            case "bs":
                                ocrlang = "bos";
                                break;
                            case "cs":
                                ocrlang = "cze";
                                break;
                            case "da":
                                ocrlang = "dan";
                                break;
                            case "de":
                                ocrlang = "ger";
                                break;
                            case "el":
                                ocrlang = "gre";
                                break;
                            case "en":
                                ocrlang = "eng";
                                break;
                            case "es":
                                ocrlang = "spa";
                                break;
                            case "fi":
                                ocrlang = "fin";
                                break;
                            case "fr":
                                ocrlang = "fre";
                                break;
                            case "hr":
                                ocrlang = "hrv";
                                break;
                            case "hu":
                                ocrlang = "hun";
                                break;
                            case "it":
                                ocrlang = "ita";
                                break;
                            case "ja":
                                ocrlang = "jap";
                                break;
                            case "ko":
                                ocrlang = "kor";
                                break;
                            case "nb":
                                ocrlang = "nor";
                                break;
                            case "nl":
                                ocrlang = "dut";
                                break;
                            case "pl":
                                ocrlang = "pol";
                                break;
                            case "pt":
                                ocrlang = "por";
                                break;
                            case "ru":
                                ocrlang = "rus";
                                break;
                            case "sl":
                                ocrlang = "slv";
                                break;
                            case "sv":
                                ocrlang = "swe";
                                break;
                            case "tr":
                                ocrlang = "tur";
                                break;

                        }

                        localOCRLangs[i] = ocrlang;
                    }


                    var json_lang_array = JsonConvert.SerializeObject(localOCRLangs);

                    // Only the prefix is compared, so "echo.json" also prints to the console.
                    if (fileOutJSON.StartsWith("echo"))
                    {
                        Console.WriteLine(json_lang_array);
                    }
                    else
                    {
                        File.WriteAllText(fileOutJSON, json_lang_array);
                    }
                   
                    // The exit code carries the language count, so two languages give 1002.
                    // Exiting here also stops the OCR path below from running.
                    Environment.Exit(1000 + langACount); // "returned installed OCR lanuages";
                }


                if (args.Length < 3)
                    Environment.Exit(-33); // "please OCR languages as argument";

                ocrlanginput = args[2];

                // A log path is read only when exactly four arguments are given; a fifth argument
                // turns logging off.
                if (args.Length == 4)
                    fileLog = args[3];

                // "a.txt" (5 characters) leaves logging off, while "ab.txt" (6) turns it on.
                if (fileLog.Length > 5)
                    bLog = true;

                String debug = "UI.Vision & OCR.Space say: Hello and Welcome" + Environment.NewLine;

                if (bLog)
                {
                   // WriteAllText overwrites any earlier log, so the appends that follow in this
                   // run start from a fresh file.
                   File.WriteAllText(fileLog, debug); // clear log
                }

                // This check runs before the language lookup, so a missing image exits with -100
                // even if the language code is also invalid.
                if (!File.Exists(fileName))
                {
                    if (bLog)
                    {
                        File.AppendAllText(fileLog, fileName + "not found" + Environment.NewLine);
                    }
                    Environment.Exit(-100);
                }

                // Let's translate the OCR language code from ISO to Windows

                switch (ocrlanginput)
                {
                    case "ara":
                        ocrlang = "ar";
                        break;
                    case "bul":
                        ocrlang = "bg";
                        break;
                    case "bos":
                        ocrlang = "bs";
                        break;
                    case "cze":
                        ocrlang = "cs";
                        break;
                    case "dan":
                        ocrlang = "da";
                        break;
                    case "ger":
                        ocrlang = "de";
                        break;
                    case "gre":
                        ocrlang = "el";
                        break;
                    case "eng":
                        ocrlang = "en";
                        break;
                    case "spa":
                        ocrlang = "es";
                        break;
                    case "fin":
                        ocrlang = "fi";
                        break;
                    case "fre":
                        ocrlang = "fr";
                        break;
                    case "hrv":
                        ocrlang = "hr";
                        break;
                    case "hun":
                        ocrlang = "hu";
                        break;
                    case "ita":
                        ocrlang = "it";
                        break;
                    case "jap":
                        ocrlang = "ja";
                        break;
                    case "kor":
                        ocrlang = "ko";
                        break;
                    case "nor":
                        ocrlang = "nb";
                        break;
                    case "dut":
                        ocrlang = "nl";
                        break;
                    case "pol":
                        ocrlang = "pl";
                        break;
                    case "por":
                        ocrlang = "pt";
                        break;
                    case "rus":
                        ocrlang = "ru";
                        break;
                    case "slv":
                        ocrlang = "sl";
                        break;
                    case "swe":
                        ocrlang = "sv";
                        break;
                    case "tur":
                        ocrlang = "tr";
                        break;
                    case "chs":
                        ocrlang = "zh-Hans-CH";
                        break;
                    case "cht":
                        ocrlang = "zh-Hant-TW";
                        break;
                    
                }

                // Only codes listed in the switch set ocrlang. Anything else exits with -50,
                // including a whole tag that listing mode passed through unchanged.
                if (ocrlang == "") {
                    if (bLog) {
                        File.AppendAllText(fileLog, ocrlanginput + "<= OCR language not found" + Environment.NewLine);
                    }
                    Environment.Exit(-50);
                }


                // Call OCR engine
                
                string resultStr = GetStringFromImage2(fileName).Result;

                // resultStr is the intermediate FileParseResultModel JSON; the real output is
                // already written, and this extra print happens only when logging is on.
                if (bLog)
                {   // log to console only for debugging
                    Console.WriteLine(resultStr);
                }

            }
            else
            {
                // With no arguments the method returns after this message, so the process ends
                // with exit code 0.
                Console.WriteLine("Please supply an image as an argument");
            }
        }

        /// <summary>
        /// Loads the file with System.Drawing only to read its height and width; nothing is
        /// resized. A file that is not an image makes the constructor throw. Disposing the Bitmap
        /// releases the file before it is opened again.
        /// </summary>
        private void CheckAndResizeImage(string imagePath, out int height, out int width)
        {
  
            using (var bitMap = new System.Drawing.Bitmap(imagePath))
            {
                height = bitMap.Height; 
                width = bitMap.Width;
            }

        }


        /// <summary>
        /// Decodes the image into a BGRA8 SoftwareBitmap, runs OCRParser.ParseImage on it and packs
        /// the text, orientation and a combined overlay/checkbox JSON into a FileParseResultModel.
        /// An unreadable image returns an errored result; an OCR exception ends the process with
        /// -20.
        /// </summary>
        private FileParseResultModel ProcessImage(StorageFile imageFile, FileDetailsModel fileDetails)
        {
            var fileProcessingModel = new FileParseResultModel();
            fileProcessingModel.FileId = fileDetails.Id;

            // While this flag is false, the transform scales to the image's own size, so the
            // dimensions are unchanged.
            var resizeToSmaller = false;

            var imgheight = 0;
            var imgwidth = 0;

            try
            {
                CheckAndResizeImage(imageFile.Path, out imgheight, out imgwidth);
            }
            catch (Exception e)
            {
                // The caller still writes this result, so an unreadable image ends up as
                // ErrorMessage and ErrorDetails in the output rather than as an exit code.
                fileProcessingModel.IsErrored = true;
                fileProcessingModel.ErrorMessage = "Please check the image. The image is corrupt.";
                fileProcessingModel.ErrorDetails =
                    "Error occurred when trying to check and resize the image. Exception: " + e.ToString();
                return fileProcessingModel;
            }

            // Windows image object
            var transform = new BitmapTransform
            {
                ScaledHeight = resizeToSmaller ? Convert.ToUInt32(imgheight * 1) : Convert.ToUInt32(imgheight),
                ScaledWidth = resizeToSmaller ? Convert.ToUInt32(imgwidth * 1) : Convert.ToUInt32(imgwidth)
            };

            var parsedResultBases = new List<ParserResult2>();

            ParserResult2 parserResult = null;

            // The asynchronous Windows calls are waited on synchronously. EXIF orientation is
            // ignored, so pixels are passed in stored order, and colour management is skipped.
            using (var stream = imageFile.OpenAsync(FileAccessMode.Read).GetAwaiter().GetResult())
            using (var scaledBitmap = BitmapDecoder.CreateAsync(stream).AsTask().GetAwaiter().GetResult()
                .GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied, transform,
                    ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage).AsTask().GetAwaiter().GetResult())
            {
                try
                {
                    // The overlay is requested regardless of fileDetails.IsOverlayRequired; only
                    // the language code and IsOneColumnOnly come from fileDetails.
                    parserResult = OCRParser.ParseImage(scaledBitmap, fileDetails.Language.LanguageCode, isOverlayRequired: true,
                                             isOverlayAllowedByApp: true, isOneColumnOnly: fileDetails.IsOneColumnOnly);
                }
                catch (Exception e)
                {
                    Console.WriteLine("{0} Exception caught.", e); // Error #123
                    // The exception goes to the console in every case; the two log lines are
                    // written only when logging is on, and then the process exits with -20.
                    if (bLog)
                    {
                        File.AppendAllText(fileLog, "Error #123: " + e.ToString() + Environment.NewLine);
                    }
                    if (bLog)
                    {
                        File.AppendAllText(fileLog, "Unable to parse the image.Language not supported #123: " + fileDetails.Language.LanguageCode + Environment.NewLine);
                    }

                    Environment.Exit(-20);                // "closing due to error while parsing OCR"
                }

                parserResult.TextOrientation = "0";
            }

            if (parserResult == null)
            {
                parserResult = new ParserResult2()
                {
                    ParsedText = "",
                    TextOverlay = null,
                    TextOrientation = "0"
                };
            }

            fileProcessingModel.ParsedText = parserResult.ParsedText;
            var textOverlayInJSON = JsonConvert.SerializeObject(parserResult.TextOverlay);
            fileProcessingModel.TextOrientation = parserResult.TextOrientation;

            var boxesJSON = parserResult.BoxesJSON;
            // Concatenation inserts boxesJSON as raw JSON, so it must already be valid. With a
            // null overlay and no boxes the result reads
            // {"TextOverlay":null,"CheckBoxParsingResult":""}.
            fileProcessingModel.ParsedJSON = @"{""TextOverlay"":" + textOverlayInJSON + @",""CheckBoxParsingResult"":" + (!string.IsNullOrEmpty(boxesJSON) ? boxesJSON : @"""""") + "}";

            return fileProcessingModel;
        }

        /// <summary>
        /// Writes an OCRParsedResult2 holding a single FileParsedResultBase2, with doubles limited
        /// to two decimals, to the output target. It returns the intermediate FileParseResultModel
        /// JSON instead. Any exception is logged and ends the process with -20.
        /// </summary>
        private async Task<string> GetStringFromImage2(string filePath)
        {
            try 
            {
                StorageFile file = await StorageFile.GetFileFromPathAsync(filePath);

                // Id stays 0, so FileId is 0, and IsOneColumnOnly stays false for the parser call.
                FileDetailsModel fileDetails = new FileDetailsModel()
                {
                    AllowedPages = 1,
                    IsOverlayRequired = true,
                    Language = new LanguageModel() { LanguageCode = ocrlang }
                };

                var stopwatchRemote = new System.Diagnostics.Stopwatch();

                // Timing covers image processing and result assembly, but not the file lookup
                // above.
                stopwatchRemote.Start();

                var pRes = ProcessImage(file, fileDetails);

                // This intermediate snapshot is what Run receives; it is not the written output.
                var json = JsonConvert.SerializeObject(pRes, Formatting.Indented);

                // now with the OCR result inside,  we need to make a plain standard OCR.space result out of it

                var textOverlay = pRes.ParsedJSON != null ? JsonConvert.DeserializeObject<Overlay2>(pRes.ParsedJSON) : new Overlay2();

                var OCRResult = new OCRParsedResult2();
                OCRResult.ParsedResults = new List<FileParsedResultBase2>();

                var result = new FileParsedResultBase2();
                result.TextOverlay = textOverlay.TextOverlay;


                result.ParsedText = pRes.ParsedText;
                // These are copied through, so the corrupt-image message from ProcessImage reaches
                // the written output.
                result.ErrorMessage = pRes.ErrorMessage;
                result.ErrorDetails = pRes.ErrorDetails;
                stopwatchRemote.Stop();
                OCRResult.ProcessingTimeInMilliseconds = stopwatchRemote.ElapsedMilliseconds.ToString();
                OCRResult.ParsedResults.Add(result);

                JsonSerializerSettings settings = new JsonSerializerSettings();
                // The converter affects only this output; the returned json uses default number
                // formatting.
                settings.Converters = new[] { new MyDoubleJsonConverter() };

                if (fileOutJSON.StartsWith("echo"))
                { 
                    Console.WriteLine(JsonConvert.SerializeObject(OCRResult, Formatting.Indented, settings)); 
                }
                else
                {
                    File.WriteAllText(fileOutJSON, JsonConvert.SerializeObject(OCRResult, Formatting.Indented, settings));
                }

                if (bLog)
                    File.AppendAllText(fileLog, "All done!" + Environment.NewLine);

                return json;
            }
            catch (Exception e)
            {
                if (bLog)
                {
                    File.AppendAllText(fileLog, "Win10 OCR error in code:  " + e.ToString() + Environment.NewLine);
                }
                // Environment.Exit never returns; the return below only satisfies the language
                // rule that every path must return a value.
                Environment.Exit(-20);                // "closing due to error while reading the image or writing the result"
                return "Win10 OCR error in code:  " + e.ToString();
            }

        }


        /// <summary>
        /// Recognizes text directly with a Windows OcrEngine fixed to en-US, ignoring ocrlang. It
        /// bypasses ProcessImage, writes no output and returns the text behind a fixed prefix.
        /// </summary>
        private async Task<string> GetStringFromImage(string filePath)
        {
            var engine = Windows.Media.Ocr.OcrEngine.TryCreateFromLanguage(new Windows.Globalization.Language("en-US"));

            StorageFile file = await StorageFile.GetFileFromPathAsync(filePath);
            var stream = await file.OpenAsync(FileAccessMode.Read);
            var decoder = await BitmapDecoder.CreateAsync(stream);

            var softwareBitmap = await decoder.GetSoftwareBitmapAsync();

            var ocrResult = await engine.RecognizeAsync(softwareBitmap);

            return "erster test (MINI code): " + ocrResult.Text;
        }


    }  // end main class

}  // end namespace
