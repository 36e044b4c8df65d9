using BrineLia.Auth;
using System;
using System.Collections.Generic;

namespace BrineLia.Workflow
{
	
	[Serializable]
	public class WfEntity
	{
		#region Properties

		/// <summary>
		/// Read-only alias of EntityId.
		/// </summary>
		public string Id
		{
			get
			{
				return this.EntityId;
			}
		}

		public string EntityId { get; set; }

		/// <summary>
		/// Identificator of the workflow
		/// </summary>
		public string WorkflowId { get; set; }

		/// <summary>
		/// State of the workflow 
		/// </summary>
		public string ActualState { get; set; }

		/// <summary>
		/// Previous state of the workflow
		/// </summary>
		public string PreviousState { get; set; }

		/// <summary>
		/// "Last" executed event which has changed ActualState 
		/// </summary>
		public string LastEvent { get; set; }

		public bool WorkflowFinished { get; set; }

		/// <summary>
		/// The private setter and the constructor keep this collection non-null, but callers can
		/// still change its contents.
		/// </summary>
		public IDictionary<string, object> EntityAttributes { get; private set; }

		public string WorkflowManagerId { get; set; }

		public string OnFailureEvent { get; set; }
		
		public IList<AuthorizationRule> AuthorizationRules { get; private set; }

		#endregion

		/// <summary>
		/// Collections start empty, never null, so callers can add to them without checking first.
		/// </summary>
		public WfEntity()
		{
			EntityAttributes = new Dictionary<string, object>();
			AuthorizationRules = new List<AuthorizationRule>();
		}

	}
}
