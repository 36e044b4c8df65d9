/*
 * Keeps pending timeouts in memory and in a persistence store, and turns each one that has expired
 * into a workflow event. The constructor reloads the stored timeouts and starts a one-shot timer.
 * RegisterTimeout and the KillTimeout overloads keep the concurrent dictionary and the store in
 * step. On each tick, every entry whose EndTime has passed is removed from both places. Its event
 * then goes to WorkflowManager.HandleEvent with a null manager id, so that property must be set
 * before the first timeout expires.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BrineLia.Common.ExtendedResult;
using BrineLia.Storage;
using BrineLia.Workflow.WorkflowManager;
using log4net;

namespace BrineLia.Workflow.TimeoutManager
{
	public class TimeoutManager : ITimeoutManager
	{
		/// <summary>
		/// Poll period in milliseconds. Because AutoReset is off, the next tick comes 1000 ms after
		/// the previous handler finishes, so a timeout fires up to about a second late, plus the
		/// time the handler takes.
		/// </summary>
		private const uint TimerTickPeriod = 1000;
		private readonly ILog logger;

		public TimeoutManager(IObjectPersistenceService<TimeoutMetadata> objectPersistenceService)
		{
			logger = LogManager.GetLogger(GetType());
			_objectPersistenceService = objectPersistenceService;
			// Data may be null, which starts an empty queue. ToDictionary throws ArgumentException
			// if two loaded items share an Id.
			IList<TimeoutMetadata> loadedTimeouts = _objectPersistenceService.LoadAll().Data;
			timeoutQueue = loadedTimeouts != null
				? new ConcurrentDictionary<string, TimeoutMetadata>(
					loadedTimeouts.ToDictionary(t => t.Id, t => t))
				: new ConcurrentDictionary<string, TimeoutMetadata>();
			_timer = new System.Timers.Timer();

			_timer.Elapsed += TimerElapsed;
			// One-shot timer: TimerElapsed restarts it when it is done, so two ticks never run at
			// the same time.
			_timer.AutoReset = false;
			_timer.Interval = TimerTickPeriod;
			_timer.Start();
		}

		#region ITimeoutManager Members

		public void RegisterTimeout(string eventId, DateTime endTime, string timeoutId, string entityId,
			IDictionary<string, object> eventParams = null)
		{
			var newTimeoutItem = new TimeoutMetadata
			{
				TimeoutId = timeoutId,
				EndTime = endTime,
				EventId = eventId,
				EntityId = entityId,
				EventParams = eventParams,
			};
			// An item with an Id already in the queue is replaced, so registering it again moves
			// its end time rather than adding a second timeout.
			timeoutQueue.AddOrUpdate(newTimeoutItem.Id, newTimeoutItem, (key, oldValue) => newTimeoutItem);
			// The stored copy is what the constructor loads after a restart.
			_objectPersistenceService.SaveObject(newTimeoutItem.Id, newTimeoutItem);
		}

		public void KillTimeout(string entityId, string timeoutId)
		{
			KillTimeout(TimeoutMetadata.ConstructId(entityId, timeoutId));
		}

		public void KillTimeouts(string entityId)
		{
			// The matches are copied to a list before KillTimeout removes them from the
			// dictionary.
			foreach (var item in timeoutQueue.Where(t => t.Value.EntityId == entityId).ToList())
			{
				KillTimeout(item.Key);
			}
		}

		#endregion ITimeoutManager Members

		#region ITimeoutManager Properties

		public IWorkflowManager WorkflowManager {get; set;}

		#endregion ITimeoutManager Properties

		#region Private Members

		private void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				// DateTime.Compare looks only at ticks and ignores Kind, so EndTime has to be
				// given in local time to line up with DateTime.Now.
				DateTime now = DateTime.Now;
				// Only entries strictly earlier than now fire. ToList takes a snapshot, so
				// ProcessTimeout can remove entries while the list is walked.
				timeoutQueue.Where(t => DateTime.Compare(t.Value.EndTime, now) < 0).Select(t => t.Value).ToList()
					.ForEach(t =>
					{
						ProcessTimeout(t.EntityId, t.EventId, t.TimeoutId, t.EventParams);
					});
			}
			finally
			{
				// Restarted even when ProcessTimeout throws, so polling goes on; the timeouts left
				// after the failing one fire at the next tick.
				_timer.Start();
			}
		}

		private void ProcessTimeout(string entityId, string eventId, string timeoutId, IDictionary<string,object> eventParams )
		{
			// The entry is removed before the event is sent, so a later tick cannot fire it again
			// even if HandleEvent throws.
			KillTimeout(entityId, timeoutId);
			WorkflowManager.HandleEvent(new WorkflowEventParams(entityId, eventId, parameters: eventParams), null);
		}

		private void KillTimeout(string id)
		{
			TimeoutMetadata timeoutMetadataToRemove;
			// An id that is already gone, because it fired or was killed, only logs an error and
			// leaves the store alone.
			if (!timeoutQueue.TryRemove(id, out timeoutMetadataToRemove))
			{
				logger.Error(string.Format("Problem removing timeout with Id={0}", id));
				return;
			}
			_objectPersistenceService.DeleteObject(timeoutMetadataToRemove.Id);
		}

		#endregion Private Members

		#region Private properties

		private readonly IObjectPersistenceService<TimeoutMetadata> _objectPersistenceService;

		private readonly ConcurrentDictionary<string, TimeoutMetadata> timeoutQueue;
		private readonly System.Timers.Timer _timer;

		#endregion Private properties
	}
}
