/*
 * Subscriber whose notifications go to an INotificationHandler instance.
 */
using BrineLia.Workflow.NotificationService;

namespace BrineLia.Workflow.NotificationService
{
    public class HandlerSubscriber : Subscriber
    {
        public INotificationHandler NotificationHandler { get; set; }
    }
}
