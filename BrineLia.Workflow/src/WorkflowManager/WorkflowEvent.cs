using System;
using BrineLia.Common.Extensions;
using BrineLia.Common.ExtendedResult;
using System.Text;
using System.Collections.Generic;

namespace BrineLia.Workflow.WorkflowManager
{
    /// <summary>
    /// Represents WfEvent message, which run workflow transition
    /// </summary>
    [Serializable]
    public class WorkflowEvent
    {
		/// <summary>
		/// The net identifier of the WorkflowManager
		/// </summary>
		public virtual string WorkflowManagerId { get; set; }

		/// <summary>
		/// Input parameters of the event - the source of it depends on the way of concrete event creation
		/// </summary>
		public virtual WorkflowEventParams Params { get; set; }

		/// <summary>
		/// Receives the result of the event. HasCallback is true only when this is set.
		/// </summary>
		public virtual Action<IDataResult<IDictionary<string, object>>> Callback { get; set; }

		/// <summary>
		/// Event that is triggered on transaction failure
		/// </summary>
		public virtual WorkflowEvent OnFailureTransition { get; set; }

		public bool HasCallback
		{
			get { return Callback != null; }
		}

		public bool HasOnFailureTransition
		{
			get { return OnFailureTransition != null; }
		}

		public override string ToString()
        {
			var sb = new StringBuilder();
			sb.Append("WorkflowManagerId:" + (WorkflowManagerId ?? "n/a") + ", ");
			// Params must be set, or this throws a NullReferenceException.
			sb.Append("EventId:" + Params.EventId + ", ");
			sb.Append("EntityId:" + Params.EntityId + ", ");
			sb.Append(string.Format("HasCallback:{0}, ", HasCallback));
			// The fields that start a new flow are written only when StartNewFlow is true.
			if (Params.StartNewFlow)
			{
				sb.Append(string.Format("StartNewFlow:{0}, ", Params.StartNewFlow));
				sb.Append("InitWorkflowId:" + Params.InitWorkflowId + ", ");
				sb.Append("InitState:" + Params.InitState + ", ");
				sb.Append("OnFailureEvent:" + Params.OnFailureEvent + ", ");
			}
			if (Params.Parameters != null)
			{
				// With dumping off, the parameter dump is capped by the 1000 argument. With
				// dumping on, null passes no cap.
				if (Common.Helper.DumpHelper.DumpingEnabled)
				{
					sb.Append("Event parameters: " + Params.Parameters.DictionaryToString(0, null) + ", ");
				}
				else
				{
					sb.Append("Event parameters: " + Params.Parameters.DictionaryToString(0, 1000) + ", ");
				}
			}
			sb.Append(string.Format("HasOnFailureTransition:{0}, ", HasOnFailureTransition));
			if (HasOnFailureTransition)
			{
				// Formats the fallback event in full, which also includes its own fallback, so a
				// chain of them all ends up in one string.
				sb.Append(string.Format("OnFailureTransition:{0}, ", OnFailureTransition));
			}
			return sb.ToString();
        }
    }
}
