/*
 * Reads a small JSON object embedded in one line of an HTML template. The first two methods split
 * the template into lines, take the first line that contains the placeholder, extract the first
 * brace-delimited text and deserialize it into an ExpandoObject, then convert the values to int or
 * string. Failures are caught and added as logged violations instead of being thrown. When no line
 * contains the placeholder, Data stays null and no violation is added. GetMarginValues joins a
 * dictionary's values with spaces.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BrineLia.Common.ExtendedResult;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BrineLia.Common.Helper
{
    public static class HtmlMetadataHelper
    {
        public static IDataResult<Dictionary<string, int>> GetCoordinatesFromTemplate(string htmlTemplate, string placeHolder)
        {
            var result = new DataResult<Dictionary<string, int>>();
            try
            {
                // Splits on CRLF, CR or LF, so templates with any line ending are handled.
                var lines = Regex.Split(htmlTemplate, "\r\n|\r|\n");

                if (lines.Any(line => line.Contains(placeHolder)))
                {
                    var bioLine = lines.FirstOrDefault(x => x.Contains(placeHolder));
                    if (bioLine != null)
                    {
                        // The lazy match ends at the first closing brace, so only a flat object is
                        // captured; a line holding {"x":"10","y":"20"} yields exactly that object.
                        // A line with no braces gives an empty match, and the later conversion
                        // then fails and is reported as a violation.
                        var json = Regex.Match(bioLine, @"\{(.*?)\}").ToString();

                        var converter = new ExpandoObjectConverter();
                        dynamic expandoObject = JsonConvert.DeserializeObject<ExpandoObject>(json, converter);

                        // Each value is parsed from its text: a JSON 10 or "10" gives 10, while
                        // "10px" or 1.5 throws. In that case the whole result is dropped and a
                        // violation is recorded.
                        result.Data = ((IDictionary<string, object>) expandoObject).ToDictionary(aR => aR.Key, aR => int.Parse(aR.Value.ToString()));

                    }


                }
            }
            catch (Exception e)
            {
                // The exception is stored and logged at Error by the Violation constructor.
                result.AddViolation(e);
            }
            return result;
        }

        public static IDataResult<Dictionary<string, string>> GetPageValueFromTemplate(string htmlTemplate, string placeHolder)
        {
            var result = new DataResult<Dictionary<string, string>>();
            try
            {
                var lines = Regex.Split(htmlTemplate, "\r\n|\r|\n");

                if (lines.Any(line => line.Contains(placeHolder)))
                {
                    var bioLine = lines.FirstOrDefault(x => x.Contains(placeHolder));
                    if (bioLine != null)
                    {
                        var json = Regex.Match(bioLine, @"\{(.*?)\}").ToString();
                        var converter = new ExpandoObjectConverter();
                        dynamic expandoObject = JsonConvert.DeserializeObject<ExpandoObject>(json, converter);
                        // Every value is kept as text, so a JSON number 10 becomes "10".
                        result.Data = ((IDictionary<string, object>)expandoObject).ToDictionary(aR => aR.Key, aR => aR.Value.ToString());

                    }


                }
            }
            catch (Exception e)
            {
                result.AddViolation(e);
            }
            return result;
        }


        /// <summary>
        /// Concatenates the values in dictionary enumeration order, each followed by a space:
        /// {"top":"1","left":"2"} gives "1 2 ", with a trailing space, and an empty dictionary
        /// gives "".
        /// </summary>
        public static IDataResult<string> GetMarginValues(Dictionary<string, string> marginsValues)
        {
            var result = new DataResult<string>();
            try
            {
                var sb = new StringBuilder();
                foreach (var item in marginsValues)
                {
                    sb.Append(item.Value + " ");
                }

                result.Data = sb.ToString();

            }
            catch (Exception e)
            { 
                // Only the message is kept, at the Unspecified level, and Data is set to an empty
                // string rather than null.
                result.AddViolation(e.Message);
                result.Data = string.Empty;
                return result;
            }
            return result;
        }
    }
}
