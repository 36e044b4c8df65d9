/*
 * Resolves a processor's config values, either as literals or as lookups into its context
 * attributes, entity attributes or event params. ExtractValuesForAllDataParams walks the config
 * and uses IsDataConfigParam to pick keys of the form "prefix->name". It then resolves each of
 * those through ExtractValueForParamKey and collects the values under the part after the arrow.
 * Violations are reported through DataResult objects rather than exceptions, and the first failing
 * key ends the whole extraction.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors.Exceptions;
using log4net;
using System;
using System.Collections.Generic;

namespace BrineLia.Processors.Helpers
{
    public static class ProcessorDataParamsValueExtractionHelper
    {
        #region Methods

        /// <summary>
        /// For example, a config entry "Data-&gt;Title" with value "EntityAttributes-&gt;DocTitle"
        /// puts processor.EntityAttributes["DocTitle"] into the result under "Title".
        /// </summary>
        public static IDataResult<IDictionary<string, object>> ExtractValuesForAllDataParams(
            DranoTiaProcessor processor)
        {
            var result = new DataResult<IDictionary<string, object>>
                         {
                             Data = new Dictionary<string, object>(),
                         };

            foreach (var configParam in processor.Config)
            {
                var paramKey = configParam.Key;

                // Only Data is read here, so a blank key is skipped silently: it gets a violation
                // and Data stays false.
                if (IsDataConfigParam(paramKey).Data)
                {
                    // IsDataConfigParam has already ensured the key splits into exactly two parts,
                    // so index 1 exists.
                    var dataParamKey = paramKey.Split(new[] { "->" }, StringSplitOptions.None)[1];

                    var valueExtraction = ExtractValueForParamKey(processor, paramKey);
                    if (valueExtraction.HasViolations)
                    {
                        result.MergeViolations(valueExtraction);
                        // The partial dictionary is returned along with the violation; values
                        // collected so far stay in Data.
                        return result;
                    }

                    // Add throws on a duplicate key, which happens when two config keys share the
                    // part after the arrow, such as "a->x" and "b->x".
                    result.Data.Add(dataParamKey, valueExtraction.Data);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the raw value when it has no arrow, or the referenced attribute when it has the
        /// form "Source-&gt;key". Missing keys, blank values and malformed references become
        /// violations.
        /// </summary>
        public static IDataResult<object> ExtractValueForParamKey(DranoTiaProcessor processor, string configParamKey)
        {
            var result = new DataResult<object>();

            if (!processor.Config.ContainsKey(configParamKey))
            {
                result.AddViolation(string.Format("Key [{0}] not found in processor's config", configParamKey));
                return result;
            }

            var configParamValue = processor.Config[configParamKey];

            if (string.IsNullOrWhiteSpace(configParamValue))
            {
                result.AddViolation("Processor's config param value is empty");
                return result;
            }

            // A value with no arrow, such as "42", is returned as the literal string.
            if (!configParamValue.Contains("->"))
            {
                result.Data = configParamValue;
                return result;
            }

            var configParamValueParts = configParamValue.Split(new[] { "->" }, StringSplitOptions.None);

            // A value such as "A->B->C" splits into three parts and is rejected.
            if (configParamValueParts.Length != 2)
            {
                result.AddViolation(string.Format(
                    "Processor's config param value has an incompatible format: {0}",
                    configParamValue));
                return result;
            }

            // Only the three source names matched in the switch below are accepted, so its default
            // branch cannot be reached.
            if (configParamValueParts.Length != 2 ||
                ((configParamValueParts[0] != "ContextAttributes") &&
                 (configParamValueParts[0] != "EntityAttributes") &&
                 (configParamValueParts[0] != "EventParams")))
            {
                result.AddViolation(string.Format(
                    "Processor's config param value has an incompatible format: {0}",
                    configParamValue));
                return result;
            }

            var source = configParamValueParts[0];
            var sourceParamKey = configParamValueParts[1];

            // Each source is indexed directly, with no check that sourceParamKey exists in it.
            switch (source)
            {
                case "ContextAttributes":
                    result.Data = processor.ContextAttributes[sourceParamKey];
                    break;
                case "EntityAttributes":
                    result.Data = processor.EntityAttributes[sourceParamKey];
                    break;
                case "EventParams":
                    result.Data = processor.EventParams[sourceParamKey];
                    break;
                default: break;
            }

            return result;
        }

        /// <summary>
        /// Data stays false when the text has no arrow or more than one, for example "Title" or
        /// "a-&gt;b-&gt;c". It becomes true for exactly one arrow, as in "Data-&gt;Title". Blank
        /// input adds a violation instead.
        /// </summary>
        public static IDataResult<bool> IsDataConfigParam(string configParam)
        {
            var result = new DataResult<bool>();

            if (string.IsNullOrWhiteSpace(configParam))
            {
                result.AddViolation("Provided value is empty");
                return result;
            }

            if (configParam.Split(new[] { "->" }, StringSplitOptions.None).Length != 2)
            {
                return result;
            }

            result.Data = true;
            return result;
        }

        #endregion
    }
}
