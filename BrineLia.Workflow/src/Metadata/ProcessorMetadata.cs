/*
 * Names a processor type plus key/value parameters for it. The type must be non-null; the
 * parameters may be null and are stored as given.
 */
using System;
using System.Collections.Generic;

namespace BrineLia.Workflow.Metadata
{
    public class ProcessorMetadata
    {
        public ProcessorMetadata(Type processorType, IEnumerable<Tuple<string, string>> @params)
        {
            if (processorType == null)
            {
                throw new ArgumentNullException("processorType");
            }

            ProcessorType = processorType;
            Params = @params;
        }

        public Type ProcessorType { get; private set; }

        public IEnumerable<Tuple<string, string>> Params { get; private set; }
    }
}
