/*
 * Runtime chain of type Entry. It only forwards its workflow, state, event and processors to
 * BaseChain and sets Type.
 */
using System.Collections.Generic;
using BrineLia.Workflow.Enums;

namespace BrineLia.Workflow.Chains
{
    public class EntryChain : BaseChain
    {
        public EntryChain(string workflowId, string stateId, string eventId, IList<IProcessor> processors)
            : base(workflowId, stateId, eventId, processors)
        {
            Type = ChainType.Entry;
        }
    }
}
