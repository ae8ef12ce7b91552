/*
 * Wraps the language code that GetStringFromImage2 passes to OCRParser.ParseImage.
 */
namespace OCRReaderDesktopApp.Model
{    
    internal class LanguageModel
    {
        public string LanguageCode { get; set; }
    }
}
