/*
 * Marks a property with a configuration key and a required flag, both set only in the constructor.
 */
using System;

namespace BrineLia.Processors.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigAttributeAttribute : Attribute
    {
        /// <summary>
        /// With no key given, CallerMemberName fills in the decorated property's name, so a bare
        /// [ConfigAttribute] on Major gives key "Major"; required defaults to true.
        /// </summary>
        public ConfigAttributeAttribute([System.Runtime.CompilerServices.CallerMemberName] string configAttributeKey = null, bool required = true)
        {
            ConfigAttributeKey = configAttributeKey;
            Required = required;
        }

        public string ConfigAttributeKey { get; private set; }

        public bool Required { get; private set; }
    }
}
