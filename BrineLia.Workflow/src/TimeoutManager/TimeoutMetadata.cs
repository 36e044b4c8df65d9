/*
 * Serializable record of a scheduled timeout: when it ends, which event to raise for which entity,
 * and the event parameters. Id is computed on each read as the entity id, an underscore and the
 * timeout id, so "order7" and "t1" give "order7_t1". The static ConstructId builds the same key
 * without an instance.
 */
using System;
using System.Collections.Generic;

namespace BrineLia.Workflow.TimeoutManager
{
    [Serializable]
    public class TimeoutMetadata
    {
        public string Id {
            get { return ConstructId(); }
        }

        public string EntityId { get; set; }

        public DateTime EndTime { get; set; }

        public string EventId { get; set; }

        public IDictionary<string, object> EventParams { get; set; }

        public string TimeoutId { get; set; }

        public static string ConstructId(string entityId, string timeoutId)
        {
            return string.Format("{0}_{1}", entityId, timeoutId);
        }

        private string ConstructId()
        {
            return ConstructId(EntityId, TimeoutId);
        }
    }
}
