using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// The results of one file, posted back to the server.
    /// </summary>
    public class UpdateFileResultsModel
    {
        public int FileId { get; set; }

        public bool IsErrored { get; set; }

        public string ErrorMessage { get; set; }

        public string ErrorDetails { get; set; }

        public List<FileParseResultModel> FileParseResults { get; set; }
    }
}
