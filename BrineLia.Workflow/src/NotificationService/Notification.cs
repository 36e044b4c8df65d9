/*
 * Holds a named notification with optional workflow, manager and entity identifiers, tags and a
 * data dictionary, and renders them as a multi-line text summary in which each unset field shows
 * as n/a.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrineLia.Workflow.NotificationService
{
    public class Notification
    {
        public Notification(string name)
        {
            this.Name = name;
        }

        public string WorkflowManagerId { get; set; }

        public string WorkflowId { get; set; }

        public string EntityId { get; set; }

        /// <summary>
        /// Set only by the constructor, so a notification's name stays fixed once it is created.
        /// </summary>
        public string Name { get; private set; }

        public IDictionary<string, object> Data { get; set; }

        public string[] Tags { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("Name: {0}", this.Name));
            sb.AppendLine(string.Format("WorkflowId: {0}", this.WorkflowId ?? "n/a"));
            sb.AppendLine(string.Format("WorkflowManagerId: {0}", this.WorkflowManagerId ?? "n/a"));
            sb.AppendLine(string.Format("EntityId: {0}", this.EntityId ?? "n/a"));
            // Tags {"a","b"} print as "Tags: a; b", and an empty array prints nothing after the
            // colon.
            sb.AppendLine(string.Format("Tags: {0}", this.Tags != null ? string.Join("; ", this.Tags) : "n/a"));
            sb.AppendLine(string.Format("Data: {0}", this.Data != null ? this.Data.ToString() : "n/a"));
            return sb.ToString();
        }
    }
}
