/*
 * Runtime chain of type Exit. It takes no event and passes an empty event id to BaseChain.
 */
using System.Collections.Generic;
using BrineLia.Workflow.Enums;

namespace BrineLia.Workflow.Chains
{
    public class ExitChain : BaseChain
    {
        public ExitChain(string workflowId, string stateId, IList<IProcessor> processors)
            : base(workflowId, stateId, "", processors)
        {
            Type = ChainType.Exit;
        }
    }
}
