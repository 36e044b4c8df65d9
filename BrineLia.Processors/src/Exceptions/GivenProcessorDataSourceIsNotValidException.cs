/*
 * Exception that records the name of a processor data source judged not valid, in a property that
 * only the constructor sets.
 */
using System;

namespace BrineLia.Processors.Exceptions
{
    public class GivenProcessorDataSourceIsNotValidException : Exception
    {
        #region Constructors and destructor

        public GivenProcessorDataSourceIsNotValidException(string processorDataSourceName)
        {
            ProcessorDataSourceName = processorDataSourceName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// No message is passed to the base class, so the name is kept only here.
        /// </summary>
        public string ProcessorDataSourceName { get; private set; }

        #endregion
    }
}
