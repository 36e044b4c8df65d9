/*
 * Serves application settings from a collection that is bound lazily to
 * ConfigurationManager.AppSettings on first use and shared by every caller.
 * AttachCustomConfigurationFile can write values from another XML file over keys that already
 * exist, so it has to run before the reads that should see those values. Every typed getter first
 * goes through one lookup that throws when the key is absent. Numbers are then parsed with the
 * invariant culture, and bool and Color use their own parsers. The optional getters still require
 * the key to be present; they fall back to the default only when its value is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BrineLia.Common.Configuration
{
    public static class DranoTiaConfigurationManager
    {
        /// <summary>
        /// Stays null until the AppSettings property is first read.
        /// </summary>
        static NameValueCollection _appSettings;

        /// <summary>
        /// Binds the shared collection on first access, so any later change to it, including one
        /// made by AttachCustomConfigurationFile, is seen by all getters.
        /// </summary>
        public static NameValueCollection AppSettings => _appSettings ?? (_appSettings = ConfigurationManager.AppSettings);

        public static void AttachCustomConfigurationFile(string filePath)
        {
            // A missing file is ignored without error and leaves the settings unchanged.
            if (File.Exists(filePath))
            {
                var doc = new ConfigXmlDocument();
                doc.Load(filePath);

                // Takes key attributes only from add elements that also carry a value.
                var updateKeys = doc.SelectNodes("//appSettings/add[@value]/@key");
                // Stops without changes if no key list is produced.
                if (updateKeys == null) return;
                // Keys and values are paired by position, so both lists take only the add elements
                // that have a key and a value; an element lacking either is skipped.
                var updateValues = doc.SelectNodes("//appSettings/add[@key]/@value");

                // Keys not already in the settings are skipped, so the file can override values
                // but never add new keys. For example, an add element with key "X" is ignored
                // unless "X" is already defined.
                for (var i = 0; i < updateKeys.Count; i++)
                {
                    if (!AppSettings.AllKeys.Contains(updateKeys[i].Value)) continue;

                    // Index i into the value list relies on both node lists being in the same
                    // order and of the same length.
                    if (updateValues != null) AppSettings[updateKeys[i].Value] = updateValues[i].Value;
                }
            }

        }

        /// <summary>
        /// Builds a snapshot of every key with its value boxed as object; later changes to the
        /// settings are not reflected in it.
        /// </summary>
        public static Dictionary<string, object> GetAllAppSettings()
        {
            return AppSettings.AllKeys.ToDictionary(k => k, k => (object)AppSettings[k]);
        }

        /// <summary>
        /// Presence is checked with ordinal string comparison against AllKeys. An absent key throws
        /// a plain Exception that names it, and an existing key may still hold an empty or null
        /// value.
        /// </summary>
        private static string GetUncastedConfigParamValue(string paramName)
        {
            if (AppSettings.AllKeys.All(k => k != paramName))
            {
                throw new Exception($"Configuration parameter with name '{paramName}' was not found in config file");
            }

            return AppSettings[paramName];
        }

        public static int GetParamValueInt(string paramName)
        {
            // Integer style with the invariant culture: "12" gives 12, while "1,000" and "" throw.
            return int.Parse(GetUncastedConfigParamValue(paramName), CultureInfo.InvariantCulture);
        }

        public static int GetOptionalParamValueInt(string paramName, int defaultValue)
        {
            var value = GetUncastedConfigParamValue(paramName);

            // Only an empty value selects the default; text that is present but malformed, such as
            // "abc", still throws.
            return string.IsNullOrEmpty(value) ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public static double GetParamValueDouble(string paramName)
        {
            // The default style allows thousands separators, so under the invariant culture "1.5"
            // gives 1.5 but "1,5" gives 15.
            return double.Parse(GetUncastedConfigParamValue(paramName), CultureInfo.InvariantCulture);
        }

        public static double GetOptionalParamValueDouble(string paramName, double defaultValue)
        {
            var value = GetUncastedConfigParamValue(paramName);

            return string.IsNullOrEmpty(value) ? defaultValue : double.Parse(value, CultureInfo.InvariantCulture);
        }

        public static float GetParamValueFloat(string paramName)
        {
            return float.Parse(GetUncastedConfigParamValue(paramName), CultureInfo.InvariantCulture);
        }

        public static float GetOptionalParamValueFloat(string paramName, float defaultValue)
        {
            var value = GetUncastedConfigParamValue(paramName);

            return string.IsNullOrEmpty(value) ? defaultValue : float.Parse(value, CultureInfo.InvariantCulture);
        }

        public static string GetParamValueString(string paramName)
        {
            return GetUncastedConfigParamValue(paramName);
        }

        public static string GetOptionalParamValueString(string paramName, string defaultValue)
        {
            var value = GetUncastedConfigParamValue(paramName);

            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public static bool GetParamValueBool(string paramName)
        {
            // bool.Parse ignores case, so "true" and "False" both parse, but "1" or "yes" throw.
            return bool.Parse(GetUncastedConfigParamValue(paramName));
        }

        public static bool GetOptionalParamValueBool(string paramName, bool defaultValue)
        {
            var value = GetUncastedConfigParamValue(paramName);

            return string.IsNullOrEmpty(value) ? defaultValue : bool.Parse(value);
        }

        public static Color GetParamValueColor(string paramName)
        {
            // An unrecognized name does not throw; it yields a color whose components are all
            // zero.
            return Color.FromName(GetUncastedConfigParamValue(paramName));
        }

        public static Color GetOptionalParamValueColor(string paramName, Color defaultValue)
        {
            var value = GetUncastedConfigParamValue(paramName);

            return string.IsNullOrEmpty(value) ? defaultValue : Color.FromName(value);
        }

        /// <summary>
        /// Converts through ChangeType; the cast throws if the converter returns a different type.
        /// </summary>
        public static TConfigValueType GetParamValue<TConfigValueType>(string paramName)
        {
            var value = GetUncastedConfigParamValue(paramName);

            return (TConfigValueType)ChangeType(typeof(TConfigValueType), value);
        }

        /// <summary>
        /// TypeConverter.ConvertFrom without a culture argument uses the current culture, unlike
        /// the invariant parsing of the typed getters. An enum converter, for example, turns
        /// "Center" into AlignType.Center.
        /// </summary>
        public static object ChangeType(Type t, object value)
        {
            var tc = TypeDescriptor.GetConverter(t);
            return (tc.ConvertFrom(value));
        }

        public static List<string> GetParamValueListOfString(string paramName)
        {
            // Empty segments are kept: "a;;b" gives three items, "a", "" and "b", and an empty
            // value gives one empty string.
            var list = GetUncastedConfigParamValue(paramName).Split(';');
            return list.ToList();
        }

        public static string GetParamValueSystemVariablePath(string paramName)
        {
            var uncastedValue = GetUncastedConfigParamValue(paramName);
            // Replaces %NAME% tokens with environment values; names that are not defined are left
            // as written.
            return Environment.ExpandEnvironmentVariables(uncastedValue);
        }
    }
}
