/*
 * Immutable record of a language, set once through the constructor: its ISO code, title and file
 * column.
 */
namespace CalraTo.LocalizationManagement
{
    public class Language
    {
        public string Iso { get; private set; }
        public string Title { get; private set; }
        public int LanguageFileColumn { get; private set; }

        public Language(string iso, string title, int languageFileColumn)
        {
            Iso = iso;
            Title = title;
            LanguageFileColumn = languageFileColumn;
        }
    }
}
