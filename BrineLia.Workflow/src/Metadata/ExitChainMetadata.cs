/*
 * Metadata for an exit chain, keyed by workflow and state. GetMetadataForParams picks it by the
 * transition's start state.
 */
using System.Collections.Generic;

namespace BrineLia.Workflow.Metadata
{
    public class ExitChainMetadata : BaseChainMetadata
    {
        public ExitChainMetadata(string workflowId, string stateId, IEnumerable<ProcessorMetadata> processors) 
            : base(workflowId, stateId, processors)
        {
            
        }
    }
}
