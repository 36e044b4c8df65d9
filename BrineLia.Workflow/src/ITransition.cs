using System.Collections.Generic;
using BrineLia.Workflow.Chains;

namespace BrineLia.Workflow
{
    /// <summary>
    /// Resolves the entry chain for a state id, so a transition can pick the entry chain of
    /// whichever next state it ends up in.
    /// </summary>
    public delegate EntryChain EntryChainByState(string state);

    /// <summary>
    /// Describes one event-driven move of an entity: exit chain, then transition chain, then entry
    /// chain of the next state.
    /// </summary>
    public interface ITransition
    {
        /// <summary>
        /// Optional. If not specified - the current state will be used to retrieve the exit chain from the WfMetadata.
        /// </summary>
        IChain ExitChain { get; set; }
        IChain TransitionChain { get; set; }

        /// <summary>
        /// Optional. If not specified - the next state will be used to retrieve the entry chain from the WfMetadata.
        /// </summary>
        EntryChainByState EntryChainDelegate { get; set; }

        Dictionary<string, object> EventParams { get; set; }

        Dictionary<string, object> ContextAttributes { get; set; }

        /// <summary>
        /// State to move to when nothing else decides the next state.
        /// </summary>
        string DefaultNextStateId { get; set; }

        string WorkflowId { get; set; }
        string EventId { get; set; }
    }
}
