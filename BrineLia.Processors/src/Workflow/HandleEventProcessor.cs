/*
 * Builds a WorkflowEvent from configured values and hands it to the workflow manager, so one
 * workflow step can raise an event for an entity. Options let the event start a new flow with an
 * initial workflow and state. The returned result is always empty, whatever the handling does.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;
using BrineLia.Workflow.WorkflowManager;
using System.Collections.Generic;

namespace BrineLia.Processors.Workflow
{
    public class HandleEventProcessor : DranoTiaConfigurableProcessor
    {
        private readonly IWorkflowManager _workflowManager;

        public HandleEventProcessor(IWorkflowManager workflowManager)
        {
            _workflowManager = workflowManager;
        }

        [ConfigAttribute("EntityId")]
        public string EntityId { get; set; }

        [ConfigAttribute("EventId", true)]
        public string EventId { get; set; }

        [ConfigAttribute("StartNewFlow")]
        public bool StartNewFlow { get; set; }

        [ConfigAttribute("WorkflowManagerId")]
        public string WorkflowManagerId { get; set; }

        [ConfigAttribute("InitWorkflowId")]
        public string InitWorkflowId { get; set; }

       [ConfigAttribute("InitState")] 
        public string InitState { get; set; }

        [ConfigAttribute("Parameters")] 
        public object Parameters { get; set; }

        [ConfigAttribute("OnFailureEvent")] 
        public string OnFailureEvent { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            // Only an empty string triggers the fallback to the injected manager's id or the
            // current entity's id. Null passes through unchanged, and the substituted value is
            // written back into the property.
            if (WorkflowManagerId == string.Empty) { WorkflowManagerId = _workflowManager.WorkflowManagerId; }
            if (EntityId == string.Empty) { EntityId = context.WfEntity.EntityId; }

            // A Parameters value that is not an IDictionary<string, object> is passed to
            // WorkflowEventParams as null.
            var workflowEvent = new WorkflowEvent()
            {
                Params = new WorkflowEventParams(EntityId, EventId, StartNewFlow, InitWorkflowId, InitState, Parameters as IDictionary<string, object>, OnFailureEvent),
                WorkflowManagerId = WorkflowManagerId
            };

            _workflowManager.HandleEvent(workflowEvent);
            
            return result;
        }
    }
}
