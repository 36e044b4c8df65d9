using BrineLia.Common.Enum;
using System.Text;
using System.Text.RegularExpressions;

namespace BrineLia.Common.Helper
{
    public static class MimeTypeHelper
    {
        /// <summary>
        /// Exract mime type from string data, also handle for MimeType.Unknown return
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static MimeType ExtractMimeTypeFromString(string input)
        {
            return ConvertStringToMimeType(ExtractMimeTypeFromString(input, null));
        }

        private static MimeType ConvertStringToMimeType(string mimeType)
        {
            switch (mimeType)
            {
                case "image/png":
                    return MimeType.ImagePng;
                case "application/pdf":
                    return MimeType.ApplicationPdf;
                case "text/plain":
                    return MimeType.TextPlain;
                case "text/html":
                    return MimeType.Html;
                default:
                    return MimeType.Unknown;
            }
        }

        /// <summary>
        /// Extracts mimeType from a string parameter e.g. data:image/png;base64,
        /// </summary>
        /// <param name="input"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static string ExtractMimeTypeFromString(string input, string pattern = null)
        {
            if (pattern == null)
            {
                pattern = @"(data:)([^;]*)";
            }

            var r = new Regex(pattern);

            var match = r.Match(input);

            return match.Groups[2].Value;
        }

        /// <summary>
        /// Extracts base64 encoded data from input data e.g. 
        /// data:image/png;base64,base64_encoded_data would result in
        /// a result only containing the base64_encoded_data part
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ExtractBase64DataWithoutMime(string input)
        {
            var r = new Regex(@"(base64,)([^ ]*)");

            var match = r.Match(input);

            return match.Groups[2].Value;
        }

        /// <summary>
        /// Adds mimetype information to base64 encoded data e.g.
        /// base64_encoded_data: b29sb3JlbSBpcHN1bSBkb2xvciBzaXQgYW1ldAo= and
        /// mime_type: image/png would result in
        /// data:image/png;base64,b29sb3JlbSBpcHN1bSBkb2xvciBzaXQgYW1ldAo=
        /// </summary>
        /// <param name="base64"></param>
        /// <param name="mimeType"></param>
        /// <returns></returns>
        public static string AddMimeTypeToBase64String(string base64, string mimeType)
        {
            var result = new StringBuilder();

            //data:image/png;base64,b29sb3JlbSBpcHN1bSBkb2xvciBzaXQgYW1ldAo=

            result.Append("data:")
                  .Append(mimeType)
                  .Append(";")
                  .Append("base64,")
                  .Append(base64);

            return result.ToString();
        }
    }
}
