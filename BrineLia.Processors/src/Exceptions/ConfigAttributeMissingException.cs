/*
 * Exception that records which config attribute key was missing, in a property that only the
 * constructor sets.
 */
using System;

namespace BrineLia.Processors.Exceptions
{
    public class ConfigAttributeMissingException : Exception
    {
        #region Constructors and destructor

        public ConfigAttributeMissingException(string missingConfigAttributeKey)
        {
            MissingConfigAttributeKey = missingConfigAttributeKey;
        }

        #endregion

        #region Properties

        /// <summary>
        /// No message is passed to the base class, so the key is kept only here.
        /// </summary>
        public string MissingConfigAttributeKey { get; private set; }

        #endregion
    }
}
