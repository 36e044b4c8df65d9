/*
 * Builds a runtime Transition from a TransitionDefinition and resolves every processor type from
 * the Autofac container. Each processor gets its configured parameters as a string dictionary. The
 * exit and transition chains are built at once on each call. The entry chain is put off: a
 * delegate, given the state that was reached, builds a fresh EntryChain with new processors each
 * time it runs.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac;
using BrineLia.Workflow.Chains;
using BrineLia.Workflow.Metadata;

namespace BrineLia.Workflow.TransitionFactory
{
	public class AutoFacTransitionFactory : ITransitionFactory
	{
		private readonly IComponentContext container;

		public AutoFacTransitionFactory(IComponentContext container)
		{
			this.container = container;
		}

		public ITransition CreateFromDefinition(TransitionDefinition definition)
		{
			return new Transition
			{
				DefaultNextStateId = definition.TransitionMetadata.DefaultEndState, ExitChain = GetExitChainInstance(definition), 
				TransitionChain = GetTransitionChainInstance(definition), EntryChainDelegate = GetEntryChainDelegate(definition),
				WorkflowId = definition.WorkflowId, EventId = definition.TransitionMetadata.EventId
			};
		}

		private EntryChainByState GetEntryChainDelegate(TransitionDefinition definition)
		{
			// The delegate captures the definition. It returns null when there are no entry chains
			// or none for the given state.
			return state =>
			{
				if (definition.PossibleEntryChains == null)
					return null;
				EntryChainMetadata entryChainMetadata =
					definition.PossibleEntryChains.FirstOrDefault(c => c.StateId == state);
				if (entryChainMetadata == null)
					return null;

				IList<IProcessor> processorList = CreateProcessorInstances(entryChainMetadata.Processors);

				return new EntryChain(definition.WorkflowId, state, definition.TransitionMetadata.EventId, processorList);
			};
		}

		private IChain GetTransitionChainInstance(TransitionDefinition definition)
		{
			if (definition.TransitionChain == null)
				return null;
			IList<IProcessor> processorList = CreateProcessorInstances(definition.TransitionChain.Processors);
			// The transition chain is tied to the start state and the event. The exit chain below
			// is tied to the start state only.
			return new TransitionChain(definition.WorkflowId, definition.TransitionMetadata.StartState, definition.TransitionMetadata.EventId, processorList);
		}

		private IChain GetExitChainInstance(TransitionDefinition definition)
		{
			if (definition.ExitChain == null)
				return null;
			IList<IProcessor> processorList = CreateProcessorInstances(definition.ExitChain.Processors);

			return new ExitChain(definition.WorkflowId, definition.TransitionMetadata.StartState, processorList);
		}

		private IList<IProcessor> CreateProcessorInstances(
			IEnumerable<ProcessorMetadata> processorMetadataList)
		{
			return processorMetadataList.Select(processorMetadata =>
			{
				// Whether a new or a shared instance comes back depends on how the type is
				// registered in the container.
				var processor = container.Resolve(processorMetadata.ProcessorType) as IProcessor;

				var configs = new Dictionary<string, string>();
				foreach (var param in processorMetadata.Params)
				{
					// Dictionary.Add throws ArgumentException on a repeated name, so each
					// parameter name may appear only once per processor.
					configs.Add(param.Item1, param.Item2);
				}
				processor.Config = configs;
				return processor;
			}).ToList();
		}
	}
}
