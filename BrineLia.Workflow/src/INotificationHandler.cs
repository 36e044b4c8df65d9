using System.Collections.Generic;
using BrineLia.Workflow.NotificationService;

namespace BrineLia.Workflow
{
    public interface INotificationHandler
    {
        /// <summary>
        /// It is expected that implementing notification handlers have their configuration set after construction but before execution.
        /// </summary>
        Dictionary<string, string> Config { get; set; }

        /// <summary>
        /// The context may be null; it carries whatever callback context was given when
        /// subscribing.
        /// </summary>
        void HandleNotification(Notification notification, IDictionary<string, object> context = null);
    }
}
