using System;
using System.Collections.Generic;
using BrineLia.Common.ExtendedResult;
using BrineLia.Storage;
using BrineLia.Workflow.Metadata;

namespace BrineLia.Workflow.WorkflowManager
{
    public interface IWorkflowManagerProxy
    {
        string WorkflowManagerId { get; }
        /// <summary>
        /// Forwards the event to the manager this proxy represents.
        /// </summary>
        IResult HandleEvent(WorkflowEvent workflowEvent);
    }

    /// <summary>
    /// Runs events against stored entities using the chain configuration, and can hand events to
    /// registered remote managers.
    /// </summary>
    public interface IWorkflowManager
    {
        string WorkflowManagerId { get; }
        ChainEngineMetadataConfiguration WorkflowConfiguration { get; }
        IObjectPersistenceService<WfEntity> WfEntityRepository { get; }
        /// <summary>
        /// Failure event name kept by the manager, apart from any per-call failure event.
        /// </summary>
        string DefaultOnFailureEvent { get; }

        /// <summary>
        /// Main external API for triggering events.
        /// 
        /// does everything (except assigning to the right the parent workflow manager)
        /// </summary>
        /// <param name="eventParams"></param>
        /// <param name="workflowManagerId">The workflow manager to process the event</param>
        /// <param name="eventProcessedCallback">Called right after event processing complete. Passes result and mergeMetadata</param>
        /// <param name="onEventFailureTransition">The failure event to trigger when the workflow event fails</param>
        /// <returns></returns>
        IResult HandleEvent(WorkflowEventParams eventParams,
                            string workflowManagerId = null,
                            Action<IDataResult<IDictionary<string, object>>> eventProcessedCallback = null,
                            WorkflowEvent onEventFailureTransition = null);

        /// <summary>
        /// Takes an event already built. Only a result comes back, with no output data.
        /// </summary>
        IResult HandleEvent(WorkflowEvent workflowEvent);
        /// <summary>
        /// Waits for processing to finish and returns the data the event produced.
        /// </summary>
        IDataResult<IDictionary<string, object>> HandleEventSync(WorkflowEvent workflowEvent);

        /// <summary>
        /// Registers another manager so events can be passed to it through
        /// WorkflowManagerProxyExists and HandleEvent.
        /// </summary>
        IResult RegisterWorkflowManagerProxy(IWorkflowManagerProxy proxy);
        /// <summary>
        /// The answer is in the data part of the result; check the result's own success first.
        /// </summary>
        IDataResult<bool> WorkflowManagerProxyExists(IWorkflowManagerProxy proxy);
    }
}
