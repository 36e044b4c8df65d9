/*
 * Tags a property with a context key and a required flag that defaults to true; unlike the
 * configuration attribute, the key must always be passed explicitly.
 */
using System;

namespace BrineLia.Processors.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ContextAttributeAttribute : Attribute
    {
        public string ContextAttributeKey { get; private set; }

        public bool Required { get; private set; }

        public ContextAttributeAttribute(string contextAttributeKey, bool required = true)
        {
            ContextAttributeKey = contextAttributeKey;
            Required = required;
        }
    }
}
