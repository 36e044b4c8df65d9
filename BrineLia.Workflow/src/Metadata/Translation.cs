/*
 * Pairs a language id with display text. Lookups match LanguageId by plain string equality and
 * return Text.
 */
namespace BrineLia.Workflow.Metadata
{
    public class Translation
    {
        public Translation(string languageId, string text)
        {
            LanguageId = languageId;
            Text = text;
        }

        public string LanguageId { get; private set; }

        public string Text { get; private set; }
    }
}
