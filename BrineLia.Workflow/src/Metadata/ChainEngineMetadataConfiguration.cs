/*
 * Holds the whole configured metadata and answers lookups against it. GetMetadataForParams
 * combines several lookups into one TransitionDefinition: the workflow, its transition from a
 * start state on an event, that state's exit chain, the transition chain merged with the
 * workflow's default processors, and the workflow's entry chains. The translation getters return
 * display names for a workflow or state by language and fall back to the ids. FindWorkflowById is
 * shared by all three and throws for an unknown id. Every match uses ordinal string equality and
 * takes the first hit among duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrineLia.Workflow.Metadata
{
    public class ChainEngineMetadataConfiguration
    {
        public IEnumerable<WorkflowMetadata> AllWorkflows { get; private set; }

        public IEnumerable<ExitChainMetadata> ExitChains { get; private set; }

        public IEnumerable<TransitionChainMetadata> TransitionChains { get; private set; }

        public IEnumerable<EntryChainMetadata> EntryChains { get; private set; }

        public IEnumerable<GlobalSubscriptionMetadata> GlobalSubscriptions { get; private set; }

        public IEnumerable<ProcessorMetadata> Processors { get; private set; }

        /// <summary>
        /// The four workflow and chain collections are required. Processors and global
        /// subscriptions may stay null, so readers of those two properties must handle null.
        /// </summary>
        public ChainEngineMetadataConfiguration(IEnumerable<WorkflowMetadata> allWorkflows, IEnumerable<ExitChainMetadata> exitChains, IEnumerable<TransitionChainMetadata> transitionChains, IEnumerable<EntryChainMetadata> entryChains, IEnumerable<ProcessorMetadata> processors = null, IEnumerable<GlobalSubscriptionMetadata> globalSubscriptions = null)
        {
            if (allWorkflows == null)
            {
                throw new ArgumentNullException("allWorkflows");
            }
            if (exitChains == null)
            {
                throw new ArgumentNullException("exitChains");
            }
            if (transitionChains == null)
            {
                throw new ArgumentNullException("transitionChains");
            }
            if (entryChains == null)
            {
                throw new ArgumentNullException("entryChains");
            }

            AllWorkflows = allWorkflows;
            ExitChains = exitChains;
            TransitionChains = transitionChains;
            EntryChains = entryChains;
            GlobalSubscriptions = globalSubscriptions;
            Processors = processors;
        }

        public TransitionDefinition GetMetadataForParams(string workflowId, string eventId, string stateId)
        {
            var workflowMetadata = FindWorkflowById(workflowId);

            // A missing transition is an error, unlike the chains below, which are optional.
            var transitionMetadata = workflowMetadata.AllTransitions.FirstOrDefault(x => x.EventId == eventId && x.StartState == stateId);
            if (transitionMetadata == null)
            {
                throw new Exception(string.Format("Transition with state '{0}', event '{1}' was not found in workflow with id '{2}'", stateId, eventId, workflowId));
            }
            
            // Null when the state has no exit chain; the definition then carries no exit chain.
            var exitChain = ExitChains.FirstOrDefault(x => x.WorkflowId == workflowId && x.StateId == stateId);         

            var transitionChain = FindMatchingTransitChain(workflowId, eventId, stateId);
            // Entry chains are filtered by workflow only, not by any state. TransitionDefinition
            // receives all of them as possible entry chains.
            var entryChains = EntryChains.Where(x => x.WorkflowId == workflowId).ToArray();

            var transitMetadataWithDefaults = GetTransitMetadataWithDefaultValues(
                workflowId,
                eventId,
                stateId,
                workflowMetadata,
                transitionChain);
            
            return new TransitionDefinition(workflowId, transitionMetadata, exitChain, transitMetadataWithDefaults, entryChains);
        }

        private TransitionChainMetadata FindMatchingTransitChain(string workflowId, string eventId, string stateId)
        {
            return TransitionChains.FirstOrDefault(ch => ch.WorkflowId == workflowId && ch.EventId == eventId && ch.StateId == stateId);
        }

        /// <summary>
        /// Applies the workflow's default transit processors. With no configured chain, it builds
        /// one that holds just the defaults. A chain that opts out, or a workflow with no defaults,
        /// is returned as is. Otherwise a new chain is built with the defaults first and the
        /// chain's own processors after them. Example: defaults [A, B] and a chain with
        /// IncludeDefaultProcessors true and processors [C] yield [A, B, C].
        /// </summary>
        private TransitionChainMetadata GetTransitMetadataWithDefaultValues(string workflowId, string eventId, string stateId, WorkflowMetadata workflowMetadata, TransitionChainMetadata basicChain)
        {
            if (basicChain == null)
            {
                // Built with IncludeDefaultProcessors true, so the result looks like an opted-in
                // chain that has no processors of its own.
                return new TransitionChainMetadata(
                    workflowId, 
                    stateId, 
                    eventId,
                    true, 
                    workflowMetadata.DefaultTransitProcessors);
            }

            if (!basicChain.IncludeDefaultProcessors)
            {
                return basicChain;
            }

            if (workflowMetadata.DefaultTransitProcessors == null || !workflowMetadata.DefaultTransitProcessors.Any())
            {
                return basicChain;
            }

            return new TransitionChainMetadata(basicChain.WorkflowId, basicChain.StateId, basicChain.EventId, basicChain.IncludeDefaultProcessors,
                workflowMetadata.DefaultTransitProcessors.Concat(basicChain.Processors).ToArray());
        }
        
        /// <summary>
        /// Returns the text for the language, or the workflow id when no translation has that
        /// language; an unknown workflow throws.
        /// </summary>
        public string GetWorkflowNameTranslation(string workflowId, string languageId)
        {
            var workflowMetadata = FindWorkflowById(workflowId);

            var translation = workflowMetadata.NameTranslations.FirstOrDefault(x => x.LanguageId == languageId);            
            if (translation != null)
            {
                return translation.Text;
            }

            return workflowMetadata.WorkflowId;
        }

        public string GetWorkflowStateNameTranslation(string workflowId, string stateId, string languageId)
        {
            var workflowMetadata = FindWorkflowById(workflowId);
            var stateMetadata = workflowMetadata.WorkflowStates.FirstOrDefault(x => x.StateId == stateId);
            if (stateMetadata == null)
            {
                // An unknown state is not an error here: the passed id is returned as its own
                // name.
                return stateId;
            }
            var translation = stateMetadata.NameTranslations.FirstOrDefault(x => x.LanguageId == languageId);
            if (translation != null)
            {
                return translation.Text;
            }

            return stateMetadata.StateId;
        }
        
        private WorkflowMetadata FindWorkflowById(string workflowId)
        {
            var workflowMetadata = AllWorkflows.FirstOrDefault(w => w.WorkflowId == workflowId);
            if (workflowMetadata == null)
            {
                throw new Exception(string.Format("Workflow with id '{0}' was not found among configured workflows", workflowId));
            }
            return workflowMetadata;
        }
    }
}
