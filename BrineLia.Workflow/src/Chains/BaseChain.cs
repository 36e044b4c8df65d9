/*
 * Abstract base for the runtime chains. It holds the workflow, state and event keys and the
 * processor list, all set by the constructor. Each subclass sets Type in its own constructor,
 * because the base constructor does not set it.
 */
using System.Collections.Generic;
using BrineLia.Workflow.Enums;

namespace BrineLia.Workflow.Chains
{
    public abstract class BaseChain : IChain
    {
        protected BaseChain(string workflowId, string stateId, string eventId, IList<IProcessor> processors)
        {
            Processors = processors;
            WorkflowId = workflowId;
            StateId = stateId;
            EventId = eventId;
        }

        public ChainType Type { get; protected set; }

        public string WorkflowId { get; protected set; }

        public string EventId { get; protected set; }

        public string StateId { get; protected set; }

        public IList<IProcessor> Processors { get; protected set; }
    }
}
