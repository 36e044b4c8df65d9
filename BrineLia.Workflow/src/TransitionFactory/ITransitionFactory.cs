using BrineLia.Workflow.Builders;
using BrineLia.Workflow.Metadata;

namespace BrineLia.Workflow.TransitionFactory
{
    /// <summary>
    /// Turns stored transition definitions into runnable transitions.
    /// </summary>
    public interface ITransitionFactory
    {
        /// <summary>
        /// Create ITransition from TransitionDefinition
        /// </summary>
        /// <returns></returns>
        ITransition CreateFromDefinition(TransitionDefinition definition);
    }
}
