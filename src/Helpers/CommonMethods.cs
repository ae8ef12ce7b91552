/*
 * Maps upload content types to file extensions, checks extensions against a fixed list, collapses
 * whitespace, and reads per-file options embedded in a file name. A file name carries options as
 * '#'-separated segments such as ocrlang=xx or isoverlayrequired=true. Each of the two option
 * readers splits the name on '#', takes the first segment whose lowercase form starts with its
 * key, and splits that segment on '='. A missing, malformed or unparsable option gives a default
 * value rather than an exception, but a null file name throws.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
namespace OCRReaderDesktopApp.Helpers
{
    static class CommonMethods
    {
        #region Methods

        #region Common methods

        /// <summary>
        /// Gets the extension from content type.
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        /// <returns>Extensions</returns>
        public static string GetExtensionFromContentType(string contentType)
        {
            string result;
            // Matching is exact and case-sensitive. The three PDF content types all map to .pdf,
            // and any other value, including null, gives an empty string.
            switch (contentType)
            {
                case "image/bmp":
                    result = ".bmp";
                    break;
                case "image/jpeg":
                    result = ".jpg";
                    break;
                case "image/png":
                    result = ".png";
                    break;
                case "image/gif":
                    result = ".gif";
                    break;
                case "application/pdf":
                case "application/x-pdf":
                case "application/vnd.pdf":
                    result = ".pdf";
                    break;
                case "image/webp":
                    result = ".webp";
                    break;
                default:
                    result = string.Empty;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Determines whether [is valid extension] [the specified extension].
        /// </summary>
        /// <param name="extension">The extension.</param>
        /// <returns></returns>
        public static bool IsValidExtension(string extension)
        {
            bool result = false;
            // Both .jpg and .jpeg are accepted, although GetExtensionFromContentType only produces
            // .jpg. The comparison is case-sensitive, so ".JPG" returns false, and so does null.
            switch (extension)
            {
                case ".jpg":
                case ".bmp":
                case ".gif":
                case ".png":
                case ".pdf":
                case ".webp":
                case ".jpeg":
                    result = true;
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Each run of one or more whitespace characters becomes a single replacement; for example
        /// "a \t b" with "_" gives "a_b".
        /// </summary>
        private static readonly Regex _sWhitespace = new Regex(@"\s+");
        public static string ReplaceWhitespace(string input, string replacement)
        {
            return _sWhitespace.Replace(input, replacement);
        }

        /// <summary>
        /// Extracts the language code from file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>Language code</returns>
        public static string ExtractLanguageCodeFromFileName(string fileName)
        {
            // Splitting "scan#OCRLang=fr-FR#p.jpg" on '#' gives the segments "scan",
            // "OCRLang=fr-FR" and "p.jpg".
            string[] fileNameArr = fileName.Split('#').ToArray();

            // The key test is case-insensitive, but the value is returned as written, so the
            // example above yields "fr-FR".
            if (fileNameArr!=null && fileNameArr.Where(x => !string.IsNullOrEmpty(x) && x.ToLower().StartsWith("ocrlang")).Any())
            {
                string[] fileParam = fileNameArr.Where(x => x.ToLower().StartsWith("ocrlang")).FirstOrDefault().Split('=');
                // The segment must split into exactly two parts with a non-empty value, so
                // "ocrlang=a=b" and "ocrlang=" both fall back to en-US.
                if (fileParam != null && fileParam.Count() == 2 && !string.IsNullOrEmpty(fileParam[1]))
                {
                    return fileParam[1];
                }
                else
                {
                    return "en-US";
                }

            }
            else
            {
                return "en-US";
            }
        }

        /// <summary>
        /// Determine if Overlay is required for the file or not.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>true - Overlay Required, false - No overlay required</returns>
        public static bool IsOverlayRequiredForFile(string fileName)
        {
            string[] fileNameArr = fileName.Split('#').ToArray();

            if (fileNameArr != null && fileNameArr.Where(x => !string.IsNullOrEmpty(x) && x.ToLower().StartsWith("isoverlayrequired")).Any())
            {
                // This uses the same prefix test as the Any() check above, so FirstOrDefault finds
                // a segment here.
                string[] fileParam = fileNameArr.Where(x => !string.IsNullOrEmpty(x) && x.ToLower().StartsWith("isoverlayrequired")).FirstOrDefault().Split('=');
                if (fileParam != null && fileParam.Count() == 2 && !string.IsNullOrEmpty(fileParam[1]))
                {
                    try
                    {
                        // Convert.ToBoolean accepts true or false in any letter case, so
                        // "isOverlayRequired=True" gives true. Any other text throws
                        // FormatException, which is caught below and treated as no overlay.
                        return Convert.ToBoolean(fileParam[1]);
                    }
                    catch
                    {
                        return false;
                    } 
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }
        }

        #endregion Common methods

        #endregion Methods
    }
}
