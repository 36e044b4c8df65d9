/*
 * A settable holder for everything a Context copies at construction: the exit and transition
 * chains, the entry-chain lookup, event data and identifiers.
 */
using System.Collections.Generic;
using BrineLia.Workflow.Chains;

namespace BrineLia.Workflow
{
	public class Transition : ITransition
	{
		public IChain ExitChain { get; set; }

		public IChain TransitionChain { get; set; }

		public EntryChainByState EntryChainDelegate { get; set; }

		public Dictionary<string, object> EventParams { get; set; }

		public Dictionary<string, object> ContextAttributes { get; set; }

		public string DefaultNextStateId { get; set; }

		public string WorkflowId { get; set; }

		public string EventId { get; set; }
		
	}
}
