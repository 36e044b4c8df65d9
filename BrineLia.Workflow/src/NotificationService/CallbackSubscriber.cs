/*
 * Subscriber whose notifications go to a HandleNotification delegate.
 */
using BrineLia.Workflow.NotificationService;

namespace BrineLia.Workflow.NotificationService
{
    public class CallbackSubscriber : Subscriber
    {
        public HandleNotification HandleNotificationCallback { get; set; }
    }
}
