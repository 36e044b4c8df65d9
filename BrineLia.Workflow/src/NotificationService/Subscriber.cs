/*
 * Common state of every subscriber: an optional filter and the context dictionary handed back to
 * it on each delivery.
 */
using BrineLia.Workflow.NotificationService;
using System.Collections.Generic;

namespace BrineLia.Workflow.NotificationService
{
    public abstract class Subscriber
    {
        public SubscribeFilter Filter { get; set; }

        public IDictionary<string, object> HandleNotificationCallbackContext { get; set; }
    }
}
