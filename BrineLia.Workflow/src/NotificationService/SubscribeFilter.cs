/*
 * Holds the fields that Publish compares with each notification and formats them as a multi-line
 * block that both Subscribe overloads append to their debug log.
 */
using System.Linq;
using System.Text;

namespace BrineLia.Workflow.NotificationService
{
    /// <summary>
    /// Criteria for Publish; null fields mean "any".
    /// </summary>
    public class SubscribeFilter
    {
        public string NotificationName { get; set; }
        public string WorkflowId { get; set; }
        public string WorkflowManagerId { get; set; }
        public string RecipientUserId { get; set; }
        public string EntityId { get; set; }

        /// <summary>
        /// Publish treats null or empty Tags as matching any notification; otherwise at least one
        /// tag must be shared with it.
        /// </summary>
        public string[] Tags { get; set; }

        /// <summary>
        /// Static so a null filter can still be formatted for logging.
        /// </summary>
        public static string ToString(SubscribeFilter filter)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Filter:");

            // A null filter prints a single marker line instead of throwing.
            if (filter == null)
            {
                sb.AppendLine("No filter");                
            }
            else
            {
                // Unset fields print as n/a, which is the wildcard meaning Publish gives them.
                sb.AppendLine(string.Format("NotificationName: {0}", filter.NotificationName ?? "n/a"));
                sb.AppendLine(string.Format("WorkflowId: {0}", filter.WorkflowId ?? "n/a"));
                sb.AppendLine(string.Format("WorkflowManagerId: {0}", filter.WorkflowManagerId ?? "n/a"));
                sb.AppendLine(string.Format("RecipientUserId: {0}", filter.RecipientUserId ?? "n/a"));
                sb.AppendLine(string.Format("EntityId: {0}", filter.EntityId ?? "n/a"));
                // An empty Tags array prints as an empty value.
                sb.AppendLine(string.Format("Tags: {0}",
                    filter.Tags != null
                        ? string.Join("; ", filter.Tags)
                        : "n/a"));
            }

            // Every line ends with a newline.
            return sb.ToString();
        }
    }
}
