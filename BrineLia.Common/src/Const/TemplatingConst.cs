/*
 * Shared templating strings: a PNG data URI prefix for base64 image text, a temporary HTML file
 * name, and a JSON property name.
 */
namespace BrineLia.Common.Const
{
    public static class TemplatingConst
    {
        public const string Base64String = "data:image/png;base64,";
        public const string TemporaryTemplateFileName = "temporaryHtmlTemplate.html";
        public const string WorkingDirectoryJsonPropertyName = "_workingDirectory";
    }
}
