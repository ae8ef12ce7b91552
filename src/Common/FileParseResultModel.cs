namespace Common
{
    /// <summary>
    /// The result of reading one image or page of a file.
    /// </summary>
    public class FileParseResultModel
    {
        public int FileId { get; set; }

        public bool IsErrored { get; set; }

        public string ErrorMessage { get; set; }

        public string ErrorDetails { get; set; }

        public string ParsedText { get; set; }

        public string TextOrientation { get; set; }

        /// <summary>
        /// The text overlay as JSON: {"TextOverlay":...,"CheckBoxParsingResult":...}.
        /// </summary>
        public string ParsedJSON { get; set; }
    }
}
