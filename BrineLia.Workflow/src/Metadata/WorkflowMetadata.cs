/*
 * Configuration of one workflow: its id, every transition, the default processors added to
 * transition chains, display names per language, and per-state metadata. The constructor rejects a
 * null or empty id and every null collection, so lookups can enumerate these without null checks.
 * Empty collections are allowed.
 */
using System;
using System.Collections.Generic;

namespace BrineLia.Workflow.Metadata
{
    public class WorkflowMetadata
    {
        public WorkflowMetadata(string workflowId, IEnumerable<TransitionMetadata> allTransitions, IEnumerable<ProcessorMetadata> defaultTransitProcessors, IEnumerable<Translation> nameTranslations, IEnumerable<WorkflowStateMetadata> workflowStates)
        {
            if (string.IsNullOrEmpty(workflowId))
            {
                throw new ArgumentNullException("workflowId");
            }
            if (allTransitions == null)
            {
                throw new ArgumentNullException("allTransitions");
            }
            if (defaultTransitProcessors == null)
            {
                throw new ArgumentNullException("defaultTransitProcessors");
            }
            if (nameTranslations == null)
            {
                throw new ArgumentNullException("nameTranslations");
            }
            if (workflowStates == null)
            {
                throw new ArgumentException("workflowStates");
            }

            WorkflowId = workflowId;
            AllTransitions = allTransitions;
            DefaultTransitProcessors = defaultTransitProcessors;
            NameTranslations = nameTranslations;
            WorkflowStates = workflowStates;
        }

        /// <summary>
        /// wfMan workflow id
        /// </summary>
        public string WorkflowId { get; private set; }

        /// <summary>
        /// ChainEngineMetadataConfiguration takes the first transition whose EventId and StartState
        /// both match, so a later duplicate is never reached.
        /// </summary>
        public IEnumerable<TransitionMetadata> AllTransitions { get; private set; }

        /// <summary>
        /// When this is empty, transition chains are used without any added processors.
        /// </summary>
        public IEnumerable<ProcessorMetadata> DefaultTransitProcessors { get; private set; }

        public IEnumerable<Translation> NameTranslations { get; private set; }

        public IEnumerable<WorkflowStateMetadata> WorkflowStates { get; private set; }
    }
}
