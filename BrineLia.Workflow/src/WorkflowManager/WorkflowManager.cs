using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrineLia.Auth;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Storage;
using BrineLia.Workflow.Metadata;
using BrineLia.Workflow.TimeoutManager;
using BrineLia.Workflow.TransitionFactory;
using BrineLia.Workflow.WfManagerExternalDataProvider;
using log4net;

namespace BrineLia.Workflow.WorkflowManager
{
    public class WorkflowManager : IWorkflowManager
    {

        private const string FailedTransitionResult = "FailedTransitionResult";
        private const string FailedTransitionEntityId = "FailedTransitionEntityId";

        private readonly string _defaultOnFailureEvent;
        private readonly ILog _logger;
        private readonly ITransitionFactory _transitionFactory;
        private readonly IObjectPersistenceService<WfEntity> _wfEntityRepository;
        private readonly ChainEngineMetadataConfiguration _workflowConfiguration;
        private readonly string _workflowManagerId;
        private readonly IList<IWorkflowManagerProxy> _workflowManagerProxies;
        private readonly IWfManagerExternalDataProvider _externalDataProvider;
        private readonly ITimeoutManager _timeoutManager;

        /// <summary>
        /// Maps EntityId to the last task queued for that entity. This is what keeps each entity's
        /// events in order.
        /// </summary>
        private readonly ConcurrentDictionary<string, Task> _entityProcessingTask;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="workflowManagerId"></param>
        /// <param name="wfEntityRepository"></param>
        /// <param name="transitionFactory"></param>
        /// <param name="workflowConfiguration"></param>
        /// <param name="externalDataProvider"></param>
        /// <param name="timeoutManager"></param>
        /// <param name="defaultOnFailureEvent"></param>
        public WorkflowManager(string workflowManagerId,
            IObjectPersistenceService<WfEntity> wfEntityRepository,
            ITransitionFactory transitionFactory,
            ChainEngineMetadataConfiguration workflowConfiguration,
            IWfManagerExternalDataProvider externalDataProvider,
            ITimeoutManager timeoutManager,
            string defaultOnFailureEvent = null)
        {
            _logger = LogManager.GetLogger(GetType());
            _logger.Debug("Initiating workflow manager. WorkflowManagerId=" + workflowManagerId + ". DefaultOnFailureEvent=" + defaultOnFailureEvent);
            _defaultOnFailureEvent = defaultOnFailureEvent;
            _entityProcessingTask = new ConcurrentDictionary<string, Task>();

            _workflowManagerId = workflowManagerId;
            _wfEntityRepository = wfEntityRepository;
            _transitionFactory = transitionFactory;
            _workflowConfiguration = workflowConfiguration;
            _externalDataProvider = externalDataProvider;
            _timeoutManager = timeoutManager;
            _workflowManagerProxies = new List<IWorkflowManagerProxy>();

            _logger.Debug("Workflow manager initiated. WorkflowManagerId=" + workflowManagerId);
        }

        /// <summary>
        ///     Identifier of workflow manager instance
        /// </summary>
        public string WorkflowManagerId
        {
            get { return _workflowManagerId; }
        }

        /// <summary>
        ///     Read-only workflow configuration instance
        /// </summary>
        public ChainEngineMetadataConfiguration WorkflowConfiguration
        {
            get { return _workflowConfiguration; }
        }

        /// <summary>
        ///     Read-only wfEntityRepository instance
        /// </summary>
        public IObjectPersistenceService<WfEntity> WfEntityRepository
        {
            get { return _wfEntityRepository; }
        }

        /// <summary>
        /// OnFailure event utilized in case no more specific OnFailure event has been specified for particular Entity.
        /// </summary>
        public string DefaultOnFailureEvent
        {
            get { return _defaultOnFailureEvent; }
        }

