/*
 * Runs one workflow transition as three processor chains in turn (exit, transition, then entry),
 * with a phase value deciding which properties may be set at each point. The constructor copies
 * the chains and event data from an ITransition during the Construct phase, and Process starts the
 * exit chain. Each NextInChain call runs one processor, which moves on only by calling NextInChain
 * or SkipRestOfChain on this context. Running past a chain's end starts the next chain, so the
 * chains nest inside one another's calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrineLia.Common.ExtendedResult;
using BrineLia.Workflow.Chains;
using BrineLia.Workflow.Enums;

namespace BrineLia.Workflow
{
	public class Context
	{
		#region set and get methods

		public WfEntity WfEntity { get; set; }

		/// <summary>
		/// Every guarded setter compares against this phase, so a value must be assigned while its
		/// matching phase is still active.
		/// </summary>
		private ContextState ContextState { get; set;}

		private ChainResult _exitChainResult;
		
		private ChainResult ExitChainResult
		{
			get
			{
				return _exitChainResult;
			}
			set
			{
				if (ContextState != ContextState.ExitDown)
					throw new InvalidOperationException("The exit chain result can be changed only during " +
					                                    "EXIT_DOWN phase");
				this._exitChainResult = value;
			}
		}

		private ChainResult _entryChainResult;
		
		private ChainResult EntryChainResult
		{
			get
			{
				return _entryChainResult;
			}
			set
			{
				if (ContextState != ContextState.EntryDown)
					throw new InvalidOperationException("The entry chain result can be changed only during " +
					                                    "ENTRY_DOWN phase");
				this._entryChainResult = value;
			}
		}

		private IList<IProcessor> _exitChain;

		private IList<IProcessor> ExitChain
		{
			get
			{
				return _exitChain;
			}
			set
			{
				if(ContextState != ContextState.Construct)
					throw new InvalidOperationException("The exit chain can be changed only during CONSTRUCTIONG " +
					                                    "phase");
				_exitChain = value;
			}
		}

		private IList<IProcessor> _transitionChain;
		
		private IList<IProcessor> TransitionChain
		{
			get
			{
				return _transitionChain;
			}
			set
			{
				if(ContextState != ContextState.Construct)
					throw new InvalidOperationException("The transition chain can be changed only during " +
					                                    "CONSTRUCTION phase");
				_transitionChain = value;
			}
		}

		/// <summary>
		/// Called once, when the transition chain ends, with NextStateId as it stands then, so
		/// transition processors can change which entry chain runs.
		/// </summary>
		private readonly EntryChainByState _entryChainByStateDelegate;
		
		private List<IProcessor> _entryChain;

		private List<IProcessor> EntryChain
		{
			get
			{
				return _entryChain;
			}
			set
			{
				if (ContextState != ContextState.TransDown)
					throw new InvalidOperationException("The entry chain can be changed only during TRANSITION_DOWN " +
					                                    "phase");
				_entryChain = value;
			}
		}

		private string _currentStateId;

		public string CurrentStateId
		{
			get
			{
				return _currentStateId;
			}
			set
			{
				if (ContextState != ContextState.Construct)
					throw new InvalidOperationException("The current state can be changed only during" +
					                                    " CONSTRUCTING phase");
				_currentStateId = value;
			}
		}
		
		private string _nextStateId;

		public string NextStateId
		{
			get
			{
				return _nextStateId;
			}
			set
			{
				// Construct is allowed so the constructor can apply the default target, and
				// TransDown so transition processors can change the target before the entry chain
				// is looked up.
				if (ContextState != ContextState.TransDown && ContextState != ContextState.Construct)
					throw new InvalidOperationException("The next state value can be changed only during" +
					                                    " TRANSITION_DOWN phase");
				_nextStateId = value;
			}
		}

		private string _eventId;

		public string EventId
		{
			get
			{
				return _eventId;
			}
			set
			{
				if(ContextState != ContextState.Construct)
					throw new InvalidOperationException("The event id can be changed only during" +
					                                    " CONSTRUCTING phase");
				_eventId = value;
			}
		}

		public string WorkflowId
		{
			get
			{
				return workflowId;
			}
		}

		private IDictionary<string, object> _eventParams;

		public IDictionary<string, object> EventParams
		{
			get
			{
				return _eventParams;
			}
			set
			{
				if(ContextState != ContextState.Construct)
					throw new InvalidOperationException("The event params can be changed only during" +
					                                    " CONSTRUCTING phase");
				_eventParams = value;
			}
		}

		private IDictionary<string, object> _externalAttributes;

		public IDictionary<string, object> ExternalAttributes
		{
			get
			{
				return _externalAttributes;
			}
			set
			{
				if (ContextState != ContextState.Construct)
					throw new InvalidOperationException("The event params can be changed only " +
					                                    "during CONSTRUCTING phase");
				_externalAttributes = value;
			}
		}

		private Dictionary<string, object> _contextAttributes;

		public Dictionary<string, object> ContextAttributes
		{
			get
			{
				return _contextAttributes;
			}
			set
			{
				if(ContextState != ContextState.Construct)
					throw new InvalidOperationException("The context attributes can be changed only during" +
					                                    " CONSTRUCTING phase");
				_contextAttributes = value;
			}
		}

		private Dictionary<string, object> _outputValues;

		public Dictionary<string, object> OutputValues
		{
			get
			{
				return _outputValues;
			}
		}

		#endregion

		#region actual chain

		/// <summary>
		/// SkipRestOfChain finds the current phase by comparing this reference with ExitChain,
		/// TransitionChain and EntryChain.
		/// </summary>
		private IList<IProcessor> currentChain;
		
		#endregion

		/// <summary>
		/// Reset to -1 whenever a chain starts, so that the first NextInChain call lands on index
		/// 0.
		/// </summary>
		private int processorIndex;

		private readonly string workflowId;
		
		#region constructors

		/// <summary>
		/// A missing exit or transition chain becomes an empty list, so Process passes straight
		/// through it. Event parameters are copied into a new dictionary, not shared with the
		/// transition.
		/// </summary>
		public Context(ITransition transition)
		{

			ContextState = ContextState.Construct;

			_exitChain = transition.ExitChain != null ?
				transition.ExitChain.Processors :
				new List<IProcessor>();

			_transitionChain = transition.TransitionChain != null ?
				transition.TransitionChain.Processors :
				new List<IProcessor>();
			
			_entryChainByStateDelegate = transition.EntryChainDelegate;

			ExternalAttributes = new Dictionary<string, object>();
			if (_externalAttributes != null)
			{
				foreach (var key in _externalAttributes.Keys)
				{
					ExternalAttributes.Add(key, _externalAttributes[key]);
				}
			}

			_eventParams = new Dictionary<string, object>();
			if (transition.EventParams != null)
			{
				foreach (var key in transition.EventParams.Keys)
				{
					EventParams.Add(key, transition.EventParams[key]);
				}
			}

			ContextAttributes = new Dictionary<string, object>();
			if (_contextAttributes != null)
			{
				foreach (var key in _contextAttributes.Keys)
				{
					ContextAttributes.Add(key, _contextAttributes[key]);
				}
			}

			_outputValues = new Dictionary<string, object>();

			// The setter accepts this only because the phase is still Construct.
			NextStateId = transition.DefaultNextStateId;

			workflowId = transition.WorkflowId;
			
			_eventId = transition.EventId;
		}

		#endregion

		#region methods

		/// <summary>
		/// Returns the violations raised anywhere in the nested chain calls. The phase reaches
		/// Finished only when there are none; otherwise it stays at the phase where the failure
		/// happened.
		/// </summary>
		public IResult Process()
		{

			Result result = new Result();

			currentChain = ExitChain;

			processorIndex = -1;

			ContextState = ContextState.ExitDown;

			IResult processResult = NextInChain();
			
			if (processResult.HasViolations)
			{
				result.MergeViolations(processResult);
				return result;
			}
			
			ContextState = ContextState.Finished;
			
			return result;
		}

		/// <summary>
		/// Runs one processor, and that processor decides whether the rest runs. Example with two
		/// exit processors: the index goes from -1 to 0 and runs the first; its NextInChain call
		/// moves to index 1 and runs the second; that processor's call makes the index 2, equal to
		/// Count, so SkipRestOfChain starts the transition chain.
		/// </summary>
		public IResult NextInChain()
		{
			Result result = new Result();
			
			processorIndex++;
			
			
			if (processorIndex >= currentChain.Count)
			{
				
				IResult skipResult = SkipRestOfChain();
				
				if (skipResult.HasViolations)
				{
					result.MergeViolations(skipResult);
					return result;
				}
			}
			else
			{
				
				IResult processorResult = currentChain[processorIndex].Process(this);
				
				if (processorResult.HasViolations)
				{
					result.MergeViolations(processorResult);
					return result;
				}
			}

			return result;

		}

		/// <summary>
		/// A processor may call this to skip its remaining peers. When the nested chain returns,
		/// the phase becomes ExitUp or TransUp, so processors still on the call stack see it as
		/// their calls unwind.
		/// </summary>
		public IResult SkipRestOfChain()
		{
			Result result = new Result();
			
			if (currentChain == ExitChain)
			{
				// A Reject result ends the run here: the transition and entry chains are skipped
				// and no violation is reported.
				if (ExitChainResult == ChainResult.Reject)
					return result;
				
				//change the chain
				currentChain = TransitionChain;

				processorIndex = -1;

				ContextState = ContextState.TransDown;
				
				IResult processResult = NextInChain();

				if (processResult.HasViolations)
				{
					result.MergeViolations(processResult);
					return result;
				}

				ContextState = ContextState.ExitUp;

			}
			else if (currentChain == TransitionChain)
			{
				// With no delegate, or a null chain from it, the entry chain is empty, but the
				// phase still moves through EntryDown.
				if (_entryChainByStateDelegate == null)
				{
					// This is assigned while the phase is still TransDown, because the EntryChain
					// setter accepts only that phase.
					EntryChain = new List<IProcessor>();
				}
				else
				{
					var entryChain = _entryChainByStateDelegate(NextStateId);

					EntryChain = entryChain == null ? new List<IProcessor>() : entryChain.Processors.ToList();

				}

				currentChain = EntryChain;
				
				processorIndex = -1;
				
				ContextState = ContextState.EntryDown;
				
				IResult processResult = NextInChain();

				if (processResult.HasViolations)
				{
					result.MergeViolations(processResult);
					return result;
				}

				ContextState = ContextState.TransUp;
			}
			else if (currentChain == EntryChain)
			{
				ContextState = ContextState.EntryUp;
			}

			return result;
		}

		#endregion
	}
}
