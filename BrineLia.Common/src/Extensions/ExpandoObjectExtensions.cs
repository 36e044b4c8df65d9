/*
 * Renders ExpandoObject and dictionary trees as indented text, with each key on its own line
 * followed by its value. Nested expandos and sequences of expandos are rendered recursively one
 * tab deeper. Null values print as NULL, and any other value uses ToString, optionally cut to
 * maxLineLength characters.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Text;

namespace BrineLia.Common.Extensions
{
    public static class ExpandoObjectExtensions
    {
        public static string ToStringHierarchical(this ExpandoObject expando, int? maxLineLength = null)
        {
            return ExpandoToString(expando, 0, maxLineLength);
        }

        public static string ExpandoToString(ExpandoObject expando, int padding = 0, int? maxLineLength = null)
        {
            return DictionaryToString(expando, padding, maxLineLength);
        }


        public static string DictionaryToString(this IDictionary<string,object> dictionary, int padding = 0, int? maxLineLength = null)
        {
            var sb = new StringBuilder();
            foreach (var key in dictionary.Keys)
            {
                // The key line and a plain value use the current padding; only nested objects move
                // to padding + 1.
                sb.AppendLine($"{new string('\t', padding)}{key}:");
                var value = dictionary[key];
                string stringValue;
                if (value == null)
                {
                    stringValue = "NULL";
                    sb.AppendLine($"{new string('\t', padding)}{stringValue}");
                }
                else if (value is ExpandoObject)
                {
                    // The nested text already ends with a newline, so AppendLine leaves a blank
                    // line after it.
                    stringValue = ExpandoToString(value as ExpandoObject, padding + 1, maxLineLength);
                    sb.AppendLine($"{stringValue}");
                }
                else if (value is IEnumerable<ExpandoObject>)
                {
                    var list = new StringBuilder();
                    foreach (var item in value as System.Collections.IEnumerable)
                    {
                        // Each item is wrapped in bracket lines, and its keys are at the same
                        // depth as the brackets.
                        list.AppendLine($"{new string('\t', padding + 1)}{"["}");
                        var innerObservationValue = ExpandoToString(item as ExpandoObject, padding + 1, maxLineLength);
                        list.AppendLine(innerObservationValue);
                        list.AppendLine($"{new string('\t', padding + 1)}{"]"}");
                    }
                    stringValue = list.ToString();
                    sb.AppendLine($"{stringValue}");
                }
                else
                {
                    stringValue = value.ToString();
                    // A null or non-positive limit means no cut: "abcdef" with 4 gives "abcd", and
                    // with 10 it stays whole.
                    if (maxLineLength != null && maxLineLength.Value > 0)
                    {
                        stringValue = stringValue.Substring(0, maxLineLength.Value > stringValue.Length ? stringValue.Length : maxLineLength.Value);
                    }
                    sb.AppendLine($"{new string('\t', padding)}{stringValue }");
                }
            }

            return sb.ToString();
        }

        public static bool HasAttribute(this ExpandoObject expando, string key)
        {
            // Tests for the key through the expando's dictionary view.
            return ((IDictionary<string, object>)expando).ContainsKey(key);
        }
    }
}
