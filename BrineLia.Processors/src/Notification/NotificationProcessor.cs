/*
 * Publishes a named notification through the injected notification service when the workflow
 * passes this processor in the configured direction. ProcessDown and ProcessUp each check
 * Direction and then call ProcessInternal. ProcessInternal builds a Notification from the
 * context's workflow entity, adds the optional tags and attaches the NotifyData config value. The
 * four config properties must be populated before either process method runs.
 */
using System.Collections.Generic;
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;
using BrineLia.Workflow.NotificationService;

namespace BrineLia.Processors.Notification
{
    public class NotificationProcessor : DranoTiaConfigurableProcessor
    {
        private readonly INotificationService _notificationService;

        public NotificationProcessor(INotificationService notificationService)
        {
            _notificationService = notificationService;
        }


        /// <summary>
        /// Blank means the notification fires on the way down. Only the exact text "up" makes it
        /// fire on the way up.
        /// </summary>
        [ConfigAttribute("Direction", false)]
        public string Direction
        {
            get;
            set;
        }

        /// <summary>
        /// Required, and used as the notification's name.
        /// </summary>
        [ConfigAttribute("Name", true)]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Semicolon-separated list. For example, "urgent;mail" becomes the two tags "urgent" and
        /// "mail".
        /// </summary>
        [ConfigAttribute("Tags", false)]
        public string Tags
        {
            get;
            set;
        }

        /// <summary>
        /// Passed through unchanged into the notification's Data under the key "NotifyData", even
        /// when null.
        /// </summary>
        [ConfigAttribute("NotifyData", false)]
        public object NotifyData
        {
            get;
            set;
        }


        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            // Null, empty, whitespace or exactly "down" fire here. Any other text, such as "Down"
            // or "both", fires in neither direction, because ProcessUp accepts only "up".
            if (string.IsNullOrWhiteSpace(Direction) || Direction == "down")
            {
                var internalResult = ProcessInternal(context);
                if (internalResult.HasViolations)
                {
                    result.AddViolation(internalResult.GetViolations());
                    return result;
                }
            }


            return result;
        }


        protected override IResult ProcessUp(Context context)
        {
            var result = new Result();

            // The comparison is case-sensitive, so "Up" does not match.
            if (Direction == "up")
            {
                var internalResult = ProcessInternal(context);
                if (internalResult.HasViolations)
                {
                    result.AddViolation(internalResult.GetViolations());
                    return result;
                }
            }

            return result;
        }

        private IResult ProcessInternal(Context context)
        {
            var result = new Result();

            // The entity id and workflow manager id come from context.WfEntity, so that entity
            // must be set.
            var notification = new global::BrineLia.Workflow.NotificationService.Notification(Name)
                               {
                                   EntityId = context.WfEntity.EntityId,
                                   WorkflowId = context.WorkflowId,
                                   WorkflowManagerId = context.WfEntity.WorkflowManagerId,
                                   Data = new Dictionary<string, object>()
                               };

            if (!string.IsNullOrWhiteSpace(Tags))
            {
                // Without tags, notification.Tags is left as the Notification constructor sets it.
                notification.Tags = Tags.Split(';');
            }
            
            notification.Data.Add("NotifyData", NotifyData);

            // The notification is published synchronously within this processing step, and nothing
            // it returns is inspected.
            _notificationService.Publish(notification);

            return result;
        }
    }
}
