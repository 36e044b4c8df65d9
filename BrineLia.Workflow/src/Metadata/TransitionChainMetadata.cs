/*
 * Chain metadata that is also keyed by event. IncludeDefaultProcessors tells
 * ChainEngineMetadataConfiguration whether to put the workflow's default transit processors before
 * this chain's own.
 */
using System.Collections.Generic;

namespace BrineLia.Workflow.Metadata
{
    public class TransitionChainMetadata : BaseChainMetadata
    {
        public TransitionChainMetadata(string workflowId, string stateId, string eventId, bool includeDefaultProcessors, IEnumerable<ProcessorMetadata> processors)
            : base(workflowId, stateId, processors)
        {
            EventId = eventId;
            IncludeDefaultProcessors = includeDefaultProcessors;
        }

        public string EventId { get; private set; }

        public bool IncludeDefaultProcessors { get; private set; }
    }
}
