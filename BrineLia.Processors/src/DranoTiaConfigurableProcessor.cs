/*
 * Runs one step of a processor chain whose public properties are bound to the context's
 * dictionaries through strings in Config. Process reads the step's settings and fills each
 * attribute-marked property from a literal or from the context, entity, event-parameter or
 * external dictionary. It then calls the ProcessDown hook, writes property values into the
 * dictionaries the config names as targets, hands control to the next step, and finally runs
 * ProcessUp. The four private maps carry the parsed config from PrepareConfigProcessorProperties
 * through SetPropertyValues to StorePropertyValues, so those three must run in that order within
 * one call. Each private stage catches its own exceptions and returns them as violations, and
 * Process uses the ContinueOnViolation setting to decide whether a stage's violations stop it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors.Attributes;
using BrineLia.Processors.Exceptions;
using BrineLia.Workflow;

namespace BrineLia.Processors
{
    /// <summary>
    /// Derived classes mark public properties with ConfigAttribute, InputAttribute or
    /// OutputAttribute and override ProcessDown and ProcessUp; each attribute names a Config key
    /// whose value says where the property's data comes from or goes to.
    /// </summary>
    public class DranoTiaConfigurableProcessor: IProcessor
    {
        /// <summary>
        /// The four maps below are cleared and filled again on each Process call, so the same
        /// instance can process any number of events.
        /// </summary>
        private readonly IDictionary<string, string> _dataSource = new Dictionary<string, string>();
        /// <summary>
        /// Per config key, the dictionary names listed after the entry key, in config order;
        /// StorePropertyValues writes the property into each. A value with only a source and an
        /// entry key maps to an empty list.
        /// </summary>
        private readonly IDictionary<string, List<string>> _dataTargets = new Dictionary<string, List<string>>();
        /// <summary>
        /// Per config key whose value has no "-&gt;": either the whole dictionary, when the value
        /// is exactly one of the five names, or the literal string itself.
        /// </summary>
        private readonly IDictionary<string, object> _dataValue = new Dictionary<string, object>();
        /// <summary>
        /// Per config key, the entry key used both to read from the source and to write to every
        /// target; present whenever the value has two or more segments.
        /// </summary>
        private readonly IDictionary<string, string> _dataValueKey = new Dictionary<string, string>();

        /// <summary>
        /// ContinueOnViolation is a Config key; the other five are the dictionary names recognised
        /// inside config values, compared case-sensitively.
        /// </summary>
        private const string ContinueOnViolation = "ContinueOnViolation";
        private const string ContextAttributesConst = "ContextAttributes";
        private const string EntityAttributesConst = "EntityAttributes";
        private const string EventParamsConst = "EventParams";
        private const string OutputValuesConst = "OutputValues";
        private const string ExternalAttributesConst = "ExternalAttributes";

        /// <summary>
        /// Set at the start of each Process call from the context, so derived classes can read and
        /// change them in ProcessDown and ProcessUp; writes through these fields change the objects
        /// the context returned.
        /// </summary>
        protected IDictionary<string, object> ContextAttributes;
        protected IDictionary<string, object> EntityAttributes;
        protected IDictionary<string, object> EventParams;
        protected IDictionary<string, object> ExternalAttributes;
        protected IDictionary<string, object> OutputValues;

        private ILog _logger;
        /// <summary>
        /// Gets the instance of a logger, creates it if not existing. 
        /// </summary>
        protected ILog Logger
        {
            // Created on first use and kept per instance; GetType() names the logger after the
            // runtime derived type rather than this base class.
            get { return _logger ?? (_logger = LogManager.GetLogger(GetType())); }
        }

        /// <summary>
        /// Must be set before Process is called; its keys are the ones named by the property
        /// attributes plus ContinueOnViolation.
        /// </summary>
        public Dictionary<string, string> Config { get; set; }

        public IResult Process(Context context)
        {
            var finalResult = new Result();
            Logger.Debug("START ProcessDown. Event ID: " + context.EventId);
            
            // The casts and the Config read below sit outside the try block, so an
            // InvalidCastException from a context dictionary of another type, or a FormatException
            // from bool.Parse, leaves Process uncaught.
            ContextAttributes = (Dictionary<string, object>)context.ContextAttributes;
            EventParams = context.EventParams;
            EntityAttributes = context.WfEntity.EntityAttributes;
            OutputValues = (Dictionary<string, object>)context.OutputValues;
            ExternalAttributes = context.ExternalAttributes;

            // An absent key means false; bool.Parse accepts "true" or "false" in any letter case
            // with surrounding whitespace and throws for anything else.
            var continueOnViolation = Config.ContainsKey(ContinueOnViolation) && bool.Parse(Config[ContinueOnViolation]);
            var nextStepRunning = false;
            try
            {
                // With continueOnViolation set, the violations from this step's own stages are
                // thrown away rather than merged, and the chain runs on regardless.
                var prepareConfigProcessorPropertiesResult = PrepareConfigProcessorProperties();
                if (prepareConfigProcessorPropertiesResult.HasViolations && !continueOnViolation)
                {
                    // Only the failing stage's violations are returned; the later stages, the next
                    // step and ProcessUp do not run.
                    finalResult.MergeViolations(prepareConfigProcessorPropertiesResult);
                    return finalResult;
                }

                // Relies on the maps filled just above; under continueOnViolation it also runs
                // after that parse stopped early, using whatever entries were added before the
                // failure.
                var setPropertyValues = SetPropertyValues();
                if (setPropertyValues.HasViolations && !continueOnViolation)
                {
                    finalResult.MergeViolations(setPropertyValues);
                    return finalResult;
                }

                // Input-marked properties are filled directly from Config here and do not use the
                // four maps.
                var prepareInputProcessorPropertiesResult = PrepareInputProcessorProperties();
                if (prepareInputProcessorPropertiesResult.HasViolations && !continueOnViolation)
                {
                    finalResult.MergeViolations(prepareInputProcessorPropertiesResult);
                    return finalResult;
                }
                //Run processor logic
                var processDownResult = ProcessDown(context);
                if (processDownResult.HasViolations && !continueOnViolation)
                {
                    finalResult.MergeViolations(processDownResult);
                    return finalResult;
                }
                // Runs after ProcessDown so that values the hook computed into config-marked
                // properties are the ones written to the targets.
                var storePropertyValues = StorePropertyValues();
                if (storePropertyValues.HasViolations && !continueOnViolation)
                {
                    finalResult.MergeViolations(storePropertyValues);
                    return finalResult;
                }
                // Output-marked properties are written last before the hand-over; for the same
                // dictionary and key this overwrites what StorePropertyValues just wrote.
                var prepareOutputProcessorPropertiesResult = PrepareOutputProcessorProperties();
                if (prepareOutputProcessorPropertiesResult.HasViolations && !continueOnViolation)
                {
                    finalResult.MergeViolations(prepareOutputProcessorPropertiesResult);
                    return finalResult;
                }

                Logger.Debug("FINISH ProcessDown. Event ID: " + context.EventId);


                // The next step runs inside this try block. An exception thrown further down the
                // chain is therefore caught here, and it is reported like the violations of the
                // later steps, whatever continueOnViolation says.
                nextStepRunning = true;
                var nextChain = context.NextInChain();
                // Reset as soon as the call returns, so an exception from ProcessUp counts as this
                // step's own and is swallowed under continueOnViolation.
                nextStepRunning = false;
                // This check ignores continueOnViolation, so violations from later steps are
                // always merged and end this step.
                if (nextChain.HasViolations)
                {
                    finalResult.MergeViolations(nextChain);
                    return finalResult;
                }

                // The up pass runs once the rest of the chain has returned without violations.
                var processUpResult = ProcessUp(context);
                if (processUpResult.HasViolations && !continueOnViolation)
                {
                    finalResult.MergeViolations(processUpResult);
                    return finalResult;
                }
            }
            catch(Exception ex)
            {
                // With continueOnViolation set, an exception of this step's own is swallowed and
                // an empty result is returned.
                if (!continueOnViolation || nextStepRunning)
                {
                    finalResult.AddViolation(ex, true);
                }
            }
            // Reached after a clean run, after ProcessUp's violations are skipped under
            // continueOnViolation, or from the catch block; in the first two cases the result is
            // empty.
            return finalResult;
        }

        /// <summary>
        /// Hook for derived classes, run after all marked properties are filled and before they are
        /// stored; the default does nothing. Exceptions thrown here are caught by Process.
        /// </summary>
        protected virtual IResult ProcessDown(Context context)
        {
            return new Result();
        }

        /// <summary>
        /// Hook run on the way back, after the rest of the chain has returned; the default returns
        /// an empty result.
        /// </summary>
        protected virtual IResult ProcessUp(Context context)
        {
            return new Result();
        }

        /// <summary>
        /// Parses the Config value of each ConfigAttribute-marked property into the four maps
        /// without touching the properties. Example:
        /// "ContextAttributes-&gt;Amount-&gt;OutputValues" gives source ContextAttributes, entry
        /// key Amount and targets [OutputValues]; "Amount-&gt;EntityAttributes" gives entry key
        /// Amount and target [EntityAttributes] with no source; "5" is kept as the literal string
        /// "5".
        /// </summary>
        private IResult PrepareConfigProcessorProperties()
        {
            var result = new Result();
            try
            {
                _dataSource.Clear();
                _dataTargets.Clear();
                _dataValue.Clear();
                _dataValueKey.Clear();
                // GetProperties without binding flags returns only public properties, so
                // non-public ones carrying the attribute are ignored.
                var propertyInfos = GetType().GetProperties()
                    .Where(prop => prop.GetCustomAttributes(typeof(ConfigAttributeAttribute), true).Any()).ToList();
                foreach (var propertyInfo in propertyInfos)
                {
                    var configAttribute = propertyInfo.GetCustomAttribute<ConfigAttributeAttribute>();
                    var configAttributeKey = configAttribute.ConfigAttributeKey;
                    // A missing optional key leaves the property untouched, so it keeps any value
                    // from an earlier Process call on the same instance.
                    if (!Config.ContainsKey(configAttributeKey))
                    {
                        if (configAttribute.Required)
                        {
                            Logger.Error("Config Attribute Missing: " + configAttributeKey);
                            // Caught at the end of this method, which turns it into a violation
                            // and leaves the remaining properties unparsed.
                            throw new ConfigAttributeMissingException(configAttributeKey);
                        }
                    }
                    else
                    {
                        var configAttributeValue = Config[configAttributeKey];

                        // Split keeps empty segments, so "A->" yields ["A", ""], giving an empty
                        // entry key or target.
                        var valueContext = configAttributeValue.Split(new[] { "->" }, StringSplitOptions.None);

                        // Every map entry is added with Add, which throws for a key already
                        // present, so two properties sharing one ConfigAttributeKey end the parse
                        // with a violation.
                        switch (valueContext.Length)
                        {
                            case 1:
                                // A value that is exactly one of the dictionary names binds that
                                // whole dictionary; any other single value, such as "42", is kept
                                // as a string for SetPropertyValues to convert.
                                switch (valueContext[0])
                                {
                                    case ContextAttributesConst:
                                        _dataValue.Add(configAttributeKey, ContextAttributes);break;
                                    case EntityAttributesConst:
                                        _dataValue.Add(configAttributeKey, EntityAttributes);break; ;
                                    case EventParamsConst:
                                        _dataValue.Add(configAttributeKey, EventParams); break;
                                    case OutputValuesConst:
                                        _dataValue.Add(configAttributeKey, OutputValues); break;
                                    case ExternalAttributesConst:
                                        _dataValue.Add(configAttributeKey, ExternalAttributes); break;
                                    default:
                                        _dataValue.Add(configAttributeKey, valueContext[0]); break;
                                }
                                break;
                            default:
                                // With two or more segments, a recognised first segment is the
                                // source to read from and the second is the entry key; otherwise
                                // nothing is read.
                                if (IsDataSourceName(valueContext[0]))
                                {
                                    _dataSource.Add(configAttributeKey, valueContext[0]);
                                    _dataValueKey.Add(configAttributeKey, valueContext[1]);
                                    var targetBuilder = new List<string>();
                                    for (var i = 2; i < valueContext.Length; i++)
                                    {
                                        targetBuilder.Add(valueContext[i]);
                                    }
                                    _dataTargets.Add(configAttributeKey, targetBuilder);
                                }
                                else if (!IsDataSourceName(valueContext[0]))
                                {
                                    // Here the first segment is the entry key, so
                                    // "Total->OutputValues->ContextAttributes" writes the property
                                    // under Total into both dictionaries after ProcessDown, and
                                    // the property is never filled from the context.
                                    _dataValueKey.Add(configAttributeKey, valueContext[0]);
                                    var targetBuilder = new List<string>();
                                    for (var i = 1; i < valueContext.Length; i++)
                                    {
                                        targetBuilder.Add(valueContext[i]);
                                    }
                                    _dataTargets.Add(configAttributeKey, targetBuilder);
                                }
                                break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                result.AddViolation(ex, true);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Assigns each ConfigAttribute-marked property from the parsed maps, either by reading a
        /// source dictionary at the entry key or from a literal or whole dictionary. Returns at the
        /// first failing property and leaves later ones unset.
        /// </summary>
        private IResult SetPropertyValues()
        {
            var result = new Result();
            try
            {
                // Declared outside the loop and the inner try so the catch blocks can name the key
                // of the property that failed.
                var configAttributeKey = string.Empty;
                var propertyInfos = GetType().GetProperties().Where(prop => prop.GetCustomAttributes(typeof(ConfigAttributeAttribute), true).Any()).ToList();
                foreach (var propertyInfo in propertyInfos)
                {
                    try
                    {
                        configAttributeKey = propertyInfo.GetCustomAttribute<ConfigAttributeAttribute>().ConfigAttributeKey;

                        var prpType = IsNullableType(propertyInfo.PropertyType)
                            ? Nullable.GetUnderlyingType(propertyInfo.PropertyType)
                            : propertyInfo.PropertyType;

                        // An OutputValues source matches no case below, so val stays null.
                        // Convert.ChangeType(null, T) then throws for value types and gives null
                        // for reference types; a Nullable<T> property takes the null as it is.
                        if (_dataSource.ContainsKey(configAttributeKey))
                        {
                            object val = null;
                            switch (_dataSource[configAttributeKey])
                            {
                                case ContextAttributesConst:
                                    val = ContextAttributes[_dataValueKey[configAttributeKey]]; break;
                                case EntityAttributesConst:
                                    val = EntityAttributes[_dataValueKey[configAttributeKey]]; break;
                                case EventParamsConst:
                                    val = EventParams[_dataValueKey[configAttributeKey]]; break;
                                case ExternalAttributesConst:
                                    val = ExternalAttributes[_dataValueKey[configAttributeKey]]; break;
                                default:
                                    break;
                            }
                            // Conversion is skipped for object-typed properties and for a null
                            // going into a Nullable<T>. Example: a stored long 12 for an int?
                            // property becomes int 12 through Convert.ChangeType; the string "abc"
                            // for an int property throws FormatException and ends in the general
                            // catch.
                            var resultValue = prpType != typeof(object) && !(val == null && IsNullableType(propertyInfo.PropertyType)) ? Convert.ChangeType(val, prpType) : val;
                            propertyInfo.SetValue(this, resultValue);
                        }
                        // The parse puts a key in either _dataSource or _dataValue, never both, so
                        // at most one of these two assignments runs per property.
                        if (_dataValue.ContainsKey(configAttributeKey))
                        {
                            var value = _dataValue[configAttributeKey];
                            // A dictionary value is assigned without conversion, so the property's
                            // type must accept it or SetValue throws; a literal is converted, for
                            // example "42" to 42 for an int property.
                            var resultValue = value is IDictionary<string, object> ? value as IDictionary<string, object> : prpType != typeof(object) ? Convert.ChangeType(value, prpType) : value;
                            propertyInfo.SetValue(this, resultValue);
                        }
                    }
                    catch (KeyNotFoundException ex)
                    {
                        // Reached from the source lookup above, which runs only when both maps
                        // hold the key, so these two reads find it.
                        Logger.Error("Key " + _dataValueKey[configAttributeKey] + " is missing in " + _dataSource[configAttributeKey] + " collection.");
                        result.AddViolation(ex, true);
                        return result;
                    }
                    catch (Exception ex)
                    {
                        // A literal-only key has no entry key or source, so both are read with
                        // TryGetValue and logged empty.
                        _dataValueKey.TryGetValue(configAttributeKey, out var valueKey);
                        _dataSource.TryGetValue(configAttributeKey, out var dataSource);
                        Logger.Error("Exception: " + ex.Message + " Key " + valueKey + ", in " + dataSource + " collection.");
                        result.AddViolation(ex, true);
                        return result;
                    }
                }
            }
            catch(Exception ex)
            {
                result.AddViolation(ex, true);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Writes each ConfigAttribute-marked property's current value under its entry key into
        /// every listed target, adding or overwriting the entry. Keys whose value had no "-&gt;"
        /// have no targets and are skipped.
        /// </summary>
        private IResult StorePropertyValues()
        {
            var result = new Result();
            try
            {
                var propertyInfos = GetType().GetProperties().Where(prop => prop.GetCustomAttributes(typeof(ConfigAttributeAttribute), true).Any()).ToList();
                foreach (var propertyInfo in propertyInfos)
                {
                    var configAttributeKey = propertyInfo.GetCustomAttribute<ConfigAttributeAttribute>().ConfigAttributeKey;
                    if (_dataTargets.ContainsKey(configAttributeKey))
                    {
                        foreach (var dataTargetSource in _dataTargets[configAttributeKey])
                        {
                            try
                            {
                                switch (dataTargetSource)
                                {
                                    case ContextAttributesConst:
                                        ContextAttributes[_dataValueKey[configAttributeKey]] = propertyInfo.GetValue(this, null);
                                        break;
                                    case EntityAttributesConst:
                                        EntityAttributes[_dataValueKey[configAttributeKey]] = propertyInfo.GetValue(this, null);
                                        break; ;
                                    case EventParamsConst:
                                        EventParams[_dataValueKey[configAttributeKey]] = propertyInfo.GetValue(this, null);
                                        break;
                                    case OutputValuesConst:
                                        OutputValues[_dataValueKey[configAttributeKey]] = propertyInfo.GetValue(this, null);
                                        break;
                                    // ExternalAttributes and any unrecognised name fall through
                                    // here without a write or a violation, so ExternalAttributes
                                    // can be read through config but never written.
                                    default:
                                        break;
                                }
                            }
                            catch (KeyNotFoundException ex)
                            {
                                Logger.Error("Key " + configAttributeKey + " is missing in " + dataTargetSource + " collection.");
                                result.AddViolation(ex, true);
                                // The first failing write returns at once, leaving later targets
                                // and properties unwritten while earlier writes stay in place.
                                return result;
                            }
                            catch (Exception ex)
                            {
                                result.AddViolation(ex, true);
                                return result;
                            }
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                result.AddViolation(ex, true);
                return result;
            }
        }

        /// <summary>
        /// Fills each InputAttribute-marked property from its Config value, which must be a literal
        /// or exactly "Source-&gt;Key". Example: "EventParams-&gt;CustomerId" reads
        /// EventParams["CustomerId"], while "OutputValues-&gt;X" is rejected as an input source.
        /// </summary>
        private IResult PrepareInputProcessorProperties()
        {
            var result = new Result();
            try
            {
                var propertyInfos = GetType().GetProperties()
                    .Where(prop => prop.GetCustomAttributes(typeof(InputAttributeAttribute), true).Any()).ToList();
                foreach (var propertyInfo in propertyInfos)
                {
                    var inputAttribute = propertyInfo.GetCustomAttribute<InputAttributeAttribute>();
                    var configAttributeKey = inputAttribute.InputConfigAttributeKey;
                    if (!Config.ContainsKey(configAttributeKey))
                    {
                        if (inputAttribute.Required)
                        {
                            Logger.Error("Config Attribute Missing: " + configAttributeKey);
                            throw new ConfigAttributeMissingException(configAttributeKey);
                        }
                    }
                    else
                    {
                        var configAttributeValue = Config[configAttributeKey];
                        var valueContext = configAttributeValue.Split(new[] { "->" }, StringSplitOptions.None);
                        if (valueContext.Length == 1)
                        {
                            // value is directly given in config attribute without specified source (context, entity, output, external), so use it as is
                            var prpType = IsNullableType(propertyInfo.PropertyType) ? Nullable.GetUnderlyingType(propertyInfo.PropertyType) : propertyInfo.PropertyType;
                            // Unlike the config path, a dictionary name alone is not recognised
                            // here and is converted as a literal string; "15" becomes 15 for an
                            // int? property.
                            var resultValue = Convert.ChangeType(valueContext[0], prpType);
                            propertyInfo.SetValue(this, resultValue);
                        }
                        else
                        {
                            if (valueContext.Length == 2 && valueContext[0] == OutputValuesConst)
                            {
                                Logger.Debug("Processor data source " + valueContext[0] + " must not be a source of input");
                                throw new GivenProcessorDataSourceIsNotValidException(valueContext[0]);
                            }
                            if (valueContext.Length == 2 && (valueContext[0] == ContextAttributesConst || valueContext[0] == EntityAttributesConst || valueContext[0] == ExternalAttributesConst || valueContext[0] == EventParamsConst))
                            {
                                var dataSource = valueContext[0];
                                var valueKey = valueContext[1];
                                var getProcessorPropertyValueResult = GetProcessorPropertyValue(propertyInfo, dataSource, valueKey);
                                // A failed read is merged and the loop goes on, so several inputs
                                // can each add a violation; the exceptions thrown in this method
                                // instead end the loop at the first one.
                                if (getProcessorPropertyValueResult.HasViolations)
                                {
                                    result.MergeViolations(getProcessorPropertyValueResult);
                                }
                            }
                            else
                            {
                                // Also reached for three or more segments, as in
                                // "ContextAttributes->A->B", where the recognised first segment is
                                // still the one reported.
                                Logger.Debug("Processor data source " + valueContext[0] + " doesn't exists");
                                throw new GivenProcessorDataSourceIsNotValidException(valueContext[0]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.AddViolation(ex, true);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Writes each OutputAttribute-marked property into a dictionary, reading its Config value
        /// in the reverse order "Key-&gt;Target". Example: "Total-&gt;OutputValues" sets
        /// OutputValues["Total"] to the property's value as ProcessDown left it.
        /// </summary>
        private IResult PrepareOutputProcessorProperties()
        {
            var result = new Result();
            try
            {
                var propertyInfos = GetType().GetProperties()
                                        .Where(prop => prop.GetCustomAttributes(typeof(OutputAttributeAttribute), true).Any()).ToList();
                foreach (var propertyInfo in propertyInfos)
                {
                    var outputAttribute = propertyInfo.GetCustomAttribute<OutputAttributeAttribute>();
                    var configAttributeKey = outputAttribute.OutputConfigAttributeKey;
                    if (!Config.ContainsKey(configAttributeKey))
                    {
                        if (outputAttribute.Required)
                        {
                            Logger.Error("Config Attribute Missing: " + configAttributeKey);
                            throw new ConfigAttributeMissingException(configAttributeKey);
                        }
                    }
                    else
                    {
                        var configAttributevalue = Config[configAttributeKey];
                        var valueContext = configAttributevalue.Split(new[] { "->" }, StringSplitOptions.None);
                        if (valueContext.Length == 2 && valueContext[1] == ExternalAttributesConst)
                        {
                            Logger.Debug("Processor data source " + valueContext[1] + " must not be a source of output");
                            // Both exceptions carry the data source part of the config value.
                            throw new GivenProcessorDataSourceIsNotValidException(valueContext[1]);
                        }
                        // The accepted targets are the four dictionaries that StorePropertyValues
                        // also writes; anything else, including a value with three segments, falls
                        // to the error below.
                        if (valueContext.Length == 2 && (valueContext[1] == ContextAttributesConst || valueContext[1] == EntityAttributesConst || valueContext[1] == EventParamsConst
                            || valueContext[1] == OutputValuesConst))
                        {
                            var dataTarget = valueContext[1];
                            var valueKey = valueContext[0];
                            var setProcessorPropertyValueResult = SetProcessorPropertyValue(propertyInfo, dataTarget, valueKey);
                            if (setProcessorPropertyValueResult.HasViolations)
                            {
                                result.MergeViolations(setProcessorPropertyValueResult);
                            }
                        }
                        else
                        {
                            // A value without "->" names no data source, so the whole value is
                            // reported.
                            var dataSource = valueContext.Length > 1 ? valueContext[1] : valueContext[0];
                            Logger.Debug("Processor data source " + dataSource + " doesn't exists");
                            throw new GivenProcessorDataSourceIsNotValidException(dataSource);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.AddViolation(ex, true);
                return result;
            }
            return result;
        }

        /// <summary>
        /// True only for Nullable&lt;T&gt; value types, so a reference-type property is never
        /// treated as nullable and a null for it still goes through Convert.ChangeType.
        /// </summary>
        private static bool IsNullableType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        /// <summary>
        /// Reads valueKey from the named dictionary and assigns it to the property using the same
        /// conversion rule as SetPropertyValues; failures are logged and returned as a violation,
        /// never thrown.
        /// </summary>
        private IResult GetProcessorPropertyValue(PropertyInfo property, string dataSource, string valueKey)
        {
            var result = new Result();
            try
            {
                var prpType = IsNullableType(property.PropertyType)
                    ? Nullable.GetUnderlyingType(property.PropertyType)
                    : property.PropertyType;

                // Stays null for a name outside the four cases; the only caller passes just the
                // four accepted source names.
                object val = null;
                switch (dataSource)
                {
                    case ContextAttributesConst:
                        val = ContextAttributes[valueKey]; break;
                    case EntityAttributesConst:
                        val = EntityAttributes[valueKey]; break;
                    case EventParamsConst:
                        val = EventParams[valueKey]; break;
                    case ExternalAttributesConst:
                        val = ExternalAttributes[valueKey]; break;
                    default:
                        break;
                }
                var resultValue = prpType != typeof(object) && !(val == null && IsNullableType(property.PropertyType)) ? Convert.ChangeType(val, prpType) : val;
                property.SetValue(this, resultValue);
            }
            catch (KeyNotFoundException ex)
            {
                Logger.Error("Key " + valueKey + " is missing in " + dataSource + " collection.");
                result.AddViolation(ex, true);
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception: " + ex.Message + " Key " + valueKey + ", in " + dataSource + " collection.");
                result.AddViolation(ex, true);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Writes the property's current value into dataTarget under valueKey, adding the entry or
        /// replacing an existing one; a target outside the four cases is ignored.
        /// </summary>
        private IResult SetProcessorPropertyValue(PropertyInfo property, string dataTarget, string valueKey)
        {
            var result = new Result();
            try
            {
                switch (dataTarget)
                {
                    case ContextAttributesConst:
                        ContextAttributes[valueKey] = property.GetValue(this, null); break;
                    case EntityAttributesConst:
                        EntityAttributes[valueKey] = property.GetValue(this, null); break;
                    case EventParamsConst:
                        EventParams[valueKey] = property.GetValue(this, null); break;
                    case OutputValuesConst:
                        OutputValues[valueKey] = property.GetValue(this, null); break;
                    default:
                        break;
                }
            }
            catch (KeyNotFoundException ex)
            {
                Logger.Error("Key " + valueKey + " is missing in " + dataTarget + " collection.");
                result.AddViolation(ex, true);
                return result;
            }
            catch (Exception ex)
            {
                result.AddViolation(ex, true);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Exact, case-sensitive match against the five dictionary names; "contextattributes" is
        /// not a source and is taken as an entry key or literal instead.
        /// </summary>
        private bool IsDataSourceName(string value)
        {
            return value == DranoTiaConfigurableProcessor.ContextAttributesConst || value == DranoTiaConfigurableProcessor.EntityAttributesConst || value == DranoTiaConfigurableProcessor.ExternalAttributesConst || value == DranoTiaConfigurableProcessor.OutputValuesConst ||
                   value == DranoTiaConfigurableProcessor.EventParamsConst;
        }
    }
}
