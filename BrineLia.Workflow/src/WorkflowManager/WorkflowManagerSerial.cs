/*
 * Runs workflow events against stored WfEntity objects, one transition per event. Events for this
 * manager (no id, or its own id) go into a shared queue that a single background thread works
 * through in order. Events for other ids are forwarded to registered proxies, and HandleEventSync
 * instead runs an event on the caller's thread. Both paths claim the entity in a map from entity
 * id to thread id, so one entity is never processed by two threads at once, and the AutoResetEvent
 * wakes the loop for new events and freed entities. Processing loads or creates the entity, checks
 * authorization, and runs the chains built by the transition factory. It then saves the new state,
 * or deletes a finished entity and kills its timeouts, and raises an on-failure event when the
 * chains fail.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BrineLia.Auth;
using BrineLia.Common.Extensions;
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
	public class WorkflowManagerSerial : IWorkflowManager
	{
		/// <summary>
		/// Parameter keys written into on-failure events: the failed result and the id of the
		/// entity that failed.
		/// </summary>
		private const string FailedTransitionResult = "FailedTransitionResult";
		private const string FailedTransitionEntityId = "FailedTransitionEntityId";
		/// <summary>
		/// Used when the entity has no OnFailureEvent of its own. When this is also null or empty,
		/// no failure event is raised.
		/// </summary>
		private readonly string _defaultOnFailureEvent;
		private readonly ILog _logger;
		/// <summary>
		/// Set on each enqueue and each time HandleEventSync releases an entity. One Set releases
		/// one wait, or is kept until the next wait if no thread is waiting.
		/// </summary>
		private readonly AutoResetEvent _newEventToHandle;
		private readonly ITransitionFactory _transitionFactory;
		private readonly IObjectPersistenceService<WfEntity> _wfEntityRepository;
		private readonly ChainEngineMetadataConfiguration _workflowConfiguration;
		/// <summary>
		/// Shared by the loop thread and the callers of HandleEvent. Every access in this class
		/// locks the list itself, and the WorkflowEventsQueue property hands out this same object.
		/// </summary>
		private readonly IList<WorkflowEvent> _workflowEventsQueue;
		private readonly string _workflowManagerId;
		/// <summary>
		/// Holds at most one proxy per WorkflowManagerId, because validation removes an existing
		/// one before RegisterWorkflowManagerProxy adds the new one.
		/// </summary>
		private readonly IList<IWorkflowManagerProxy> _workflowManagerProxies;
		private readonly IWfManagerExternalDataProvider _externalDataProvider;
		private readonly ITimeoutManager _timeoutManager;
		/// <summary>
		/// Maps an entity id to the managed thread id of the thread processing it. A key being
		/// present means the entity is claimed.
		/// </summary>
		private readonly ConcurrentDictionary<string, int> _entitiesBeingProcessed;

		public WorkflowManagerSerial(string workflowManagerId, IObjectPersistenceService<WfEntity> wfEntityRepository,
			ITransitionFactory transitionFactory,
			ChainEngineMetadataConfiguration workflowConfiguration, IWfManagerExternalDataProvider externalDataProvider,
			ITimeoutManager timeoutManager, string defaultOnFailureEvent = null)
		{
			_logger = LogManager.GetLogger(GetType());
			_logger.Debug("Initiating workflow manager. WorkflowManagerId=" + workflowManagerId +
				". DefaultOnFailureEvent=" + defaultOnFailureEvent);
			_defaultOnFailureEvent = defaultOnFailureEvent;
			_entitiesBeingProcessed = new ConcurrentDictionary<string, int>();
			_workflowManagerId = workflowManagerId;
			_wfEntityRepository = wfEntityRepository;
			_transitionFactory = transitionFactory;
			_workflowConfiguration = workflowConfiguration;
			_externalDataProvider = externalDataProvider;
			_timeoutManager = timeoutManager;
			_workflowManagerProxies = new List<IWorkflowManagerProxy>();
			_workflowEventsQueue = new List<WorkflowEvent>();
			_newEventToHandle = new AutoResetEvent(false);
			// This single thread handles every queued local event. It is a background thread, so
			// it does not keep the process alive, and its loop never exits.
			var eventHandlingThread = new Thread(EventHandlingLoop) { IsBackground = true };
			// SetApartmentState has to be called before Start, or it throws.
			eventHandlingThread.SetApartmentState(ApartmentState.STA);
			eventHandlingThread.Start();
			_logger.Debug("Workflow manager initiated. WorkflowManagerId=" + workflowManagerId);
		}

		public string WorkflowManagerId
		{
			get { return _workflowManagerId; }
		}

		public IList<WorkflowEvent> WorkflowEventsQueue
		{
			get { return _workflowEventsQueue; }
		}

		public ChainEngineMetadataConfiguration WorkflowConfiguration
		{
			get { return _workflowConfiguration; }
		}

		public IObjectPersistenceService<WfEntity> WfEntityRepository
		{
			get { return _wfEntityRepository; }
		}

		public string DefaultOnFailureEvent
		{
			get { return _defaultOnFailureEvent; }
		}

		#region IChainEngine Members

		/// <summary>
		/// For a local event this returns once the event is queued, so processing violations reach
		/// only the callback and never this result.
		/// </summary>
		public IResult HandleEvent(WorkflowEventParams eventParams, string workflowManagerId,
			Action<IDataResult<IDictionary<string, object>>> eventProcessedCallback = null,
			WorkflowEvent onEventFailureTransition = null)
		{
			var result = new Result();
			var workflowEvent = new WorkflowEvent
			{
				Params = eventParams,
				WorkflowManagerId = workflowManagerId,
				Callback = eventProcessedCallback,
				OnFailureTransition = onEventFailureTransition,
			};
			IResult resultHandlingEvent = HandleEvent(workflowEvent);
			result.MergeViolations(resultHandlingEvent);
			return result;
		}

		public IResult HandleEvent(WorkflowEvent workflowEvent)
		{
			var result = new Result();
			IResult validationResult = ValidateWorkflowEvent(workflowEvent);
			if (validationResult.HasViolations)
			{
				result.MergeViolations(validationResult);
				return result;
			}

			// The timeout manager passes null, so timeout events always land in the local queue.
			if (string.IsNullOrEmpty(workflowEvent.WorkflowManagerId) ||
				workflowEvent.WorkflowManagerId == _workflowManagerId)
			{
				_logger.Debug(string.Format("Workflow event inserted to local event queue: {0}", workflowEvent));
				lock (_workflowEventsQueue)
				{
					_workflowEventsQueue.Add(workflowEvent);
				}
				// Set comes after the add, so a woken loop always finds the event.
				_newEventToHandle.Set();
			}
			else
			{
				// If no proxy has this exact id, the event is dropped and a violation is returned.
				IWorkflowManagerProxy workflowManagerProxy =
					_workflowManagerProxies.FirstOrDefault(p => p.WorkflowManagerId == workflowEvent.WorkflowManagerId);
				if (workflowManagerProxy == null)
				{
					result.AddViolation("Workflow manager proxy for WorkflowManagerId=" + workflowEvent.WorkflowManagerId +
						" cannot be found");
					return result;
				}

				try
				{
					_logger.Debug(string.Format(
						"Workflow event is being sent to remote workflow manager for further processing: {0}",
						workflowEvent));
					// Violations from the proxy and any exception it throws both become violations
					// of this result.
					IResult workflowManagerProxyResult = workflowManagerProxy.HandleEvent(workflowEvent);
					if (workflowManagerProxyResult.HasViolations)
					{
						result.MergeViolations(workflowManagerProxyResult);
						return result;
					}
				}
				catch (Exception appException)
				{
					string message = "Error processing remote HandleEvent on workflowManager with ID=" +
						workflowEvent.WorkflowManagerId;
					_logger.Error(message);
					result.AddViolation(message);
					result.AddViolation(appException);
					return result;
				}
			}

			return result;
		}

		/// <summary>
		/// Runs the event at once on the caller's thread and returns the chain output. The callback
		/// and the OnFailureTransition are not used here, though the entity's own on-failure event
		/// can still be raised during processing.
		/// </summary>
		public IDataResult<IDictionary<string, object>> HandleEventSync(WorkflowEvent workflowEvent)
		{
			var result = new DataResult<IDictionary<string, object>>();
			IResult validationResult = ValidateWorkflowEvent(workflowEvent);
			if (validationResult.HasViolations)
			{
				result.MergeViolations(validationResult);
				return result;
			}

			if (!string.IsNullOrEmpty(workflowEvent.WorkflowManagerId) &&
				workflowEvent.WorkflowManagerId != _workflowManagerId)
			{
				result.AddViolation(string.Format("HandleEventSync couldn't process event addressed to non-local workflow manager: {0}",
					workflowEvent));
				return result;
			}

			if (workflowEvent.HasCallback)
				_logger.Warn(string.Format("Callback of the following workflow event will be ignored: {0}", workflowEvent ));

			var thisThreadId = Thread.CurrentThread.ManagedThreadId;
			// GetOrAdd claims the entity in one atomic step. If another thread holds it, its id
			// comes back and the call fails at once instead of waiting, as the loop does.
			int otherThreadId = _entitiesBeingProcessed.GetOrAdd(workflowEvent.Params.EntityId, thisThreadId);
			if (otherThreadId != thisThreadId)
			{
				result.AddViolation(string.Format("Workflow event cannot be processed synchronously because it is currently being processed by another thread (ID={0}): {1}", otherThreadId, workflowEvent));
				return result;
			}

			// ProcessWorkflowEvent turns exceptions from its main body into violations, so the
			// claim below is still released.
			IDataResult<IDictionary<string, object>> processingResult = ProcessWorkflowEvent(workflowEvent);

			if (!_entitiesBeingProcessed.TryRemove(workflowEvent.Params.EntityId, out otherThreadId))
			{
				string message = string.Format("The removal of the following workflow event from the entitiesBeingProcessed dictionary failed: {0}", workflowEvent);
				_logger.Fatal(message);
				throw new Exception(message);
			}
			// Wakes the handling loop in case it waits for this entity.
			_newEventToHandle.Set();

			return processingResult;
		}

		/// <summary>
		/// An invalid proxy adds violations and registers nothing. A proxy with an id that is
		/// already registered replaces the old one.
		/// </summary>
		public IResult RegisterWorkflowManagerProxy(IWorkflowManagerProxy proxy)
		{
			var result = new Result();
			IResult validationResult = ValidateWorkflowManagerProxy(proxy);
			if (validationResult.HasViolations)
			{
				result.MergeViolations(validationResult);
				return result;
			}

			_logger.Debug("Registering workflow manager proxy with WorkflowManagerId=" + proxy.WorkflowManagerId);
			_workflowManagerProxies.Add(proxy);
			return result;
		}

		public IDataResult<bool> WorkflowManagerProxyExists(IWorkflowManagerProxy proxy)
		{
			var result = new DataResult<bool> { Data = false };
			// Proxies match by WorkflowManagerId only, not by instance.
			if (_workflowManagerProxies.Any(registeredProxy => registeredProxy.WorkflowManagerId == proxy.WorkflowManagerId))
			{
				result.Data = true;
			}
			return result;
		}

		#endregion IChainEngine Members

		private void EventHandlingLoop()
		{
			while (true)
			{
				// Do not loop AutoReset event because it is going to be signaled (Set()) during handling this event.
				WorkflowEvent workflowEvent;
				// Every access to the queue takes its lock, since callers on other threads add to it.
				lock (_workflowEventsQueue)
				{
					// The event is only peeked here. It stays at the head of the queue while it is
					// processed and is removed in the finally block, or null comes back when the
					// queue is empty.
					workflowEvent = _workflowEventsQueue.FirstOrDefault();
				}
				try
				{
					if (workflowEvent != null)
					{
						var thisThreadId = Thread.CurrentThread.ManagedThreadId;
						// If another thread, such as a HandleEventSync caller, owns the entity, the
						// loop waits until that caller releases it (and signals), then processes
						// the event, which stays at the head of the queue meanwhile.
						int otherThreadId;
						while ((otherThreadId = _entitiesBeingProcessed.GetOrAdd(workflowEvent.Params.EntityId, thisThreadId)) != thisThreadId)
						{
							_logger.Warn(string.Format("Workflow event cannot be processed by an actual thread (ID={0}) because it is locked by another thread (ID={1}): {2}", thisThreadId, otherThreadId, workflowEvent));
							// This wait may use up a Set made for a newly queued event. That event
							// is not lost, because the loop waits only when it finds the queue
							// empty.
							_newEventToHandle.WaitOne();
						}

						IDataResult<IDictionary<string, object>> result = ProcessWorkflowEvent(workflowEvent);
						if (workflowEvent.HasCallback)
						{
							// The callback runs on this thread and gets the result even when it
							// has violations. A slow callback delays every queued event.
							workflowEvent.Callback.Invoke(result);
						}
						if (result.HasViolations)
						{
							_logger.Error(string.Format("An error occured during processing of event: {0}", workflowEvent));
							if (workflowEvent.HasOnFailureTransition)
							{
								_logger.Debug(string.Format("On-failure transition detected. Queueing on-failure transition: {0}", workflowEvent.OnFailureTransition));
								if (workflowEvent.OnFailureTransition.Params.Parameters == null)
								{
									workflowEvent.OnFailureTransition.Params.Parameters = new Dictionary<string, object>();
								}
								// A FailedTransitionResult already in the parameters is replaced
								// by this result.
								workflowEvent.OnFailureTransition.Params.Parameters[FailedTransitionResult] = result;
								// The transition goes back through HandleEvent, so it is
								// validated, and it runs behind the events already queued, or on
								// another manager if its WorkflowManagerId says so.
								HandleEvent(workflowEvent.OnFailureTransition);
							}
						}

						if (!_entitiesBeingProcessed.TryRemove(workflowEvent.Params.EntityId, out otherThreadId))
						{
							string message = string.Format("The removal of the following workflow event from the entitiesBeingProcessed dictionary failed: {0}", workflowEvent);
							_logger.Fatal(message);
							throw new Exception(message);
						}
					}
				}
				catch (Exception appException)
				{
					// Exceptions are logged and swallowed so the loop keeps going. Since the event
					// is still removed in the finally block, a failed event is not retried.
					_logger.Error(appException.ToStringDebug());
				}
				finally
				{
					lock (_workflowEventsQueue)
					{
						// When the queue was empty, workflowEvent is null and Remove finds nothing
						// to remove.
						_workflowEventsQueue.Remove(workflowEvent);
					}
				}
				// The loop blocks only when the queue is empty. A Set made while an event was
				// being processed is kept by the AutoResetEvent, so the next WaitOne returns
				// at once and the newly queued item is not missed. The wait is outside the
				// finally block, where a thread cannot be aborted (AppDomain unload hangs).
				bool queueEmpty;
				lock (_workflowEventsQueue)
				{
					queueEmpty = !_workflowEventsQueue.Any();
				}
				if (queueEmpty)
					_newEventToHandle.WaitOne();
			}
		}

		/// <summary>
		/// Returns the chain's OutputValues in Data on success. Data is left unset when there are
		/// violations.
		/// </summary>
		private IDataResult<IDictionary<string, object>> ProcessWorkflowEvent(WorkflowEvent workflowEvent)
		{
			WorkflowEventParams eventParams = workflowEvent.Params;
			_logger.Debug(string.Format("Processing workflow event: {0}", workflowEvent));
			_logger.Debug(ProcessMonitoringHelper.GetCurrentProcessMemoryStats().ToStringDebugConcise());
			var result = new DataResult<IDictionary<string, object>>();
			try
			{
				WfEntity wfEntity;
				// Saving by EntityId overwrites any stored entity with the same id, so a new flow
				// restarts that entity at InitState.
				if (eventParams.StartNewFlow)
				{
					// An authorized event may replace a stored entity, and its access rules, only
					// when those rules grant it the event.
					WfEntity replacedEntity = workflowEvent is AuthorizedWorkflowEvent ? _wfEntityRepository.LoadObject(eventParams.EntityId).Data : null;
					if (replacedEntity != null && !new AuthorizationProvider(replacedEntity.AuthorizationRules).IsAccessGranted(
							((AuthorizedWorkflowEvent)workflowEvent).Originators.Select(o => o.Identity).ToList(), eventParams.EventId, eventParams.EntityId))
					{
						result.AddViolation("Unauthorized access.");
						return result;
					}

					// AuthorizationRules, PreviousState and LastEvent are not set on a new entity
					// here.
					wfEntity = new WfEntity
					{
						EntityId = eventParams.EntityId,
						ActualState = eventParams.InitState,
						WorkflowId = eventParams.InitWorkflowId,
						WorkflowManagerId = WorkflowManagerId,
						OnFailureEvent = eventParams.OnFailureEvent,
					};

					IResult saveWfEntityResult = _wfEntityRepository.SaveObject(wfEntity.EntityId, wfEntity);
					if (saveWfEntityResult.HasViolations)
					{
						result.MergeViolations(saveWfEntityResult);
						return result;
					}
				}
				else
				{
					IDataResult<WfEntity> loadWfEntityResult = _wfEntityRepository.LoadObject(eventParams.EntityId);
					if (loadWfEntityResult.HasViolations)
					{
						result.MergeViolations(loadWfEntityResult);
						return result;
					}
					wfEntity = loadWfEntityResult.Data;

					// Only AuthorizedWorkflowEvent is checked against the entity's rules. Plain
					// events skip authorization, and a new flow is checked only when it replaces a
					// stored entity (above).
					var authorizedEvent = workflowEvent as AuthorizedWorkflowEvent;
					if (authorizedEvent != null)
					{
						bool authorized = new AuthorizationProvider(wfEntity.AuthorizationRules).IsAccessGranted(
							authorizedEvent.Originators.Select(o => o.Identity).ToList(), eventParams.EventId,
							eventParams.EntityId);
						if (!authorized)
						{
							result.AddViolation("Unauthorized access.");
							return result;
						}
					}
				}

				// The transition is picked by the entity's workflow id, the event id and the
				// entity's current state.
				TransitionDefinition metadata = _workflowConfiguration.GetMetadataForParams(wfEntity.WorkflowId,
					eventParams.EventId, wfEntity.ActualState);
				// EventParams falls back to an empty dictionary, so the chains never see null.
				var context = new Context(_transitionFactory.CreateFromDefinition(metadata))
				{
					WfEntity = wfEntity,
					EventParams = eventParams.Parameters ?? new Dictionary<string, object>(),
					ExternalAttributes = _externalDataProvider.ExternalData,
				};
				string workflowId = context.WorkflowId;
				try
				{
					// Chain violations and exceptions both lead to the failure branch, where
					// nothing is saved. A new flow's entity was already saved at InitState above,
					// though.
					IResult chainResult = context.Process();
					if (chainResult.HasViolations)
					{
						result.MergeViolations(chainResult);
					}
					else
					{
						result.Data = context.OutputValues;
					}
				}
				catch (Exception appException)
				{
					result.AddViolation(appException);
				}

				if (result.HasViolations)
				{
					result.ShowViolations();
					string onFailureEvent = !String.IsNullOrEmpty(wfEntity.OnFailureEvent)
						? wfEntity.OnFailureEvent
						: _defaultOnFailureEvent;

					// An on-failure event that already carries a failed result is not queued again
					// when it fails itself; one raised without it (as by the pad) gets it once.
					bool failedWithResult = eventParams.EventId == onFailureEvent && eventParams.Parameters != null &&
						eventParams.Parameters.ContainsKey(FailedTransitionResult);
					// For example, with OnFailureEvent "Fail": a "Fail" event with no
					// FailedTransitionResult that fails queues one more "Fail" carrying the key,
					// and if that one fails too, nothing further is queued.
					if (!String.IsNullOrEmpty(onFailureEvent) && !failedWithResult)
					{
						// The violations are forwarded as JSON objects. The loop's
						// OnFailureTransition path stores the result object itself instead.
						var violationsToForward = result.Violations.Select(v => v.ToJsonObject()).ToList<object>();
						var newEventParams = new WorkflowEventParams(eventParams.EntityId, onFailureEvent, parameters:
							new Dictionary<string, object>
							{
								{FailedTransitionResult, violationsToForward},
								{FailedTransitionEntityId, context.WfEntity.EntityId}
							});

						// This goes to the local queue with the same entity id. When called from
						// the loop, it runs only after the current event has released the entity.
						HandleEvent(new WorkflowEvent { Params = newEventParams });
					}

					return result;
				}

				string previousState, transitionEvent, actualState;
				// A finished entity is deleted instead of updated. The log then shows NextStateId,
				// because the stored state is never moved forward.
				if (wfEntity.WorkflowFinished)
				{
					IResult deleteWfEntityResult = _wfEntityRepository.DeleteObject(wfEntity.EntityId);
					if (deleteWfEntityResult.HasViolations)
					{
						result.MergeViolations(deleteWfEntityResult);
						return result;
					}
					// Timeouts are killed only after a successful delete. If the delete fails,
					// both the entity and its timeouts stay in place.
					_timeoutManager.KillTimeouts(wfEntity.EntityId);
					previousState = wfEntity.ActualState;
					actualState = context.NextStateId;
					transitionEvent = eventParams.EventId;
				}
				else
				{
					// PreviousState must copy ActualState before ActualState is overwritten.
					wfEntity.PreviousState = wfEntity.ActualState;
					wfEntity.ActualState = context.NextStateId;
					wfEntity.LastEvent = eventParams.EventId;
					IResult saveWfEntityResult = _wfEntityRepository.SaveObject(wfEntity.EntityId, wfEntity);
					if (saveWfEntityResult.HasViolations)
					{
						result.MergeViolations(saveWfEntityResult);
						return result;
					}
					previousState = wfEntity.PreviousState;
					actualState = wfEntity.ActualState;
					transitionEvent = wfEntity.LastEvent;
				}

				_logger.Debug(string.Format("Event ID={0}: {1} - successfully processed", workflowEvent.Params.EventId, workflowEvent));
				_logger.Debug("WorkflowId: " + workflowId + 
				 " | Previous State: " + previousState + " | Transition Event: " + transitionEvent + 
				 " | Actual State: " + actualState);

				if (wfEntity.WorkflowFinished)
					_logger.Debug("Workflow ID:" + wfEntity.WorkflowId + ", EntityId:" + wfEntity.EntityId + " finished.");
			}
			catch (Exception appException)
			{
				// Exceptions from loading, saving or deleting end here or in the early returns,
				// and unlike chain failures they raise no on-failure event.
				result.AddViolation(appException);
				return result;
			}
			return result;
		}

		/// <summary>
		/// Stops at null Params. Otherwise it collects every problem, so a blank EntityId and a
		/// blank EventId give two violations, and a new flow also needs InitWorkflowId and
		/// InitState.
		/// </summary>
		private IResult ValidateWorkflowEvent(WorkflowEvent workflowEvent)
		{
			var result = new Result();
			if (workflowEvent.Params == null)
			{
				result.AddViolation("WorkflowEventParams cannot be null");
				return result;
			}

			if (string.IsNullOrWhiteSpace(workflowEvent.Params.EntityId))
				result.AddViolation("EntityId cannot be null or whitespace");

			if (string.IsNullOrWhiteSpace(workflowEvent.Params.EventId))
				result.AddViolation("EventId cannot be null or whitespace");

			if (workflowEvent.Params.StartNewFlow)
			{
				if (string.IsNullOrWhiteSpace(workflowEvent.Params.InitWorkflowId))
					result.AddViolation("WorkflowId has to be specified to initiate new workflow");

				if (string.IsNullOrWhiteSpace(workflowEvent.Params.InitState))
					result.AddViolation("Initial WF state has to be specified to initiate new workflow");
			}

			return result;
		}

		/// <summary>
		/// A null proxy or one with a blank id is rejected. Only the first registered proxy with
		/// the same id is removed.
		/// </summary>
		private IResult ValidateWorkflowManagerProxy(IWorkflowManagerProxy proxy)
		{
			var result = new Result();
			if (proxy == null)
			{
				result.AddViolation("Proxy not provided");
				return result;
			}
			if (string.IsNullOrWhiteSpace(proxy.WorkflowManagerId))
			{
				result.AddViolation("Proxy WorkflowManagerId is empty");
				return result;
			}
			//remove existing proxy with same ID
			if (_workflowManagerProxies.Any(registeredProxy => registeredProxy.WorkflowManagerId == proxy.WorkflowManagerId))
			{
				_workflowManagerProxies.Remove(_workflowManagerProxies.First(registeredProxy => registeredProxy.WorkflowManagerId == proxy.WorkflowManagerId));
			}
			return result;
		}
	}
}
