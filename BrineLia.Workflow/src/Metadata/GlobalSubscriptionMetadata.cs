/*
 * Describes a subscription that NotificationService registers when it is built. The notification
 * name, workflow id and workflow manager id become the filter, and each handler entry becomes one
 * subscriber.
 */
using System.Collections.Generic;

namespace BrineLia.Workflow.Metadata
{
    public class GlobalSubscriptionMetadata
    {
        public GlobalSubscriptionMetadata(string notificationName, string workflowId, string workflowManagerId,  string[] tags, IList<NotificationHandlerMetadata> notificationHandlers)
        {
            NotificationName = notificationName;
            WorkflowId = workflowId;
            WorkflowManagerId = workflowManagerId;
            Tags = tags;
            NotificationHandlers = notificationHandlers;
        }

        public string NotificationName { get; private set; }
        public string WorkflowId { get; private set; }
        public string WorkflowManagerId { get; private set; }
        public string[] Tags { get; set; }

        /// <summary>
        /// Enumerated during registration, so it must be non-null by then.
        /// </summary>
        public IList<NotificationHandlerMetadata> NotificationHandlers { get; set; }
    }
}
