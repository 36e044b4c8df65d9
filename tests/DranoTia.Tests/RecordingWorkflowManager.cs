/*
 * Implements IWorkflowManager as a recorder. Every event handed to it is queued for the test, and
 * a proxy that registers is kept and signalled. A test reads events in arrival order with Next and
 * waits on ProxyRegistered before using Proxy. Members the tests do not use throw
 * NotImplementedException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using BrineLia.Common.ExtendedResult;
using BrineLia.Storage;
using BrineLia.Workflow;
using BrineLia.Workflow.Metadata;
using BrineLia.Workflow.WorkflowManager;

namespace DranoTia.Tests
{
    /// <summary>
    /// Takes the events that reach the workflow manager (raised by WacomSigner, or handed on by a
    /// server proxy) and the proxy that registers, and hands them to the test in order.
    /// </summary>
    public class RecordingWorkflowManager : IWorkflowManager
    {
        public const string Id = "client-wm";
        /// <summary>
        /// RegisterWorkflowManagerProxy writes Proxy before setting this, so a wait that succeeds
        /// guarantees Proxy is already assigned.
        /// </summary>
        public readonly ManualResetEventSlim ProxyRegistered = new ManualResetEventSlim();
        public IWorkflowManagerProxy Proxy;
        private readonly BlockingCollection<WorkflowEvent> _events = new BlockingCollection<WorkflowEvent>();
        /// <summary>Runs on each event before HandleEvent returns, as a fast workflow would.</summary>
        public Action<WorkflowEvent> Raised;

        /// <summary>
        /// Returns null, not an exception, when nothing arrives within 10 seconds.
        /// </summary>
        public WorkflowEvent Next()
        {
            WorkflowEvent workflowEvent;
            return _events.TryTake(out workflowEvent, TimeSpan.FromSeconds(10)) ? workflowEvent : null;
        }

        public IResult HandleEvent(WorkflowEventParams eventParams, string workflowManagerId = null,
            Action<IDataResult<IDictionary<string, object>>> eventProcessedCallback = null,
            WorkflowEvent onEventFailureTransition = null)
        {
            // The target manager id, the callback and the failure transition are all dropped. Only
            // the parameters are wrapped in a WorkflowEvent and recorded.
            return HandleEvent(new WorkflowEvent { Params = eventParams });
        }

        public IResult HandleEvent(WorkflowEvent workflowEvent)
        {
            // Queued before Raised runs, so the event is already in the queue when a handler
            // reacts to it.
            _events.Add(workflowEvent);
            Raised?.Invoke(workflowEvent);
            // Reports success for every event.
            return new Result();
        }

        public IResult RegisterWorkflowManagerProxy(IWorkflowManagerProxy proxy)
        {
            Proxy = proxy;
            ProxyRegistered.Set();
            return new Result();
        }

        public string WorkflowManagerId => Id;
        public ChainEngineMetadataConfiguration WorkflowConfiguration => throw new NotImplementedException();
        public IObjectPersistenceService<WfEntity> WfEntityRepository => throw new NotImplementedException();
        public string DefaultOnFailureEvent => throw new NotImplementedException();
        public IDataResult<IDictionary<string, object>> HandleEventSync(WorkflowEvent workflowEvent) => throw new NotImplementedException();
        public IDataResult<bool> WorkflowManagerProxyExists(IWorkflowManagerProxy proxy) => throw new NotImplementedException();
    }
}
