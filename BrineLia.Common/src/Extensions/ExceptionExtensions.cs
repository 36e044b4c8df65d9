/*
 * Renders an exception together with its InnerException chain in three forms: indented text, a
 * JSON string, and an anonymous object for embedding in larger JSON. Each form recurses through
 * the chain until InnerException is null.
 */
using System;
using System.Text;
using BrineLia.Common.Helper;

namespace BrineLia.Common.Extensions
{
    public static class ExceptionExtensions
    {
        public static string ToStringDebug(this Exception exception)
        {
            return ExceptionToString(exception, 0, new StringBuilder());
        }

        /// <summary>
        /// All levels append to one shared StringBuilder, and each inner level is indented one more
        /// tab, so the second inner exception's lines start with two tabs.
        /// </summary>
        private static string ExceptionToString(Exception exception, int padding, StringBuilder sb)
        {
            var tabs = new string('\t', padding);

            sb.AppendLine($"{tabs}Type: {exception.GetType()}");
            sb.AppendLine($"{tabs}HResult: {exception.HResult}");
            sb.AppendLine($"{tabs}Source: {exception.Source}");
            sb.AppendLine($"{tabs}TargetSite: {exception.TargetSite}");
            sb.AppendLine($"{tabs}Message: {exception.Message}");
            sb.AppendLine($"{tabs}StackTrace: {exception.StackTrace}");
           
            if (exception.InnerException != null)
            {
                sb.AppendLine($"{tabs}Inner exception details:");
                // The return value is ignored, because the text is already in the shared builder
                // that the outermost call returns.
                ExceptionToString(exception.InnerException, padding + 1, sb);
            }
            return sb.ToString();
        }

        public static string ToJson(this Exception exception)
        {
            // Inner is serialized into a string first, so the inner exception appears as a quoted
            // JSON string rather than a nested object.
            return (new
            {
                Type = exception.GetType(),
                HResult = exception.HResult,
                Source = exception.Source,
                TargetSite = exception.TargetSite,
                Message = exception.Message,
                StackTrace = exception.StackTrace,
                Inner = exception.InnerException != null ? exception.InnerException.ToJson() : null
            }).ConvertToJson();
        }

        /// <summary>
        /// Keeps Inner as a nested object so that a single serialization produces properly nested
        /// JSON.
        /// </summary>
        public static object ToJsonObject(this Exception exception)
        {
            return new
            {
                Type = exception.GetType(),
                HResult = exception.HResult,
                Source = exception.Source,
                TargetSite = exception.TargetSite,
                Message = exception.Message,
                StackTrace = exception.StackTrace,
                Inner = exception.InnerException != null ? exception.InnerException.ToJsonObject() : null
            };
        }
    }
}