        /// <summary>
        ///     Handles workflow event
        /// </summary>
        /// <param name="eventParams"></param>
        /// <param name="workflowManagerId"></param>
        /// <param name="eventProcessedCallback">Callback is invoke once event is processed</param>
        /// <param name="onEventFailureTransition">
        ///     Workflow event that should be (asynchronously) queued once workflow event has failed.
        ///     Please note, that <see cref="WorkflowEvent.Params"/> of <cref name="onEventFailureTransition"/> have to reference the same entity as <see cref="eventParams"/> do.
        /// </param>
        /// <returns></returns>
        public IResult HandleEvent(WorkflowEventParams eventParams, string workflowManagerId, Action<IDataResult<IDictionary<string, object>>> eventProcessedCallback = null, WorkflowEvent onEventFailureTransition = null)
        {
            var result = new Result();

            var workflowEvent = new WorkflowEvent
            {
                Params = eventParams,
                WorkflowManagerId = workflowManagerId,
                Callback = eventProcessedCallback,
                OnFailureTransition = onEventFailureTransition
            };

            var handleResult = HandleEvent(workflowEvent);
            result.MergeViolations(handleResult);

            return result;
        }

        /// <summary>
        ///     Handles workflow event (asynchronously)
        /// </summary>
        /// <param name="workflowEvent">Workflow event to handle.</param>
        /// <returns>Result containing violations if any has been detected.</returns>
        public IResult HandleEvent(WorkflowEvent workflowEvent)
        {
            var result = new Result();

            var validateEventResult = ValidateWorkflowEvent(workflowEvent);
            if (validateEventResult.HasViolations)
            {
                result.MergeViolations(validateEventResult);
                return result;
            }

            // local event queue
            if (string.IsNullOrEmpty(workflowEvent.WorkflowManagerId) || workflowEvent.WorkflowManagerId == _workflowManagerId)
            {
                _logger.Debug(string.Format("Workflow event inserted to local event queue: {0}", workflowEvent));

                // Check and replace run under one lock, so events for one entity queued from
                // several threads at once still form a single chain.
                lock (_entityProcessingTask)
                {
                    // Entity processing task was created earlier -> attach next processing task to this one.
                    if (_entityProcessingTask.ContainsKey(workflowEvent.Params.EntityId))
                    {
                        // Chains this event after the entity's last queued task, so events for one
                        // entity run one at a time in arrival order. The continuation ignores how the
                        // preceding task ended, so a failed event does not block later ones.
                        var processingTask = _entityProcessingTask[workflowEvent.Params.EntityId].ContinueWith(
                            precedingTask => HandleEventTaskWorkload(workflowEvent));
                        _entityProcessingTask[workflowEvent.Params.EntityId] = processingTask;
                    }
                    else // no processing task for entity found -> create new one
                    {
                        // First event for the entity starts on the thread pool. The dictionary entry
                        // is never removed, so it keeps the latest task for every entity seen,
                        // including finished ones.
                        _entityProcessingTask[workflowEvent.Params.EntityId] = Task.Run(() => HandleEventTaskWorkload(workflowEvent));
                    }
                }
            }
            // proxy event queue
            else
            {
                // Events addressed to another manager are forwarded through the first registered
                // proxy whose WorkflowManagerId matches. Registration replaces any proxy with the
                // same ID, so at most one matches.
                var workflowManagerProxy = _workflowManagerProxies.FirstOrDefault(p => p.WorkflowManagerId == workflowEvent.WorkflowManagerId);

                if (workflowManagerProxy == null)
                {
                    result.AddViolation(
                        "Workflow manager proxy for WorkflowManagerId=" + workflowEvent.WorkflowManagerId +
                        " cannot be found");
                    return result;
                }

                try
                {
                    _logger.Debug(string.Format("Workflow event is being sent to remote workflow manager for further processing: {0}", workflowEvent));
                    // The remote call runs on the caller's thread and outside the per-entity
                    // ordering, so forwarded events get no ordering from this manager.
                    var remoteResult = workflowManagerProxy.HandleEvent(workflowEvent);
                    if (remoteResult.HasViolations)
                    {
                        result.MergeViolations(remoteResult);
                        return result;
                    }
                }
                catch (Exception e)
                {
                    var message = "Error processing remote HandleEvent on workflowManager with ID=" +
                                  workflowEvent.WorkflowManagerId;
                    _logger.Error(message);
                    result.AddViolation(message);
                    result.AddViolation(e);
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        ///     Handles workflow event synchronously.
        /// </summary>
        /// <param name="workflowEvent">Workflow event. This event cannot have Callback specified.</param>
        /// <returns>Data result containing a result with violations if any has been detected and additional data sent by a callee (SendBack).</returns>
        public IDataResult<IDictionary<string, object>> HandleEventSync(WorkflowEvent workflowEvent)
        {
            var dataResult = new DataResult<IDictionary<string, object>>();

            var validateEventResult = ValidateWorkflowEvent(workflowEvent);
            if (validateEventResult.HasViolations)
            {
                dataResult.MergeViolations(validateEventResult);
                return dataResult;
            }

            if (!string.IsNullOrEmpty(workflowEvent.WorkflowManagerId) && workflowEvent.WorkflowManagerId != _workflowManagerId)
            {
                dataResult.AddViolation(String.Format("HandleEventSync couldn't process event addressed to non-local workflow manager: {0}", workflowEvent));
                return dataResult;
            }

            // The callback is only logged and never run on the synchronous path; the result is
            // returned to the caller instead.
            if (workflowEvent.HasCallback)
            {
                _logger.Warn(string.Format("Callback of the following workflow event will be ignored: {0}", workflowEvent));
            }

            // Check and replace run under the lock that HandleEvent takes; the wait is outside it.
            Task<IDataResult<IDictionary<string, object>>> processingTask;
            lock (_entityProcessingTask)
            {
                // Entity processing task was created earlier -> attach next processing task to this one.
                if (_entityProcessingTask.ContainsKey(workflowEvent.Params.EntityId))
                {
                    // Joins the same per-entity chain as asynchronous events, so a synchronous event
                    // waits behind events already queued for that entity and any event queued later
                    // waits for it.
                    processingTask = _entityProcessingTask[workflowEvent.Params.EntityId].ContinueWith(
                        precedingTask => ProcessWorkflowEvent(workflowEvent));
                }
                else // no processing task for entity found -> create new one
                {
                    processingTask = Task.Run(() => ProcessWorkflowEvent(workflowEvent));
                }
                _entityProcessingTask[workflowEvent.Params.EntityId] = processingTask;
            }
            // Blocks the caller until the event is processed. Calling this from inside a
            // transition for the same entity would wait on a task that cannot start until the
            // current one ends.
            processingTask.Wait();
            return processingTask.Result;
        }

        /// <summary>
        ///     Enables workflow manager proxy registration
        /// </summary>
        /// <param name="proxy"></param>
        public IResult RegisterWorkflowManagerProxy(IWorkflowManagerProxy proxy)
        {
            var result = new Result();

            var validateProxyResult = ValidateWorkflowManagerProxy(proxy);
            if (validateProxyResult.HasViolations)
            {
                result.MergeViolations(validateProxyResult);
                return result;
            }

            _logger.Debug("Registering workflow manager proxy with WorkflowManagerId=" + proxy.WorkflowManagerId);
            _workflowManagerProxies.Add(proxy);
            return result;
        }

        /// <summary>
        ///     Checks whether specified proxy exists in proxies collection
        /// </summary>
        /// <param name="proxy"></param>
        /// <returns></returns>
        public IDataResult<bool> WorkflowManagerProxyExists(IWorkflowManagerProxy proxy)
        {
            var result = new DataResult<bool> { Data = false };
            // Compares by WorkflowManagerId only, not by proxy instance. A null proxy throws here.
            if (_workflowManagerProxies.Any(registeredProxy => registeredProxy.WorkflowManagerId == proxy.WorkflowManagerId))
            {
                result.Data = true;
            }
            return result;
        }

        /// <summary>
        ///     Handles event processing workload that is executed by one of the tasks derived from event queue.
        /// </summary>
        /// <param name="workflowEvent">Event to be processed.</param>
        /// <returns>Mainly violations object. No back-call data is forwarded on asynchronous event processing.</returns>
        /// <remarks>This method or HandleEventSync method are cirtical sections in term of entities. Each entitie's
        /// events are process sequentially. By creating/updating <see cref="_entityProcessingTask"/> structure all
        /// further processing tasks are being attached to this one. Please note that these tasks are handled in each
        /// <see cref="HandleEvent(WorkflowEvent)"/> HandleEvent method call.</remarks>
        private IResult HandleEventTaskWorkload(WorkflowEvent workflowEvent)
        {
            var result = new Result();

            try
            {
                // Process event using workflow manager.
                var handleEventResult = ProcessWorkflowEvent(workflowEvent);

                // Invoke callback once event has been processed.
                if (workflowEvent.HasCallback)
                {
                    // The callback runs before violations are handled, so it sees the result even
                    // when an on-failure transition is queued afterwards.
                    workflowEvent.Callback(handleEventResult);
                }

                // Dealing with violations.
                if (handleEventResult.HasViolations)
                {
                    _logger.Error(String.Format("An error occured during processing of event: {0}", workflowEvent));

                    // Process on-failure event.
                    if (workflowEvent.HasOnFailureTransition)
                    {
                        _logger.Debug(string.Format("On-failure transition detected. Queueing on-failure transition: {0}", workflowEvent.OnFailureTransition));

                        // The on-failure event reuses the caller's parameter dictionary. A
                        // FailedTransitionResult already present, for example when the same
                        // on-failure event object is reused, is replaced by this result.
                        if (workflowEvent.OnFailureTransition.Params.Parameters == null)
                        {
                            workflowEvent.OnFailureTransition.Params.Parameters = new Dictionary<string, object>();
                        }
                        workflowEvent.OnFailureTransition.Params.Parameters[FailedTransitionResult] = handleEventResult;

                        // Queued through HandleEvent rather than run inline, so it lands after
                        // this task in the entity's chain. Its result is not checked here.
                        HandleEvent(workflowEvent.OnFailureTransition);
                    }
                }
            }
            catch (Exception e)
            {
                // Mainly exceptions that might have been thrown during workflow manager configuration.
                result.AddViolation(e);
                return result;
            }

            return result;
        }

        /// <summary>
        ///     Processes workflow events
        /// </summary>
        /// <param name="workflowEvent"></param>
        private IDataResult<IDictionary<string, object>> ProcessWorkflowEvent(WorkflowEvent workflowEvent)
        {
            var eventParams = workflowEvent.Params;

            _logger.Debug(string.Format("[EVENT] Processing event: {0}", workflowEvent));
            _logger.Debug(ProcessMonitoringHelper.GetCurrentProcessMemoryStats().ToStringDebugConcise());

            var dataResult = new DataResult<IDictionary<string, object>>();

            try
            {
                WfEntity wfEntity;

                //load and set current state by workflow entity
                if (eventParams.StartNewFlow)
                {
                    // An authorized event may replace a stored entity, and its access rules, only
                    // when those rules grant it the event.
                    var replacedEntity = workflowEvent is AuthorizedWorkflowEvent ? _wfEntityRepository.LoadObject(eventParams.EntityId).Data : null;
                    if (replacedEntity != null && !new AuthorizationProvider(replacedEntity.AuthorizationRules).IsAccessGranted(
                            ((AuthorizedWorkflowEvent)workflowEvent).Originators.Select(o => o.Identity).ToList(), eventParams.EventId, eventParams.EntityId))
                    {
                        dataResult.AddViolation("Unauthorized access.");
                        return dataResult;
                    }

                    // create wfEntity
                    wfEntity = new WfEntity
                    {
                        EntityId = eventParams.EntityId,
                        ActualState = eventParams.InitState,
                        WorkflowId = eventParams.InitWorkflowId,
                        WorkflowManagerId = _workflowManagerId,
                        OnFailureEvent = eventParams.OnFailureEvent
                    };

                    // save entity to storage
                    var saveResult = _wfEntityRepository.SaveObject(wfEntity.EntityId, wfEntity);
                    if (saveResult.HasViolations)
                    {
                        dataResult.MergeViolations(saveResult);
                        return dataResult;
                    }
                }
                else
                {
                    // load entity from DB
                    var loadResult = _wfEntityRepository.LoadObject(eventParams.EntityId);
                    if (loadResult.HasViolations)
                    {
                        dataResult.MergeViolations(loadResult);
                        return dataResult;
                    }

                    wfEntity = loadResult.Data;

                    // consider authorization
                    var authorizedEvent = workflowEvent as AuthorizedWorkflowEvent;
                    if (authorizedEvent != null)
                    {
                        // Rules come from the stored entity, so each entity carries its own access
                        // rules.
                        var authProvider = new AuthorizationProvider(wfEntity.AuthorizationRules);

                        if (!authProvider.IsAccessGranted(authorizedEvent.Originators.Select(o => o.Identity).ToList(), eventParams.EventId, eventParams.EntityId))
                        {
                            dataResult.AddViolation("Unauthorized access.");

                            // logger
                            var identitiesClause = authorizedEvent.Originators.Select(o => o.Identity).ToList();
                            var identities = String.Join(",", identitiesClause);
                            _logger.Debug("[ACCESS DENIED] wfEntity.WorkflowId=" + wfEntity.WorkflowId + ", wfEntity.EntityId=" + wfEntity.EntityId + ", wfEntity.ActualState=" + wfEntity.ActualState + ", wfEntity.PreviousState=" + wfEntity.PreviousState + ", eventParams.EventId=" + eventParams.EventId + ", eventParams.EntityId=" + eventParams.EntityId + ", Identities=" + identities);

                            return dataResult;
                        }
                    }
                }

                // preparing transition
                var transitionDef = _workflowConfiguration.GetMetadataForParams(wfEntity.WorkflowId,
                    eventParams.EventId,
                    wfEntity.ActualState);

                var context = new Context(_transitionFactory.CreateFromDefinition(transitionDef))
                {
                    WfEntity = wfEntity,
                    EventParams = eventParams.Parameters ?? new Dictionary<string, object>(),
                    ExternalAttributes = _externalDataProvider.ExternalData
                };

                // processing transition

                var workflowId = context.WorkflowId;

                try
                {
                    var transitionResult = context.Process();

                    if (transitionResult.HasViolations)
                    {
                        dataResult.MergeViolations(transitionResult);
                    }
                    else
                    {
                        dataResult.Data = context.OutputValues;
                    }
                }
                catch (Exception e)
                {
                    dataResult.AddViolation(e);
                }

                // if any violation has been detected - queue on-failure event and stop.
                if (dataResult.HasViolations)
                {
                    // access result
                    dataResult.ShowViolations();

                    // Queue on-failure event (if present).
                    var onFailureEvent = !string.IsNullOrEmpty(wfEntity.OnFailureEvent) ? wfEntity.OnFailureEvent : _defaultOnFailureEvent;
                    // An on-failure event that already carries a failed result is not queued again
                    // when it fails itself; one raised without it (as by the pad) gets it once.
                    var failedWithResult = eventParams.EventId == onFailureEvent && eventParams.Parameters != null && eventParams.Parameters.ContainsKey(FailedTransitionResult);
                    if (!string.IsNullOrEmpty(onFailureEvent) && !failedWithResult)
                    {
                        var violationsToForward = dataResult.Violations.Select(v => v.ToJsonObject()).ToList();

                        // on-failure event params
                        var failureHandlerEventParams = new WorkflowEventParams(eventParams.EntityId, onFailureEvent, false, null, null, new Dictionary<string, object>
                        {
                            { FailedTransitionResult, violationsToForward },
                            { FailedTransitionEntityId, context.WfEntity.EntityId }
                        }, null);

                        // Queued, not awaited. Because this code already runs inside the entity's
                        // task, the new event is chained after it.
                        HandleEvent(new WorkflowEvent
                        {
                            Params = failureHandlerEventParams
                        });
                    }

                    return dataResult;
                }

                // The transition sets WorkflowFinished. A finished entity is deleted instead of
                // saved, so its state fields are never updated.
                if (wfEntity.WorkflowFinished)
                {
                    // workflow finished => remove entity
                    var deleteResult = _wfEntityRepository.DeleteObject(wfEntity.EntityId);
                    if (deleteResult.HasViolations)
                    {
                        dataResult.MergeViolations(deleteResult);
                        return dataResult;
                    }

                    // Kill all running timeouts.
                    _timeoutManager.KillTimeouts(wfEntity.EntityId);
                }
                else
                {
                    // ...update state
                    wfEntity.PreviousState = wfEntity.ActualState;
                    wfEntity.ActualState = context.NextStateId;
                    wfEntity.LastEvent = eventParams.EventId;

                    var saveResult = _wfEntityRepository.SaveObject(wfEntity.EntityId, wfEntity);
                    if (saveResult.HasViolations)
                    {
                        dataResult.MergeViolations(saveResult);
                        return dataResult;
                    }
                }

                _logger.Debug(String.Format("Event ID={0}: {1} - successfully processed", workflowEvent.Params.EventId, workflowEvent));

                // A finished entity was not updated, so its fields still show the old state. The
                // log values are therefore taken from the context and the event instead. An
                // unfinished entity already holds the new values.
                var resultPreviousState = wfEntity.WorkflowFinished ? wfEntity.ActualState : wfEntity.PreviousState;
                var resultActualState = wfEntity.WorkflowFinished ? context.NextStateId : wfEntity.ActualState;
                var resultEventId = wfEntity.WorkflowFinished ? eventParams.EventId : wfEntity.LastEvent;
                // logger
                _logger.Debug("WorkflowId: " + workflowId + " | Previous State: " + resultPreviousState + " | Transition Event: " + resultEventId + " | Actual State: " + resultActualState);

                if (wfEntity.WorkflowFinished)
                {
                    // logger
                    _logger.Debug("Workflow ID=" + wfEntity.WorkflowId + ", EntityId:" + wfEntity.EntityId + " finished.");
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown during workflow metadata initialization -> might be raised only if WorkflowManager is configured improperly.
                dataResult.AddViolation(e);
                return dataResult;
            }

            return dataResult;
        }

        /// <summary>
        ///     Validates workflow event prior to processing
        /// </summary>
        /// <param name="workflowEvent"></param>
        /// <returns>Result containing violations detected.</returns>
        private IResult ValidateWorkflowEvent(WorkflowEvent workflowEvent)
        {
            var result = new Result();

            if (workflowEvent.Params == null)
            {
                result.AddViolation("WorkflowEventParams cannot be null");
                return result;
            }

            // Both ID checks run so that all problems are reported together. A null Params returns
            // early because every later check reads it.
            if (string.IsNullOrWhiteSpace(workflowEvent.Params.EntityId))
            {
                result.AddViolation("EntityId cannot be null or whitespace");
            }

            if (string.IsNullOrWhiteSpace(workflowEvent.Params.EventId))
            {
                result.AddViolation("EventId cannot be null or whitespace");
            }

            // InitWorkflowId and InitState are required only when starting a flow. For loaded
            // entities they come from storage.
            if (workflowEvent.Params.StartNewFlow)
            {
                if (string.IsNullOrWhiteSpace(workflowEvent.Params.InitWorkflowId))
                {
                    result.AddViolation("WorkflowId has to be specified to initiate new workflow");
                }

                if (string.IsNullOrWhiteSpace(workflowEvent.Params.InitState))
                {
                    result.AddViolation("Initial WF state has to be specified to initiate new workflow");
                }
            }

            return result;
        }

        /// <summary>
        ///     Validates whether proxy can be registered.
        /// </summary>
        /// <param name="proxy"></param>
        /// <returns></returns>
        private IResult ValidateWorkflowManagerProxy(IWorkflowManagerProxy proxy)
        {
            var result = new Result();

            if (proxy == null)
            {
                result.AddViolation("Proxy not provided");
                return result;
            }

            if (String.IsNullOrWhiteSpace(proxy.WorkflowManagerId))
            {
                result.AddViolation("Proxy WorkflowManagerId is empty");
                return result;
            }

            // A proxy with the same WorkflowManagerId is removed here, so registering again
            // replaces the old proxy. Validation therefore changes the list before Add. The list
            // is a plain List with no locking.
            if (_workflowManagerProxies.Any(registeredProxy => registeredProxy.WorkflowManagerId == proxy.WorkflowManagerId))
            {
                _workflowManagerProxies.Remove(
                    _workflowManagerProxies.First(registeredProxy => registeredProxy.WorkflowManagerId == proxy.WorkflowManagerId)
                    );
            }

            return result;
        }
    }
}
