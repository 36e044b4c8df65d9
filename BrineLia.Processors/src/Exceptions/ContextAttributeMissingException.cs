/*
 * Exception that records which context attribute key was missing, in a property that only the
 * constructor sets.
 */
using System;

namespace BrineLia.Processors.Exceptions
{
    public class ContextAttributeMissingException : Exception
    {
        #region Constructors and destructor

        public ContextAttributeMissingException(string missingContextAttributeKey)
        {
            MissingContextAttributeKey = missingContextAttributeKey;
        }

        #endregion

        #region Properties

        /// <summary>
        /// No message is passed to the base class, so the key is kept only here.
        /// </summary>
        public string MissingContextAttributeKey { get; private set; }

        #endregion
    }
}
