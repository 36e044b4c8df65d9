/*
 * Turns XML configuration documents into a ChainEngineMetadataConfiguration holding workflows,
 * entry/exit/transition chains, the processors those chains use, and global notification
 * subscriptions. Each document goes to a fresh XmlChainEngineMetadataConfigurationParser, which
 * first checks that every processor and notification-handler class resolves, then hands sections
 * to ProcessorsXmlParser, WorkflowDefinitionXmlParser and SubscriptionsXmlParser. Workflows are
 * parsed before chains because a transition chain with stateId "*" is expanded using the parsed
 * workflow's states. The multi-document Build overloads parse each document on its own and
 * concatenate the results, keeping one processor entry per processor type.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Linq;
using System.Collections.Generic;
using BrineLia.Workflow.Metadata;

namespace BrineLia.Workflow.Builders
{
    public class XmlChainEngineMetadataConfigurationBuilder : IChainEngineMetadataConfigurationBuilder
    {
        /// <summary>
        /// Set only by the one-argument constructor; the parameterless Build() loads from it.
        /// </summary>
        private readonly string filePath;

        public XmlChainEngineMetadataConfigurationBuilder()
        {

        }

        public XmlChainEngineMetadataConfigurationBuilder(string configurationFilePath)
        {
            filePath = configurationFilePath;
        }

        /// <summary>
        /// Loads the file given to the constructor and parses it as one configuration document.
        /// </summary>
        public ChainEngineMetadataConfiguration Build()
        {
            var configurationMetadataParser = new XmlChainEngineMetadataConfigurationParser(XDocument.Load(filePath));

            return configurationMetadataParser.Parse();
        }

        public ChainEngineMetadataConfiguration Build(string configurationFilePath)
        {
            var configurationMetadataParser = new XmlChainEngineMetadataConfigurationParser(XDocument.Load(configurationFilePath));

            return configurationMetadataParser.Parse();
        }

        /// <summary>
        /// Parses an already loaded document; the other single-document overloads reach the same
        /// parser after XDocument.Load.
        /// </summary>
        public ChainEngineMetadataConfiguration Build(XDocument xDocument)
        {
            var configurationMetadataParser = new XmlChainEngineMetadataConfigurationParser(xDocument);

            return configurationMetadataParser.Parse();
        }

        /// <summary>
        /// Parses every document fully into the list first, so each document is validated and
        /// parsed once; the merged sequences below are deferred LINQ queries over that finished
        /// list.
        /// </summary>
        public ChainEngineMetadataConfiguration Build(IEnumerable<XDocument> xDocuments)
        {
            var configurations = new List<ChainEngineMetadataConfiguration>();

            foreach (var item in xDocuments)
            {
                configurations.Add(Build(item));
            }

            // Workflows and chains from all documents are concatenated as they are, with no
            // merging or duplicate removal, so a workflow defined in two documents appears twice.
            var workflows = configurations.SelectMany(mc => mc.AllWorkflows);
            var exitChains = configurations.SelectMany(mc => mc.ExitChains);
            var transitionChains = configurations.SelectMany(mc => mc.TransitionChains);
            var entryChains = configurations.SelectMany(mc => mc.EntryChains);
            var globalSubscriptions = configurations.SelectMany(mc => mc.GlobalSubscriptions);
            // Processors are grouped by the type's full name and the first entry of each group is
            // kept, so if two documents use the same processor class with different params, only
            // the first document's params survive.
            var processors = configurations.SelectMany(mc => mc.Processors)
                .GroupBy(o => o.ProcessorType.FullName).Select(o => o.FirstOrDefault());

            return new ChainEngineMetadataConfiguration(workflows, exitChains, transitionChains, entryChains, processors, globalSubscriptions);
        }

        /// <summary>
        /// Same merge as the XDocument overload, but each path is loaded through Build(string).
        /// </summary>
        public ChainEngineMetadataConfiguration Build(IEnumerable<string> configurationFilePaths)
        {
            var configurations = new List<ChainEngineMetadataConfiguration>();
            foreach (var item in configurationFilePaths)
            {
                configurations.Add(Build(item));
            }

            var workflows = configurations.SelectMany(mc => mc.AllWorkflows);
            var exitChains = configurations.SelectMany(mc => mc.ExitChains);
            var transitionChains = configurations.SelectMany(mc => mc.TransitionChains);
            var entryChains = configurations.SelectMany(mc => mc.EntryChains);
            var globalSubscriptions = configurations.SelectMany(mc => mc.GlobalSubscriptions);
            var processors = configurations.SelectMany(mc => mc.Processors)
                .GroupBy(o => o.ProcessorType.FullName).Select(o => o.FirstOrDefault());

            return new ChainEngineMetadataConfiguration(workflows, exitChains, transitionChains, entryChains, processors, globalSubscriptions);
        }

        /// <summary>
        /// Holds one document and turns it into a configuration; it is created per document and
        /// keeps no state beyond that document.
        /// </summary>
        private class XmlChainEngineMetadataConfigurationParser
        {
            private readonly XDocument xdoc;

            public XmlChainEngineMetadataConfigurationParser(XDocument xdoc)
            {
                this.xdoc = xdoc;
            }

            public ChainEngineMetadataConfiguration Parse()
            {
                // Validation runs before any parsing, so an unknown class anywhere under
                // configuration fails the whole document with one message listing every offending
                // class and where it sits.
                var unresolvableProcessorTypes = GetUnresolvableProcessorTypes();
                if (unresolvableProcessorTypes.Any())
                    throw new Exception("Following types cannot be resolved: " + string.Join(", ", unresolvableProcessorTypes));

                var unresolvableNotificationHandlerTypes = GetUnresolvableNotificationHandlerTypes();
                if (unresolvableNotificationHandlerTypes.Any())
                    throw new Exception("Following types cannot be resolved: " + string.Join(", ", unresolvableNotificationHandlerTypes));

                // Collects the processors of exit, transition and entry chains, in document order;
                // repeats within a document are kept here and only collapsed by the multi-document
                // Build overloads.
                var processors = new List<ProcessorMetadata>();

                // Workflows must be parsed before the transition chains, because a wildcard chain
                // looks its workflow up in this sequence.
                IEnumerable<WorkflowMetadata> workflows =
                    new WorkflowDefinitionXmlParser(xdoc.XPathSelectElements("configuration/workflows/workflow")).Parse();

                var exitChains = new List<ExitChainMetadata>();
                foreach (var exitChain in xdoc.XPathSelectElements("configuration/chains/exitChain"))
                {
                    var chainProcessors = new ProcessorsXmlParser(exitChain).ParseProcessorEntries().ToList();
                    processors.AddRange(chainProcessors);
                    // workflowId and stateId are required on every exit chain; a missing attribute
                    // makes .Value throw a NullReferenceException.
                    var workflowId = exitChain.Attribute("workflowId").Value;
                    var stateId = exitChain.Attribute("stateId").Value;
                    var exitChainMetadata = new ExitChainMetadata(workflowId, stateId, chainProcessors);
                    exitChains.Add(exitChainMetadata);
                }

                var transitionChains = new List<TransitionChainMetadata>();
                foreach (var transitionChain in xdoc.XPathSelectElements("configuration/chains/transitionChain"))
                {
                    var chainProcessors = new ProcessorsXmlParser(transitionChain).ParseProcessorEntries().ToList();
                    processors.AddRange(chainProcessors);

                    // Defaults to true when the attribute is absent.
                    var includeDefaultProcessors = true;
                    var includeDefaultProcessorsAttribute = transitionChain.Attribute("includeDefaultProcessors");
                    if (includeDefaultProcessorsAttribute != null)
                    {
                        // Only a value that parses as false turns default processors off: "False"
                        // gives false, "true" gives true, and an unparsable value such as "no"
                        // fails TryParse and yields true.
                        includeDefaultProcessors =
                            (!bool.TryParse(includeDefaultProcessorsAttribute.Value, out includeDefaultProcessors) ||
                             includeDefaultProcessors);
                    }

                    var workflowId = transitionChain.Attribute("workflowId").Value;
                    var stateId = transitionChain.Attribute("stateId").Value;
                    var eventId = transitionChain.Attribute("eventId").Value;

                    // A stateId of "*" means the chain applies to this event in every state of the
                    // workflow.
                    if (stateId != "*")
                    {
                        var transitionChainMetadata = new TransitionChainMetadata(workflowId, stateId, eventId, includeDefaultProcessors, chainProcessors);
                        transitionChains.Add(transitionChainMetadata);
                    }
                    else
                    {
                        //Number of transitionChains has to match number of states in defined in worflow 
                        var selectedWorkflow = workflows.FirstOrDefault(wf => wf.WorkflowId == workflowId);
                        // The workflow must be in the same document as its wildcard chain.
                        if (selectedWorkflow == null)
                            throw new Exception(string.Format("Workflow '{0}' of the wildcard transition chain for event '{1}' is not defined in the same document", workflowId, eventId));
                        // These are the states after wildcard post-processing, so the "*" state
                        // itself is already removed and produces no chain; a workflow with states
                        // A and B yields chains for A/eventId and B/eventId.
                        var workflowStates = selectedWorkflow.WorkflowStates;

                        //TRICK - passing same list is not a problem since we are not mutating the collection
                        foreach (var wfState in workflowStates)
                        {
                            // The chain's processors were added to the processor list once above,
                            // not once per expanded state.
                            var transitionChainMetadata = new TransitionChainMetadata(workflowId, wfState.StateId, eventId,
                                includeDefaultProcessors, chainProcessors);
                            transitionChains.Add(transitionChainMetadata);
                        }
                    }
                }
                 
                // Entry chains mirror exit chains: required workflowId and stateId plus the
                // chain's processor elements.
                var entryChains = new List<EntryChainMetadata>();
                foreach (var entryChain in xdoc.XPathSelectElements("configuration/chains/entryChain"))
                {
                    var chainProcessors = new ProcessorsXmlParser(entryChain).ParseProcessorEntries().ToList();
                    processors.AddRange(chainProcessors);

                    var workflowId = entryChain.Attribute("workflowId").Value;
                    var stateId = entryChain.Attribute("stateId").Value;

                    var entryChainMetadata = new EntryChainMetadata(workflowId, stateId, chainProcessors);
                    entryChains.Add(entryChainMetadata);
                }

                // Only notification-subscribe elements directly under
                // configuration/global-subscriptions are read.
                var globalSubscriptions =
                    new SubscriptionsXmlParser(xdoc.XPathSelectElements("configuration/global-subscriptions/notification-subscribe")).Parse();

                return new ChainEngineMetadataConfiguration(
                    workflows, 
                    exitChains, 
                    transitionChains, 
                    entryChains, 
                    processors, 
                    globalSubscriptions );
            }

            /// <summary>
            /// Returns "class at path" for each processor anywhere below configuration whose class
            /// Type.GetType cannot find, including ones inside workflow
            /// defaultTransitionProcessors; resolvable ones map to an empty string and are filtered
            /// out.
            /// </summary>
            private string[] GetUnresolvableProcessorTypes()
            {
                // The descendant axis reaches every processor element, so ProcessorsXmlParser's
                // own null-type check only fires for processors this search would also report.
                return xdoc.XPathSelectElements("configuration//processor").Select(x =>
                {
                    var className = x.Attribute("class").Value;
                    if (Type.GetType(className) != null)
                        return string.Empty;
                    var elementPath = GetElementPath(x);
                    return string.Format("{0} at {1}", className, elementPath);
                }).Where(x => !String.IsNullOrEmpty(x)).ToArray();
            }

            /// <summary>
            /// Same check as for processors, applied to notification-handler elements, which covers
            /// the handlers SubscriptionsXmlParser later resolves.
            /// </summary>
            private string[] GetUnresolvableNotificationHandlerTypes()
            {
                return xdoc.XPathSelectElements("configuration//notification-handler").Select(x =>
                {
                    var className = x.Attribute("class").Value;
                    if (Type.GetType(className) != null)
                        return string.Empty;
                    var elementPath = GetElementPath(x);
                    return string.Format("{0} at {1}", className, elementPath);
                }).Where(x => !String.IsNullOrEmpty(x)).ToArray();
            }

            /// <summary>
            /// Builds the ancestor chain from the root down to the element's parent, leaving out
            /// the element itself; a processor inside configuration/chains/exitChain gives
            /// "configuration\chains\exitChain".
            /// </summary>
            private string GetElementPath(XElement element)
            {
                var parent = element.Parent;
                var path = new List<string>();
                while (parent != null)
                {
                    path.Add(parent.Name.LocalName);
                    parent = parent.Parent;
                }
                path.Reverse();
                return string.Join("\\", path.ToArray());
            }
        }

        /// <summary>
        /// Reads the direct processor children of one chain or defaultTransitionProcessors element.
        /// </summary>
        private class ProcessorsXmlParser
        {
            private readonly XElement chainXml;

            public ProcessorsXmlParser(XElement chainXml)
            {
                this.chainXml = chainXml;
            }

            /// <summary>
            /// Each processor needs a class attribute, and each param child needs both key and
            /// value; params become (key, value) tuples in document order, and duplicate keys are
            /// kept.
            /// </summary>
            public IEnumerable<ProcessorMetadata> ParseProcessorEntries()
            {
                return chainXml.XPathSelectElements("processor").Select(processorXml =>
                {
                    var className = processorXml.Attribute("class").Value;

                    var parameters = processorXml.XPathSelectElements("param").Select(paramXml =>
                        new Tuple<string, string>(paramXml.Attribute("key").Value, paramXml.Attribute("value").Value)).ToArray();

                    // Type.GetType returns null when the type is not found, which is turned into
                    // an exception naming the class.
                    var processorType = Type.GetType(className);
                    if (processorType == null)
                        throw new Exception(string.Format("Incorrect type used for processor: {0}", className));

                    return new ProcessorMetadata(processorType, parameters);
                }).ToArray();
            }
        }

        /// <summary>
        /// Builds WorkflowMetadata from workflow elements and then expands "*" states and
        /// transitions into concrete per-state transitions.
        /// </summary>
        private class WorkflowDefinitionXmlParser
        {
            private readonly IEnumerable<XElement> workflowElements;

            public WorkflowDefinitionXmlParser(IEnumerable<XElement> workflowElements)
            {
                this.workflowElements = workflowElements;
            }

            public IEnumerable<WorkflowMetadata> Parse()
            {
                var workflows = workflowElements.Select(workflowXml =>
                {
                    var workflowId = workflowXml.Attribute("id").Value;

                    // Every transition child of every state becomes a TransitionMetadata starting
                    // at that state's id, including transitions of a state with id "*".
                    var allTransitions =
                        workflowXml.XPathSelectElements("states/state").SelectMany(stateXml =>
                        {
                            var startState = stateXml.Attribute("id").Value;
                            return stateXml.XPathSelectElements("transition").Select(transitionXml =>
                            {
                                var eventName = transitionXml.Attribute("event").Value;

                                // The end state is the id of the first nested state element, or
                                // null when the transition has none.
                                var endState = transitionXml.XPathSelectElements("state").Select(endStateXml => endStateXml.Attribute("id").Value)
                                    .FirstOrDefault();

                                return new TransitionMetadata(startState, endState, eventName);
                            });
                        }).ToArray();

                    // A workflow without defaultTransitionProcessors gets an empty list.
                    var defaultProcessorsXml = workflowXml.XPathSelectElement("defaultTransitionProcessors");
                    var defaultProcessors = defaultProcessorsXml != null
                        ? new ProcessorsXmlParser(defaultProcessorsXml).ParseProcessorEntries()
                        : new List<ProcessorMetadata>();

                    var translations = workflowXml.XPathSelectElements("name/lang").Select(MapLanguageToTranslation).ToArray();

                    var states = workflowXml.XPathSelectElements("states/state").Select(stateXml =>
                    {
                        var stateName = stateXml.Attribute("id").Value;

                        var stateNames = stateXml.XPathSelectElements("name/lang").Select(MapLanguageToTranslation).ToArray();

                        // isFinal stays null when the final attribute is missing or not a valid
                        // boolean, so the metadata can tell "unspecified" from an explicit false.
                        bool? isFinal = null;
                        bool thisIsFinal;
                        if (stateXml.Attribute("final") != null && bool.TryParse(stateXml.Attribute("final").Value, out thisIsFinal))
                        {
                            isFinal = thisIsFinal;
                        }

                        // Computed from the transitions as written, before wildcard expansion, so
                        // transitions a state only gets from a "*" state do not count here.
                        var noOutTransitions = allTransitions.All(t => t.StartState != stateName);

                        return new WorkflowStateMetadata(stateName, stateNames, noOutTransitions, isFinal);
                    }).ToArray();

                    return new WorkflowMetadata(workflowId, allTransitions, defaultProcessors, translations, states);
                }).ToList();

                // The result is a new list of rebuilt WorkflowMetadata objects, not the ones built
                // above.
                return PostprocessWildcards(workflows);
            }

            private Translation MapLanguageToTranslation(XElement nameLanguageXml)
            {
                // The type attribute is the language code and the element's text is the translated
                // name.
                var lang = nameLanguageXml.Attribute("type").Value;
                var translation = nameLanguageXml.Value;

                return new Translation(lang, translation);
            }

            /// <summary>
            /// For each workflow, drops states whose id is "*" and moves transitions starting at
            /// "*" onto every remaining state. With states A and B and a "*" transition on event
            /// cancel to Closed, A and B each gain cancel to Closed.
            /// </summary>
            private IEnumerable<WorkflowMetadata> PostprocessWildcards(IEnumerable<WorkflowMetadata> workflowMetadata)
            {
                var newMetadata = new List<WorkflowMetadata>();

                foreach (var wf in workflowMetadata)
                {
                    var wildcardStates = wf.WorkflowStates.Where(wfs => wfs.StateId == "*");
                    var newWfStates = wf.WorkflowStates.Except(wildcardStates).ToList();

                    // Wildcard transitions are removed from the output, so no transition starting
                    // at "*" survives post-processing.
                    var wildcardTransitions = wf.AllTransitions.Where(t => t.StartState == "*").ToList();
                    var newWfTransitions = wf.AllTransitions.Except(wildcardTransitions).ToList();

                    foreach (var nonWildcardState in newWfStates)
                    {
                        foreach (var wildcardTransition in wildcardTransitions)
                        {
                            // A wildcard transition is skipped for a state that already has a
                            // transition with the same event and the same end state; a transition
                            // with the same event but a different end state does not block it.
                            var nonWcTransitionExists =
                                newWfTransitions.Any(t => t.StartState == nonWildcardState.StateId && t.EventId == wildcardTransition.EventId &&
                                                          t.DefaultEndState == wildcardTransition.DefaultEndState);

                            if (!nonWcTransitionExists)
                            {
                                // An end state of "@" means the state itself, so a "*" transition
                                // on event refresh to "@" gives A a refresh transition from A to
                                // A.
                                newWfTransitions.Add(new TransitionMetadata(
                                    nonWildcardState.StateId,
                                    wildcardTransition.DefaultEndState == "@" ? nonWildcardState.StateId : wildcardTransition.DefaultEndState,
                                    wildcardTransition.EventId));
                            }
                        }
                    }

                    // Default processors and name translations are carried over unchanged; only
                    // states and transitions are replaced.
                    newMetadata.Add(new WorkflowMetadata(wf.WorkflowId, newWfTransitions, wf.DefaultTransitProcessors, wf.NameTranslations,
                        newWfStates));
                }

                return newMetadata;
            }
        }

        /// <summary>
        /// Turns notification-subscribe elements into GlobalSubscriptionMetadata, one per element
        /// in document order.
        /// </summary>
        class SubscriptionsXmlParser
        {
            private readonly IList<XElement> notificationSubscribeElements;

            public SubscriptionsXmlParser(IEnumerable<XElement> notificationSubscribeElements)
            {
                // The elements are copied into a list here, so later Parse calls enumerate this
                // list and do not run the XPath query again.
                this.notificationSubscribeElements = notificationSubscribeElements.ToList();
            }

            public IEnumerable<GlobalSubscriptionMetadata> Parse()
            {
                var globalSubscriptions = new List<GlobalSubscriptionMetadata>();

                foreach (var notificationSubscribeElement in notificationSubscribeElements)
                {
                    // A subscription without a name element is rejected; an empty name element is
                    // accepted.
                    var notificationNameElement = notificationSubscribeElement.Element("name");
                    if (notificationNameElement == null)
                    {
                        throw new ArgumentException("Notification name missing");
                    }

                    var notificationName = notificationNameElement.Value;

                    var workflowIdElement = notificationSubscribeElement.Element("workflowId");
                    // workflowId and workflowManagerId are optional and stay null when their
                    // elements are absent.
                    string workflowId = null;
                    if (workflowIdElement != null)
                    {
                        workflowId = workflowIdElement.Value;
                    }

                    var workflowManagerIdElement = notificationSubscribeElement.Element("workflowManagerId");
                    string workflowManagerId = null;
                    if (workflowManagerIdElement != null)
                    {
                        workflowManagerId = workflowManagerIdElement.Value;
                    }

                    var tags =
                        notificationSubscribeElement.XPathSelectElements("tags/tag")
                            .Select(t => t.Value)
                            .ToArray();

                    // At least one notification-handler under notification-handlers is required,
                    // otherwise the subscription is rejected with its name in the message.
                    var notificationHandlersElements =
                        notificationSubscribeElement
                            .XPathSelectElements("notification-handlers/notification-handler")
                            .ToArray();


                    if (!notificationHandlersElements.Any())
                    {
                        throw new ArgumentException("No notification handler found for notification " + notificationName);
                    }

                    var notificationHandlers = new List<NotificationHandlerMetadata>();
                    foreach (var nhElement in notificationHandlersElements)
                    {
                        // Parse's earlier validation has already checked each handler class under
                        // configuration, so these lookups find their types; params are read into
                        // key/value tuples as for processors.
                        var notificationHandlerType = Type.GetType(nhElement.Attribute("class").Value);

                        var parameters = nhElement.XPathSelectElements("param").Select(paramXml =>
                                                                                      new Tuple<string, string>(paramXml.Attribute("key").Value,
                                                                                                                paramXml.Attribute("value").Value)).
                            ToArray();

                        notificationHandlers.Add(new NotificationHandlerMetadata(notificationHandlerType, parameters));
                    }

                    var globalSubs = new GlobalSubscriptionMetadata(
                        notificationName, workflowId, workflowManagerId, tags,
                        notificationHandlers);

                    globalSubscriptions.Add(globalSubs);
                }

                return globalSubscriptions;
            }
        }
    }
}
