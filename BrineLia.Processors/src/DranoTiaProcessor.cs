using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors.Attributes;
using BrineLia.Processors.Exceptions;
using BrineLia.Processors.Helpers;
using BrineLia.Workflow;

namespace BrineLia.Processors
{
    /// <summary>
    /// Base class for processors which implements IProcessor.
    /// </summary>
    public abstract class DranoTiaProcessor : IProcessor
    {
        /// <summary>
        /// Created lazily per instance and named after the concrete type, so the log shows the
        /// derived step.
        /// </summary>
        private ILog logger;
        /// <summary>
        /// Gets the instance of a logger, creates it if not existing. 
        /// </summary>
        protected ILog Logger
        {
            get { return logger ?? (logger = LogManager.GetLogger(GetType())); }
        }
        /// <summary>
        /// Gets or sets the config.
        /// </summary>
        public Dictionary<string, string> Config { get; set; }
        /// <summary>
        /// Gets or sets the config values which are prepared for processing.
        /// Values equals to the raw Config contents but the values are prepared by the implementation (i.e. UpperCase of the given string).
        /// </summary>
        protected IDictionary<string, object> ConfigValues { get; private set; }

        /// <summary>
        /// Gets or sets the context attributes.
        /// </summary>
        public IDictionary<string, object> ContextAttributes { get; private set; }

        /// <summary>
        /// Gets or sets the event parameters.
        /// </summary>
        public IDictionary<string, object> EventParams { get; private set; }

        /// <summary>
        /// Gets or sets the entity attributes.
        /// </summary>
        public IDictionary<string, object> EntityAttributes { get; private set; }

        /// <summary>
        /// Internal runner for the processor, should only be called by the Executor, gets the Context.
        /// Acts as a wrapper for the ProcessDown manipulation and proceeding of the given Context to the next processor.
        /// </summary>
        /// <param name="context"> The Context.</param>
        /// <returns>IResult with violations</returns>
        public IResult Process(Context context)
        {
            // Base step that fills properties marked with context, entity and config attributes,
            // runs ProcessDown, hands over to the next step and then runs ProcessUp. Unlike
            // DranoTiaConfigurableProcessor, exceptions here are not caught and propagate to the
            // caller.
            var finalResult = new Result();
            // Throws InvalidCastException unless the context holds a concrete Dictionary<string,
            // object>.
            ContextAttributes = (Dictionary<string, object>)context.ContextAttributes;
            EventParams = context.EventParams;
            EntityAttributes = context.WfEntity.EntityAttributes;
            Logger.Debug("START ProcessDown. Event ID: " + context.EventId);
            // Must run before PrepareProcessorConfigAttributeProperties, which reads only
            // ConfigValues and never the raw Config.
            FillConfigParamValues();
            PrepareProcessorContextAttributeProperties(context);
            // Context values are applied before entity values. A property marked with both
            // attributes therefore ends up holding the entity value.
            PrepareProcessorEntityAttributeProperties(context);
            PrepareProcessorConfigAttributeProperties();
            //Run processor logic
            var result = ProcessDown(context);
            if (result.HasViolations)
            {
                finalResult.MergeViolations(result);
                return finalResult;
            }
            Logger.Debug("FINISH ProcessDown. Event ID: " + context.EventId);
            var nextChain = context.NextInChain();
            if (nextChain.HasViolations)
            {
                finalResult.MergeViolations(nextChain);
                return finalResult;
            }
            // The up pass runs once the rest of the chain has returned without violations.
            var processUpResult = ProcessUp(context);
            if (processUpResult.HasViolations)
            {
                finalResult.MergeViolations(processUpResult);
                return finalResult;
            }
            return finalResult;
        }

        /// <summary>
        /// Override this method to run process initiated by worklow/parent request to processors.
        /// Should be used to pass over the request from one processors (ProcessorA) to another (ProcessorB).
        /// </summary>
        /// <param name="context">Context from the workflow which is being processed.</param>
        /// <returns>IResult with violations</returns>
        protected virtual IResult ProcessDown(Context context)
        {
            return new Result();
        }

        /// <summary>
        /// Override this method to add logic for processing response comming from child to parent.
        /// Should be used to pass back the response from one processor (ProcessorB) to previous (ProcessorA).
        /// </summary>
        /// <param name="context">>Context from the response is being processed.</param>
        /// <returns>IResult with violations</returns>
        protected virtual IResult ProcessUp(Context context)
        {
            return new Result();
        }

        /// <summary>
        /// Builds ConfigValues afresh on each call from every Config key, using the helper's
        /// prepared data. The helper receives this instance, so ContextAttributes, EventParams and
        /// EntityAttributes must already be set.
        /// </summary>
        private void FillConfigParamValues()
        {
            ConfigValues = new Dictionary<string, object>();

            foreach (var config in Config)
            {
                var key = config.Key;

                var value = ProcessorDataParamsValueExtractionHelper.ExtractValueForParamKey(this, key);
                var preparedValue = value.Data;
                ConfigValues.Add(key, preparedValue);
            }
        }

