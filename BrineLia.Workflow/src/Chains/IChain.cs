/*
 * Describes a chain: its ChainType, the workflow, state and event ids it belongs to, and its
 * processors.
 */
using System.Collections.Generic;
using BrineLia.Workflow.Enums;

namespace BrineLia.Workflow.Chains
{
    public interface IChain
    {
        ChainType Type { get; }

        string WorkflowId { get; }
        string StateId { get; }
        string EventId { get; }

        IList<IProcessor> Processors { get; }
    }
}
