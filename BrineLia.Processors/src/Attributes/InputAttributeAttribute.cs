/*
 * Tags a property with an input key and a required flag, true by default; when no key is given,
 * CallerMemberName substitutes the decorated property's own name.
 */
using System;

namespace BrineLia.Processors.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class InputAttributeAttribute : Attribute
    {
        public InputAttributeAttribute([System.Runtime.CompilerServices.CallerMemberName] string inputConfigAttributeKey = null, bool required = true)
        {
            InputConfigAttributeKey = inputConfigAttributeKey;
            Required = required;
        }

        public string InputConfigAttributeKey { get; private set; }

        public bool Required { get; private set; }
    }
}
