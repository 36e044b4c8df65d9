using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using BrineLia.Common.ExtendedResult;
using BrineLia.Storage;
using BrineLia.Workflow;
using BrineLia.Workflow.Metadata;
using BrineLia.Workflow.WorkflowManager;

namespace DranoTia.Tests.Wacom
{
    /// <summary>
    /// Takes the events that WacomSigner raises, as the workflow manager queues them, and hands
    /// them to the test in order.
    /// </summary>
    public class RecordingWorkflowManager : IWorkflowManager
    {
        private readonly BlockingCollection<WorkflowEventParams> _events = new BlockingCollection<WorkflowEventParams>();

        public WorkflowEventParams Next()
        {
            WorkflowEventParams eventParams;
            return _events.TryTake(out eventParams, TimeSpan.FromSeconds(10)) ? eventParams : null;
        }

        public IResult HandleEvent(WorkflowEventParams eventParams, string workflowManagerId = null,
            Action<IDataResult<IDictionary<string, object>>> eventProcessedCallback = null,
            WorkflowEvent onEventFailureTransition = null)
        {
            _events.Add(eventParams);
            return new Result();
        }

        public string WorkflowManagerId => throw new NotImplementedException();
        public ChainEngineMetadataConfiguration WorkflowConfiguration => throw new NotImplementedException();
        public IObjectPersistenceService<WfEntity> WfEntityRepository => throw new NotImplementedException();
        public string DefaultOnFailureEvent => throw new NotImplementedException();
        public IResult HandleEvent(WorkflowEvent workflowEvent) => throw new NotImplementedException();
        public IDataResult<IDictionary<string, object>> HandleEventSync(WorkflowEvent workflowEvent) => throw new NotImplementedException();
        public IResult RegisterWorkflowManagerProxy(IWorkflowManagerProxy proxy) => throw new NotImplementedException();
        public IDataResult<bool> WorkflowManagerProxyExists(IWorkflowManagerProxy proxy) => throw new NotImplementedException();
    }
}
