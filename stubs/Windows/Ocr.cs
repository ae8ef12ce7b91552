// Stand-in for the Windows Runtime API on machines without it: Windows.Media.Ocr,
// handing on to Debian's tesseract-ocr.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Globalization;
using Windows.Graphics.Imaging;

namespace Windows.Media.Ocr
{
    public sealed class OcrEngine
    {
        private static readonly Dictionary<string, string> _ScriptCodes = new Dictionary<string, string>
        {
            { "zh-Hans", "chi_sim" },
            { "zh-Hant", "chi_tra" }
        };

        // The first line of the list names the data folder; each further line is one language.
        private static readonly Lazy<List<string>> _InstalledCodes = new Lazy<List<string>>(() =>
            ExternalTool.Run("tesseract", "--list-langs").Split('\n').Skip(1).Select(x => x.Trim()).Where(x => x.Length > 0).ToList());

        private readonly string _Code;

        private OcrEngine(string code)
        {
            _Code = code;
        }

        /// <summary>
        /// The largest width or height that tesseract reads.
        /// </summary>
        public static uint MaxImageDimension => 32767;

        /// <summary>
        /// The languages of the installed tesseract data.
        /// </summary>
        public static IReadOnlyList<Language> AvailableRecognizerLanguages
        {
            get
            {
                return _InstalledCodes.Value.Select(ToLanguageTag).Where(x => x != null).Select(x => new Language(x)).ToList();
            }
        }

        /// <summary>
        /// Whether tesseract data for the language is installed.
        /// </summary>
        public static bool IsLanguageSupported(Language language)
        {
            return _InstalledCodes.Value.Contains(ToTesseractCode(language.LanguageTag));
        }

        /// <summary>
        /// An engine for the language, or null when it is not installed.
        /// </summary>
        public static OcrEngine TryCreateFromLanguage(Language language)
        {
            return IsLanguageSupported(language) ? new OcrEngine(ToTesseractCode(language.LanguageTag)) : null;
        }

        /// <summary>
        /// Reads the bitmap's lines and words with tesseract.
        /// </summary>
        public Task<OcrResult> RecognizeAsync(SoftwareBitmap bitmap)
        {
            // Windows returns an IAsyncOperation from this method, while this stub runs tesseract
            // on a pool thread and returns a plain Task, so callers need no WinRT await support.
            return Task.Run(() =>
            {
                string imagePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
                try
                {
                    bitmap.Bitmap.Save(imagePath, ImageFormat.Png);
                    return ReadTsv(ExternalTool.Run("tesseract", imagePath, "stdout", "-l", _Code, "tsv"));
                }
                finally
                {
                    File.Delete(imagePath);
                }
            });
        }

        private static OcrResult ReadTsv(string tsv)
        {
            // Columns: level page_num block_num par_num line_num word_num left top width height conf text; level 5 is a word.
            List<OcrLine> lines = new List<OcrLine>();
            string lastLineKey = null;
            foreach (string row in tsv.Split('\n').Skip(1))
            {
                string[] cells = row.TrimEnd('\r').Split('\t');
                if (cells.Length < 12 || cells[0] != "5" || string.IsNullOrWhiteSpace(cells[11]))
                {
                    continue;
                }
                string lineKey = string.Join(".", cells, 1, 4);
                if (lineKey != lastLineKey)
                {
                    lines.Add(new OcrLine());
                    lastLineKey = lineKey;
                }
                lines[lines.Count - 1]._Words.Add(new OcrWord(cells[11].Trim(), new Rect(double.Parse(cells[6], CultureInfo.InvariantCulture),
                    double.Parse(cells[7], CultureInfo.InvariantCulture), double.Parse(cells[8], CultureInfo.InvariantCulture), double.Parse(cells[9], CultureInfo.InvariantCulture))));
            }
            return new OcrResult(lines);
        }

        private static string ToTesseractCode(string languageTag)
        {
            string script = _ScriptCodes.Keys.FirstOrDefault(x => languageTag.StartsWith(x, StringComparison.OrdinalIgnoreCase));
            if (script != null)
            {
                return _ScriptCodes[script];
            }
            try
            {
                return new CultureInfo(languageTag).ThreeLetterISOLanguageName;
            }
            catch (CultureNotFoundException)
            {
                return languageTag;
            }
        }

        private static string ToLanguageTag(string code)
        {
            string script = _ScriptCodes.Keys.FirstOrDefault(x => _ScriptCodes[x] == code);
            return script ?? CultureInfo.GetCultures(CultureTypes.NeutralCultures)
                .Where(x => x.Name.Length > 0 && x.ThreeLetterISOLanguageName == code).Select(x => x.Name).FirstOrDefault();
        }
    }

    /// <summary>
    /// This stub's result has no TextAngle, which the Windows class offers as the detected skew of
    /// the text.
    /// </summary>
    public sealed class OcrResult
    {
        internal OcrResult(IReadOnlyList<OcrLine> lines)
        {
            Lines = lines;
        }

        public IReadOnlyList<OcrLine> Lines { get; }

        public string Text => string.Join(" ", Lines.Select(x => x.Text));
    }

    public sealed class OcrLine
    {
        internal readonly List<OcrWord> _Words = new List<OcrWord>();

        public IReadOnlyList<OcrWord> Words => _Words;

        public string Text => string.Join(" ", Words.Select(x => x.Text));
    }

    public sealed class OcrWord
    {
        internal OcrWord(string text, Rect boundingRect)
        {
            Text = text;
            BoundingRect = boundingRect;
        }

        public string Text { get; }

        public Rect BoundingRect { get; }
    }
}
