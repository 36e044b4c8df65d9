using System.Collections.Generic;

namespace BrineLia.Workflow.WorkflowManager
{
	/// <summary>
	/// Represents authorized workflow event 
	/// </summary>
	public abstract class AuthorizedWorkflowEvent : WorkflowEvent
	{
		#region Properties

		/// <summary>
		/// Identities and roles of whoever raised the event.
		/// </summary>
		public IList<WorkflowEventOriginator> Originators { get; set; }

		#endregion

		/// <summary>
		/// Intializes a new instance of the <see cref="AuthorizedWorkflowEvent"/> class.
		/// </summary>
		protected AuthorizedWorkflowEvent() { }
	}
}
