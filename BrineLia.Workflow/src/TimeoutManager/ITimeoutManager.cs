using System;
using System.Collections.Generic;

namespace BrineLia.Workflow.TimeoutManager
{
    /// <summary>
    /// Schedules events to fire against an entity at a later time.
    /// </summary>
    public interface ITimeoutManager
    {
        /// <summary>
        /// Not thread safe, currently. Based on the assumption that timeouts are registered on IChains, which are executed one at a time,
        /// but this assumption may change!
        /// </summary>
        /// <param name="eventId">The event fired when a timeout elapses</param>
        /// <param name="timeoutEnd">Event should fire at this specified date</param>
        /// <param name="timeoutId">Should uniquly describe the timeout (at least per entity)</param>
        /// <param name="entityId">The entity its process chain will process the timeout event</param>
        /// <param name="eventParams"></param>
        void RegisterTimeout(string eventId, DateTime timeoutEnd, string timeoutId, string entityId, IDictionary<string, object> eventParams = null);
        /// <summary>
        /// Cancels one timeout, found by the entity and timeout id given at registration.
        /// </summary>
        void KillTimeout(string entityId, string timeoutId);
        /// <summary>
        /// Cancels every timeout registered for the entity.
        /// </summary>
        void KillTimeouts(string entityId);
    };
}
