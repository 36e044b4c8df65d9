/*
 * Describes a chain before it is built: the workflow and state it belongs to and its processor
 * descriptions. The constructor checks none of its arguments for null.
 */
using System.Collections.Generic;

namespace BrineLia.Workflow.Metadata
{
    public abstract class BaseChainMetadata
    {
        protected BaseChainMetadata(string workflowId, string stateId, IEnumerable<ProcessorMetadata> processors)
        {
            WorkflowId = workflowId;
            StateId = stateId;
            Processors = processors;
        }

        public string WorkflowId { get; private set; }

        public string StateId { get; private set; }

        public IEnumerable<ProcessorMetadata> Processors { get; private set; }
    }
}
