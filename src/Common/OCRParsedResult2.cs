/*
 * Holds an OCR.space-style response: its parsed results and the processing time as text.
 */
using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// An OCR.space-style result.
    /// </summary>
    public class OCRParsedResult2
    {
        public List<FileParsedResultBase2> ParsedResults { get; set; }

        public string ProcessingTimeInMilliseconds { get; set; }
    }
}
