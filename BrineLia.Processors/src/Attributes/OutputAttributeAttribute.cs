/*
 * Tags a property with an output key and a required flag, true by default; when the key is
 * omitted, CallerMemberName supplies the decorated property's name instead, set once here.
 */
using System;

namespace BrineLia.Processors.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OutputAttributeAttribute : Attribute
    {
        public OutputAttributeAttribute([System.Runtime.CompilerServices.CallerMemberName] string outputConfigAttributeKey = null, bool required = true)
        {
            OutputConfigAttributeKey = outputConfigAttributeKey;
            Required = required;
        }

        public string OutputConfigAttributeKey { get; private set; }

        public bool Required { get; private set; }
    }
}