        /// <summary>
        /// Method for preparing properties marked with the "EntityAttribute" custom attribute (see code)
        /// for the processing.
        /// Throws various exceptions if the preparation (instatiation of properties) fail.
        /// </summary>
        /// <param name="context">The actual context.</param>
        private void PrepareProcessorEntityAttributeProperties(Context context)
        {
            var propertyInfos = GetType().GetProperties().Where(prop => prop.GetCustomAttributes(typeof(EntityAttributeAttribute), true).Any()).ToList();
            foreach (var propertyInfo in propertyInfos)
            {
                var entAttr = propertyInfo.GetCustomAttribute<EntityAttributeAttribute>();
                var key = entAttr.EntityAttributeKey;
                if (!context.WfEntity.EntityAttributes.ContainsKey(key))
                {
                    if (entAttr.Required)
                    {
                        Logger.Error("Entity Attribute Missing: " + key);
                        throw new EntityAttributeMissingException(key);
                    }
                }
                else
                {
                    var val = context.WfEntity.EntityAttributes[key];
                    var prpType = IsNullableType(propertyInfo.PropertyType) ? Nullable.GetUnderlyingType(propertyInfo.PropertyType) : propertyInfo.PropertyType;

                    // Convert.ChangeType needs the stored value to be convertible to the property
                    // type. For example, the string "7" becomes 7 for an int? property, a null value
                    // for an int? property stays null, and a null value for an int property throws.
                    var resultValue = val == null && IsNullableType(propertyInfo.PropertyType) ? null : Convert.ChangeType(val, prpType);
                    propertyInfo.SetValue(this, resultValue);
                }
            }
        }

        /// <summary>
        /// Method for preparing properties marked with the "ContextAttribute" custom attribute (see code)
        /// for the processing.
        /// Throws various exceptions if the preparation (instatiation of properties) fail.
        /// </summary>
        /// <param name="context">The actual context.</param>
        private void PrepareProcessorContextAttributeProperties(Context context)
        {
            var propertyInfos = GetType().GetProperties().Where(prop => prop.GetCustomAttributes(typeof(ContextAttributeAttribute), true).Any()).ToList();
            foreach (var propertyInfo in propertyInfos)
            {
                var ctxAttr = propertyInfo.GetCustomAttribute<ContextAttributeAttribute>();
                var key = ctxAttr.ContextAttributeKey;
                if (!context.ContextAttributes.ContainsKey(key))
                {
                    if (ctxAttr.Required)
                    {
                        Logger.Error("Context Attribute Missing: " + key);
                        throw new ContextAttributeMissingException(key);
                    }
                }
                else
                {
                    var val = context.ContextAttributes[key];
                    var prpType = IsNullableType(propertyInfo.PropertyType) ? Nullable.GetUnderlyingType(propertyInfo.PropertyType) : propertyInfo.PropertyType;

                    var resultValue = val == null && IsNullableType(propertyInfo.PropertyType) ? null : Convert.ChangeType(val, prpType);
                    propertyInfo.SetValue(this, resultValue);
                }
            }
        }

        /// <summary>
        /// Method for preparing properties marked with the "ConfigAttribute" custom attribute (see code)
        /// for the processing.
        /// Throws various exceptions if the preparation (instatiation of properties) fail.
        /// </summary>
        private void PrepareProcessorConfigAttributeProperties()
        {
            var propertyInfos = GetType().GetProperties().Where(prop => prop.GetCustomAttributes(typeof(ConfigAttributeAttribute), true).Any()).ToList();
            foreach (var propertyInfo in propertyInfos)
            {
                var cfgAttr = propertyInfo.GetCustomAttribute<ConfigAttributeAttribute>();
                var key = cfgAttr.ConfigAttributeKey;
                if (!ConfigValues.ContainsKey(key))
                {
                    if (cfgAttr.Required)
                    {
                        Logger.Error("Config Attribute Missing: " + key);
                        throw new ConfigAttributeMissingException(key);
                    }
                }
                else
                {
                    var val = ConfigValues[key];
                    var prpType = IsNullableType(propertyInfo.PropertyType)
                        ? Nullable.GetUnderlyingType(propertyInfo.PropertyType)
                        : propertyInfo.PropertyType;

                    // Converts the prepared value, not the raw config string.
                    var resultValue = val == null && IsNullableType(propertyInfo.PropertyType) ? null : Convert.ChangeType(val, prpType);
                    propertyInfo.SetValue(this, resultValue);
                }
            }
        }

        private static bool IsNullableType(Type type)
        {
            return type.IsGenericType
                && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }
    }
}
