/*
 * Metadata for an entry chain, keyed by workflow and state, adding nothing to BaseChainMetadata.
 */
using System.Collections.Generic;

namespace BrineLia.Workflow.Metadata
{
    public class EntryChainMetadata : BaseChainMetadata
    {
        public EntryChainMetadata(string workflowId, string stateId, IEnumerable<ProcessorMetadata> processors)
            : base(workflowId, stateId, processors)
        {
            
        }
    }
}
