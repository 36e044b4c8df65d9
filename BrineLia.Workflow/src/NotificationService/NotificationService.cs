/*
 * In-memory publish/subscribe hub for workflow notifications. The constructor first registers
 * global subscriptions from metadata, resolving their handler types from the container. After
 * that, Subscribe adds either a handler object or a delegate, each with an optional filter and a
 * context dictionary that is handed back on every delivery. Publish selects the subscribers whose
 * filter matches the notification and calls them one after another on the caller's thread. All
 * calls share one subscriber list, and nothing here removes a subscriber.
 */
using Autofac;
using BrineLia.Workflow.Metadata;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrineLia.Workflow.NotificationService
{
    public class NotificationService : INotificationService
    {
        private readonly ILog _logger;
        private readonly IList<Subscriber> _subscribers;
        private readonly IComponentContext _iocContainer;

        /// <summary>
        /// The container must already be able to resolve every global handler type when this runs;
        /// any failure during registration escapes the constructor.
        /// </summary>
        public NotificationService(IComponentContext container, IEnumerable<GlobalSubscriptionMetadata> globalSubscriptions)
        {
            _subscribers = new List<Subscriber>();
            _logger = LogManager.GetLogger(GetType());
            _iocContainer = container;
            RegisterGlobalSubscriptions(globalSubscriptions);
        }

        private void RegisterGlobalSubscriptions(IEnumerable<GlobalSubscriptionMetadata> globalSubscriptions)
        {
            _logger.Debug("Registering global subscriptions...");

            // Null and empty input both leave the subscriber list unchanged.
            if (globalSubscriptions == null || !globalSubscriptions.Any())
            {
                _logger.Debug("No global subscriptions to register");
                return;
            }

            foreach (var subscription in globalSubscriptions)
            {
                var filter = new SubscribeFilter()
                {
                    NotificationName = subscription.NotificationName,
                    WorkflowId = subscription.WorkflowId,
                    WorkflowManagerId = subscription.WorkflowManagerId
                };

                foreach (var notificationHandler in subscription.NotificationHandlers)
                {
                    // Resolve throws when the type is not registered. The null check below catches
                    // a resolved object that is not an INotificationHandler.
                    var instance = _iocContainer.Resolve(notificationHandler.NotificationHandlerType) as INotificationHandler;
                    if (instance == null)
                    {
                        var message = string.Format("Global notification handler of type {0} not found", notificationHandler.NotificationHandlerType);
                        _logger.Error(message);
                        throw new Exception(message);
                    }

                    // Each resolved instance gets a fresh Config, replacing any it had.
                    // Dictionary.Add throws on a repeated key, so duplicate parameter names in
                    // metadata make registration fail.
                    instance.Config = new Dictionary<string, string>();
                    foreach (var param in notificationHandler.Params)
                    {
                        instance.Config.Add(param.Item1, param.Item2);
                    }

                    // All handlers of one subscription share the same filter object, and each
                    // becomes its own subscriber.
                    Subscribe(instance, filter);
                }
            }

            _logger.Debug("Global subscriptions registered.");
        }

        /// <summary>
        /// A null handler is logged and ignored rather than thrown. A null filter makes the
        /// subscriber receive every notification. The context is stored as given and passed back on
        /// each delivery.
        /// </summary>
        public void Subscribe(INotificationHandler notificationHandler, SubscribeFilter filter = null, IDictionary<string, object> callbackContext = null)
        {
            if (notificationHandler == null)
            {
                _logger.Error("No notification handler instance provided for Subscribe");
                return;
            }

            var dbgMessageBuilder = new StringBuilder();
            dbgMessageBuilder.AppendLine("Registering new subscriber...");
            dbgMessageBuilder.AppendLine(string.Format("Subscriber notification handler: {0}", notificationHandler));
            dbgMessageBuilder.AppendLine(SubscribeFilter.ToString(filter));
            _logger.Debug(dbgMessageBuilder.ToString());

            var subscriber = new HandlerSubscriber()
            {
                NotificationHandler = notificationHandler,
                Filter = filter,
                HandleNotificationCallbackContext = callbackContext
            };
            _subscribers.Add(subscriber);
        }

        /// <summary>
        /// Works like the handler overload, but stores the delegate in a CallbackSubscriber. The
        /// debug log shows the delegate's Target, which is null for a static method.
        /// </summary>
        public void Subscribe(HandleNotification notificationHandler, SubscribeFilter filter = null, IDictionary<string, object> callbackContext = null)
        {
            if (notificationHandler == null)
            {
                _logger.Error("No notification handler provided for Subscribe");
                return;
            }

            var dbgMessageBuilder = new StringBuilder();
            dbgMessageBuilder.AppendLine("Registering new subscriber...");            
            dbgMessageBuilder.AppendLine(string.Format("Subscriber callback target: {0}", notificationHandler.Target));
            dbgMessageBuilder.AppendLine(SubscribeFilter.ToString(filter));
            _logger.Debug(dbgMessageBuilder.ToString());

            var subscriber = new CallbackSubscriber()
            {
                HandleNotificationCallback = notificationHandler,
                Filter = filter,
                HandleNotificationCallbackContext = callbackContext
            };
            _subscribers.Add(subscriber);
        }

        /// <summary>
        /// A null notification is logged and ignored.
        /// </summary>
        public void Publish(Notification notification)
        {
            if (notification == null)
            {
                _logger.Error("No Notification object passed to Publish method");
                return;
            }

            var dbgMsgBuilder = new StringBuilder();
            dbgMsgBuilder.AppendLine("Publishing notification...");
            dbgMsgBuilder.AppendLine("Notification:");
            dbgMsgBuilder.AppendLine(notification.ToString());

            // Subscribers without a filter match everything. For the others, each filter field
            // that is null matches any value, and each field that is set must equal the
            // notification's value exactly. Example: a filter with NotificationName "Approved" and
            // every other field null matches any Approved notification from any workflow.
            var noFilterRecipients = _subscribers.Where(s => s.Filter == null);
            var specializedFilterRecipients =
                _subscribers.Where(s => s.Filter != null)
                            .Where(s => s.Filter.NotificationName == null || 
                                        s.Filter.NotificationName == notification.Name)
                            .Where(s => s.Filter.WorkflowId == null || 
                                        s.Filter.WorkflowId == notification.WorkflowId)
                            .Where(s => s.Filter.WorkflowManagerId == null || 
                                        s.Filter.WorkflowManagerId == notification.WorkflowManagerId)
                            .Where(s => s.Filter.EntityId == null ||
                                        s.Filter.EntityId == notification.EntityId)
                            .Where(s =>
                                {
                                    // Null or empty filter tags match any notification; otherwise
                                    // at least one tag must be shared, so an untagged notification
                                    // does not match.
                                    if (s.Filter.Tags == null)
                                    {
                                        return true;
                                    }

                                    return !s.Filter.Tags.Any() ||
                                           (notification.Tags != null && s.Filter.Tags.Intersect(notification.Tags).Any());
                                });                            

            // The two sets never overlap, so Union only fixes the order: unfiltered subscribers
            // first, then filtered ones, each in registration order. ToList runs the deferred
            // queries once, before any handler is called.
            var recipients = noFilterRecipients.Union(specializedFilterRecipients).ToList();
            dbgMsgBuilder.AppendLine(string.Format("{0} matching recipients found", recipients.Count));
            _logger.Debug(dbgMsgBuilder.ToString()); 

            // Delivery is synchronous. An exception from a handler leaves Publish, and the
            // remaining recipients are not called.
            foreach (var recipient in recipients)
            {
                if (recipient is CallbackSubscriber)
                {
                    var callbackSubscriber = recipient as CallbackSubscriber;
                    callbackSubscriber.HandleNotificationCallback.Invoke(
                        notification, callbackSubscriber.HandleNotificationCallbackContext);
                }
                if (recipient is HandlerSubscriber)
                {
                    var handlerSubscriber = recipient as HandlerSubscriber;
                    handlerSubscriber.NotificationHandler.HandleNotification(
                        notification, handlerSubscriber.HandleNotificationCallbackContext);
                }
            }
        }
    }
}
