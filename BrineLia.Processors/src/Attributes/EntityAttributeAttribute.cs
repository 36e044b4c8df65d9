/*
 * Tags a property with an entity attribute key, always passed explicitly, and a required flag that
 * defaults to true; both are set only in the constructor.
 */
using System;

namespace BrineLia.Processors.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class EntityAttributeAttribute : Attribute
    {
        public EntityAttributeAttribute(string entityAttributeKey, bool required = true)
        {
            EntityAttributeKey = entityAttributeKey;
            Required = required;
        }

        public string EntityAttributeKey { get; private set; }

        public bool Required { get; private set; }
    }
}
