/*
 * Carries one event's input: the target entity and event, and whether a new flow starts and with
 * which workflow and initial state. It also holds the failure event and any free-form parameters.
 */
using System;
using System.Collections.Generic;

namespace BrineLia.Workflow.WorkflowManager
{
	[Serializable]
	public class WorkflowEventParams
	{
		#region Properties

		public string EntityId { get; private set; }

		public string EventId { get; private set; }

		public bool StartNewFlow { get; private set; }

		public string InitWorkflowId { get; private set; }

		public string InitState { get; private set; }

		public string OnFailureEvent { get; private set; }

		public IDictionary<string, object> Parameters { get; set; }

		#endregion

		/// <summary>
		/// Only entityId and eventId are required, and the rest default to false or null. After
		/// construction, only Parameters can change, because every other setter is private.
		/// </summary>
		public WorkflowEventParams(string entityId, string eventId, 
								   bool startNewFlow = false, string initWorkflowId = null, 
								   string initState = null, IDictionary<string, object> parameters = null,
								   string onFailureEvent = null)
		{
			this.EntityId = entityId;
			this.EventId = eventId;
			this.StartNewFlow = startNewFlow;
			this.InitWorkflowId = initWorkflowId;
			this.InitState = initState;
			this.Parameters = parameters;
			this.OnFailureEvent = onFailureEvent;
		}
	}
}
