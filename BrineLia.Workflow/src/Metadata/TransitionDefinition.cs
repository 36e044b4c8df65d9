/*
 * Result of a transition lookup. It bundles the matched transition, the optional exit chain of the
 * start state, the transition chain after defaults are merged, and every entry chain of the
 * workflow.
 */
using System.Collections.Generic;

namespace BrineLia.Workflow.Metadata
{
    public class TransitionDefinition
    {
        public TransitionDefinition(string workflowId, TransitionMetadata transitionMetadata, ExitChainMetadata exitChain, TransitionChainMetadata transitionChain, IEnumerable<EntryChainMetadata> possibleEntryChains)
        {
            WorkflowId = workflowId;
            TransitionMetadata = transitionMetadata;
            ExitChain = exitChain;
            TransitionChain = transitionChain;
            PossibleEntryChains = possibleEntryChains;
        }

        public string WorkflowId { get; private set; }

        /// <summary>
        /// The only publicly settable member, so the transition can be replaced after the lookup
        /// while the chains stay fixed.
        /// </summary>
        public TransitionMetadata TransitionMetadata { get; set; }

        public ExitChainMetadata ExitChain { get; private set; }

        public TransitionChainMetadata TransitionChain { get; private set; }

        public IEnumerable<EntryChainMetadata> PossibleEntryChains { get; private set; }
    }
}
