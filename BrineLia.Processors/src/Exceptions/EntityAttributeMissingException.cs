/*
 * Exception that records which entity attribute key was missing, in a property that only the
 * constructor sets.
 */
using System;

namespace BrineLia.Processors.Exceptions
{
    public class EntityAttributeMissingException : Exception
    {
        #region Constructors and destructor

        public EntityAttributeMissingException(string missingEntityAttributeKey)
        {
            MissingEntityAttributeKey = missingEntityAttributeKey;
        }

        #endregion

        #region Properties

        /// <summary>
        /// No message is passed to the base class, so the key is kept only here.
        /// </summary>
        public string MissingEntityAttributeKey { get; private set; }

        #endregion
    }
}
