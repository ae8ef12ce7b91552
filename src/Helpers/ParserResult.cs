using System.Collections.Generic;

namespace OCRReaderDesktopApp.Helpers
{
    public class ParserResult
    {
        #region Properties

        /// <summary>
        /// Gets or sets the parsed text.
        /// </summary>
        /// <value>
        /// The parsed text.
        /// </value>
        public string ParsedText { get; set; }

        /// <summary>
        /// Gets or sets the position XML.
        /// </summary>
        /// <value>
        /// The position XML.
        /// </value>
        public string PositionXML { get; set; }

        #endregion
    }
    public class ParserResult2
    {
        #region Properties

        /// <summary>
        /// Gets or sets the parsed text.
        /// </summary>
        /// <value>
        /// The parsed text.
        /// </value>
        public string ParsedText { get; set; }

        public string TextOrientation { get; set; }

        /// <summary>
        /// Gets or sets the overlay.
        /// </summary>
        /// <value>
        /// The overlay.
        /// </value>
        public Overlay TextOverlay { get; set; }

        public string BoxesJSON { get; set; }
        #endregion
    }

    public class Overlay
    {
        /// <summary>
        /// Gets or sets the lines.
        /// </summary>
        /// <value>
        /// The lines.
        /// </value>
        public List<Line> Lines { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Overlay"/> has overlay.
        /// </summary>
        /// <value>
        ///   <c>true</c> if has overlay; otherwise, <c>false</c>.
        /// </value>
        public bool HasOverlay { get; set; }

        public string Message { get; set; }
    }

    public class Line
    {
        /// <summary>
        /// Gets or sets the line text.
        /// </summary>
        /// <value>
        /// The line text.
        /// </value>
        public string LineText { get; set; }

        /// <summary>
        /// Gets or sets the words.
        /// </summary>
        /// <value>
        /// The words.
        /// </value>
        public List<Word> Words { get; set; }

        public double MaxHeight { get; set; }

        public double MinTop { get; set; }

        public double MaxBottom { get; set; }

        public double MeanHeight { get; set; }

        public double MinLeftDistance { get; set; }

    }

    public class Word
    {
        /// <summary>
        /// Gets or sets the word text.
        /// </summary>
        /// <value>
        /// The word text.
        /// </value>
        public string WordText { get; set; }

        /// <summary>
        /// Gets or sets the left.
        /// </summary>
        /// <value>
        /// The left.
        /// </value>
        public double Left { get; set; }

        /// <summary>
        /// Gets or sets the top.
        /// </summary>
        /// <value>
        /// The top.
        /// </value>
        public double Top { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public double Height { get; set; }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the bottom.
        /// </summary>
        /// <value>
        /// The bottom.
        /// </value>
        public double Bottom { get; set; }
    }
}
