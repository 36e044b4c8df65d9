/*
 * Content kinds; the zero default is ImagePng, not Unknown.
 */
namespace BrineLia.Common.Enum
{
    public enum MimeType
    {
        ImagePng,
        ApplicationPdf,
        TextPlain,
        Html,
        Unknown
    }
}
