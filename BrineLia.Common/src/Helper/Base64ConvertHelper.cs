/*
 * Decodes Base64 text, optionally wrapped in a data-URI prefix, into an image, raw bytes or UTF-8
 * text, and encodes UTF-8 text back to Base64.
 */
using System.Drawing;
using System.IO;
using System.Text;
using System;

namespace BrineLia.Common.Helper
{
    public static class Base64ConvertHelper
    {
        public static Image ConvertFromBase64ToImage(string base64String)
        {
            // Non-empty input goes through MimeTypeHelper.ExtractBase64DataWithoutMime, which
            // keeps only the text after "base64,"; null or empty input reaches
            // Convert.FromBase64String unchanged.
            if (!String.IsNullOrEmpty(base64String))
            {
                base64String = MimeTypeHelper.ExtractBase64DataWithoutMime(base64String);
            }

            // The stream stays open: the image reads from it for its whole life.
            var ms = new MemoryStream(Convert.FromBase64String(base64String));
            return Image.FromStream(ms);
        }
        public static byte[] ConvertFromBase64ToByteArray(string base64String)
        {
            if (!String.IsNullOrEmpty(base64String))
            {
                base64String = MimeTypeHelper.ExtractBase64DataWithoutMime(base64String);
            }
            return Convert.FromBase64String(base64String);
        }

        public static string ConvertFromBase64ToPlainText(string base64String)
        {
            if (!String.IsNullOrEmpty(base64String))
            {
                base64String = MimeTypeHelper.ExtractBase64DataWithoutMime(base64String);
            }

            // Bytes are read as UTF-8, matching the encoding ConvertTextToBase64 uses.
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64String));
        }

        public static string ConvertTextToBase64(string inputText)
        {
            // Inverse of ConvertFromBase64ToPlainText: "hi" becomes "aGk=".
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(inputText));
        }
    }
}
