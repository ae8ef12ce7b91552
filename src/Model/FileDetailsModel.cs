/*
 * Bundles the settings for one OCR request: file location, language, page limit, engine,
 * rotate/scale mode, searchable-PDF flags and checkbox-detection options. ProcessImage in ocr3
 * reads Id, Language.LanguageCode and IsOneColumnOnly. GetStringFromImage2 sets only AllowedPages,
 * IsOverlayRequired and Language, so the other members keep their defaults there.
 */
using Common;

namespace OCRReaderDesktopApp.Model
{
    internal class FileDetailsModel
    {       

        public int Id { get; set; }

        public bool IsOverlayRequired { get; set; }
      
        public LanguageModel Language { get; set; }

        public bool IsURL { get; set; }
      
        public string FilePath { get; set; }

        public int AllowedPages { get; set; }
      
        public string ProcessingClientID { get; set; }

        public bool IsCreateSearchablePDF { get; set; }

        public bool isSearchablePdfHideTextLayer { get; set; }

        public string UserSelectedExtension { get; set; }

        public RotateAndScaleMode RotateAndScaleMode { get; set; }

        /// <summary>
        /// Engine type: Normal,Searchable,Table,BusinessCard Engine, Receipt Engine
        /// </summary>
        public EngineType EngineType { get; set; }

        public bool IsDetectCheckBox { get; set; }

        public int BoxesTemplate { get; set; }

        public bool IsOneColumnOnly { get; set; }   // for views with columns

        public string CheckboxTemplateRegex { get; set; }

    }
}
