using System.Collections.Generic;

namespace BrineLia.Workflow.NotificationService
{
    /// <summary>
    /// Delegate form of INotificationHandler.HandleNotification, so a plain method can subscribe.
    /// </summary>
    public delegate void HandleNotification(Notification notification, IDictionary<string, object> context = null);

    /// <summary>
    /// Sends published notifications to subscribers that pass their filter.
    /// </summary>
    public interface INotificationService
    {
        /// <summary>
        /// A null filter is optional. The callback context is handed back to the handler on each
        /// notification.
        /// </summary>
        void Subscribe(INotificationHandler notificationHandler, SubscribeFilter filter = null, IDictionary<string, object> callbackContext = null);

        /// <summary>
        /// Same as Subscribe(INotificationHandler notificationHandler, SubscribeFilter filter = null), but subscribing via a delegate
        /// </summary>
        /// <param name="notificationHandler"></param>
        /// <param name="filter"></param>
        void Subscribe(HandleNotification notificationHandler, SubscribeFilter filter = null, IDictionary<string, object> callbackContext = null);

        /// <summary>
        /// Trigger all relevant handlers - synchronized
        /// </summary>
        /// <param name="notification"></param>
        void Publish(Notification notification);
    }
}
