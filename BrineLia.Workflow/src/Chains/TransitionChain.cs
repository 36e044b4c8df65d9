/*
 * Runtime chain of type Transition, keyed by workflow, state and event like BaseChain, with Type
 * set in the constructor.
 */
using System.Collections.Generic;
using BrineLia.Workflow.Enums;

namespace BrineLia.Workflow.Chains
{
    public class TransitionChain : BaseChain
    {
        public TransitionChain(string workflowId, string stateId, string eventId,  IList<IProcessor> processors)
            : base(workflowId, stateId, eventId, processors)
        {
            Type = ChainType.Transition;
        }
    }
}
