// Stand-in for the Windows Runtime API on machines without it: Windows.Globalization.
namespace Windows.Globalization
{
    public sealed class Language
    {
        /// <summary>
        /// Creates the language from its BCP-47 tag (en, en-US, de, zh-Hans...).
        /// </summary>
        public Language(string languageTag)
        {
            LanguageTag = languageTag;
        }

        public string LanguageTag { get; }
    }
}
