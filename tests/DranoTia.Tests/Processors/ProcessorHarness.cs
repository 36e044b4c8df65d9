/*
 * Builds a small Autofac container around a real workflow manager, so tests drive processors
 * through the engine rather than calling them directly. The constructor turns the processors under
 * test into an XML workflow and parses it into a configuration. It registers the engine services
 * and in-memory stores as singletons and subscribes a collector to the notification service before
 * anything runs. A test then calls Go to store the entity and raise Go, and calls Expect once per
 * notification in the order the chains publish them. DismissMessageBoxes runs on its own task
 * beside a test whose processors open message boxes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using Autofac;
using Autofac.Core;
using BrineLia.Pdf;
using BrineLia.Pdf.PoDoFoPdfHandler;
using BrineLia.Processors.Notification;
using BrineLia.Processors.Pdf;
using BrineLia.Processors.Signing.Wacom;
using BrineLia.Storage;
using BrineLia.Workflow;
using BrineLia.Workflow.Builders;
using BrineLia.Workflow.NotificationService;
using BrineLia.Workflow.TimeoutManager;
using BrineLia.Workflow.TransitionFactory;
using BrineLia.Workflow.WfManagerExternalDataProvider;
using BrineLia.Workflow.WorkflowManager;
using Minolin.DranoTia.WinClient.Processors.Processors;
using Minolin.DranoTia.WinClient.Processors.Processors.Validation;
using Newtonsoft.Json;
using Xunit;

namespace DranoTia.Tests.Processors
{
    /// <summary>
    /// Runs processors as the engine runs them: WorkflowManagerSerial wired as the 016 module wires
    /// it, over a one-transition workflow. The entity starts in Start with the given entity
    /// attributes; event Go runs the processors under test and then publishes "Processed" with the
    /// context attributes. Every event a processor raises moves the entity to the state of that
    /// name and publishes a notification of that name with the event parameters.
    /// </summary>
    public sealed class ProcessorHarness : IDisposable
    {
        public const string EntityId = "entity-1";
        /// <summary>
        /// The same id goes into the workflow XML and onto the entity in Go, which ties the stored
        /// entity to this workflow.
        /// </summary>
        private const string WorkflowId = "Test:Processors";
        /// <summary>
        /// Each name becomes a final state, a wildcard transition and a wildcard chain in Workflow.
        /// Failure is also passed to the manager as its default on-failure event.
        /// </summary>
        private static readonly string[] RaisedEvents = { "SignatureApproved", "SignatureRejected", "CaptureSignature", "Finalize", "Failure" };

        private readonly IContainer _container;
        /// <summary>
        /// Filled by the notification subscription from whatever thread publishes, and drained by
        /// Expect. The blocking collection lets Expect wait for a notification published after Go
        /// has returned.
        /// </summary>
        private readonly BlockingCollection<Notification> _notifications = new BlockingCollection<Notification>();

        public ProcessorHarness(params XElement[] processors)
        {
            // The parsed configuration feeds two registrations: its global subscriptions go to the
            // notification service, and the whole configuration goes to the manager.
            var configuration = new XmlChainEngineMetadataConfigurationBuilder().Build(Workflow(processors));
            var builder = new ContainerBuilder();
            builder.RegisterType<NotificationService>().As<INotificationService>()
                .WithParameter("globalSubscriptions", configuration.GlobalSubscriptions).SingleInstance();
            // The tests map MinSignaturePoints, ApplicationCulture and MaxPenThicknessFloat from
            // here through params of the form ExternalAttributes->Name.
            builder.RegisterType<WfManagerExternalDataProvider>().As<IWfManagerExternalDataProvider>()
                .WithParameter("externalData", new Dictionary<string, object>
                {
                    { "MinSignaturePoints", "5" }, { "ApplicationCulture", "en" }, { "MaxPenThicknessFloat", 0.5f }
                }).SingleInstance();
            // defaultOnFailureEvent is Failure, which matches the Failure state and chain in the
            // workflow, so a processor violation ends in a Failure notification.
            builder.RegisterType<WorkflowManagerSerial>().As<IWorkflowManager>().WithParameters(new List<Parameter>
            {
                new NamedParameter("workflowManagerId", "test-manager"),
                new NamedParameter("workflowConfiguration", configuration),
                new NamedParameter("defaultOnFailureEvent", "Failure")
            }).SingleInstance();
            // Singletons, so the store Go saves into is the same instance that Entity reads from
            // and that every other component resolving it gets.
            builder.RegisterType<InMemoryObjectPersistenceService<WfEntity>>().As<IObjectPersistenceService<WfEntity>>().SingleInstance();
            builder.RegisterType<InMemoryObjectPersistenceService<TimeoutMetadata>>().As<IObjectPersistenceService<TimeoutMetadata>>().SingleInstance();
            // Properties are autowired after construction, and AllowCircularDependencies permits a
            // property dependency that leads back to this instance.
            builder.RegisterType<TimeoutManager>().As<ITimeoutManager>().SingleInstance()
                .PropertiesAutowired(PropertyWiringOptions.AllowCircularDependencies);
            builder.RegisterType<AutoFacTransitionFactory>().As<ITransitionFactory>().SingleInstance();
            builder.RegisterType<PoDoFoPdfHandler>().As<IPdfHandler>().SingleInstance();
            // The processor classes the tests run through the harness, each registered by its
            // concrete type.
            foreach (var type in new[] { typeof(NotificationProcessor), typeof(GenerateSignaturePictureProcessor), typeof(SignatureEvaluationProcessor),
                         typeof(SignFieldSigningControlProcessor), typeof(ProcessInitInputProcessor), typeof(IxnezoInputValidationProcessor),
                         typeof(ConvertToPdfaProcessor) })
                builder.RegisterType(type).AsSelf();
            _container = builder.Build();
            // Subscribing here, before any event is raised, means no notification from Go can be
            // missed. Notifications of every name go into the one queue.
            _container.Resolve<INotificationService>().Subscribe((notification, context) => _notifications.Add(notification));
        }

        /// <summary>
        /// The class attribute is an assembly-qualified type name. Each pair becomes a param whose
        /// value is either a literal or a mapping such as EntityAttributes-&gt;Name.
        /// </summary>
        public static XElement Processor(string className, params (string Key, string Value)[] parameters) =>
            new XElement("processor", new XAttribute("class", className),
                parameters.Select(p => new XElement("param", new XAttribute("key", p.Key), new XAttribute("value", p.Value))));

        /// <summary>The entity as stored; it is kept by reference, so its attributes are the live ones.</summary>
        public WfEntity Entity => _container.Resolve<IObjectPersistenceService<WfEntity>>().LoadObject(EntityId).Data;

        /// <summary>Stores the entity in Start with these attributes and raises Go through the workflow manager.</summary>
        public void Go(IDictionary<string, object> entityAttributes, IDictionary<string, object> eventParams = null)
        {
            var manager = _container.Resolve<IWorkflowManager>();
            // A new entity is built on every call, in state Start and carrying this manager's id.
            var entity = new WfEntity { EntityId = EntityId, WorkflowId = WorkflowId, ActualState = "Start", WorkflowManagerId = manager.WorkflowManagerId };
            // Only the keys are copied into the entity's own dictionary; the values stay the
            // caller's objects, which the Assert.Same checks in the tests depend on.
            foreach (var attribute in entityAttributes)
                entity.EntityAttributes[attribute.Key] = attribute.Value;
            _container.Resolve<IObjectPersistenceService<WfEntity>>().SaveObject(EntityId, entity);
            // A violation in the returned result fails the test at once, with the violations as
            // the message. Failures inside the chain show up later as a Failure notification
            // instead.
            var result = manager.HandleEvent(new WorkflowEventParams(EntityId, "Go", parameters: eventParams));
            Assert.False(result.HasViolations, result.GetViolations());
        }

        /// <summary>Waits for the next notification, which must have this name, and returns its NotifyData.</summary>
        public IDictionary<string, object> Expect(string name)
        {
            // Waits up to 20 seconds. A notification with the wrong name is still consumed, and
            // the failure message shows its NotifyData serialized as JSON.
            Assert.True(_notifications.TryTake(out var notification, TimeSpan.FromSeconds(20)), "No notification " + name);
            Assert.True(notification.Name == name, $"{notification.Name} instead of {name}: {JsonConvert.SerializeObject(notification.Data["NotifyData"])}");
            // What NotifyData holds depends on the chain that published it: the context attributes
            // for Processed and the event parameters for the raised events.
            return (IDictionary<string, object>)notification.Data["NotifyData"];
        }

        /// <summary>
        /// Presses OK, by closing the form, on every message box the workflow thread opens until the
        /// token is cancelled (Mono's MessageBox is a form in OpenForms); returns the boxes' titles.
        /// </summary>
        public static Task<List<string>> DismissMessageBoxes(CancellationToken token) => Task.Run(() =>
        {
            // Each closed box is remembered, so it gets one Close call and contributes one title
            // however many polls still see it open.
            var closed = new List<Form>();
            while (!token.IsCancellationRequested)
            {
                // Polls every 50 ms from a pool thread. OpenForms can change while it is read,
                // which the catch below skips until the next poll.
                Thread.Sleep(50);
                Form[] forms;
                try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { continue; } // the list changed while being read
                // Only forms whose type is nested in MessageBox count. Each must already have a
                // handle and be shown, because BeginInvoke needs a handle.
                foreach (var form in forms.Where(f => f.GetType().DeclaringType == typeof(MessageBox) && f.IsHandleCreated && f.Visible && !closed.Contains(f)))
                {
                    closed.Add(form);
                    // Close is posted to the form's own thread through BeginInvoke rather than
                    // called from this pool thread.
                    form.BeginInvoke(new Action(form.Close));
                }
            }
            // Titles are collected only after the loop ends, so the caller must cancel the token
            // before reading Result, or the task never completes.
            return closed.Select(f => f.Text).ToList();
        });

        /// <summary>
        /// Disposing the container also disposes the disposable singletons it created.
        /// </summary>
        public void Dispose() => _container.Dispose();

        private static XElement Transition(string eventId, string target) =>
            new XElement("transition", new XAttribute("event", eventId), new XElement("state", new XAttribute("id", target)));

        /// <summary>
        /// XElement flattens the processors argument, so it can mix single elements with arrays of
        /// elements, as Workflow passes.
        /// </summary>
        private static XElement Chain(string stateId, string eventId, params object[] processors) =>
            new XElement("transitionChain", new XAttribute("workflowId", WorkflowId), new XAttribute("stateId", stateId), new XAttribute("eventId", eventId), processors);

        /// <summary>
        /// The data argument names the source whose values are published, either ContextAttributes
        /// or EventParams.
        /// </summary>
        private static XElement Notify(string name, string data) =>
            Processor("BrineLia.Processors.Notification.NotificationProcessor, BrineLia.Processors", ("Name", name), ("NotifyData", data));

        /// <summary>
        /// The wildcard state * gives every state a transition on each raised event to the final
        /// state of the same name. Because Processed ends the Go chain, tests expect Processed
        /// before any event a processor raised during that chain.
        /// </summary>
        private static XDocument Workflow(XElement[] processors) => new XDocument(
            new XElement("configuration",
                new XElement("workflows", new XElement("workflow", new XAttribute("id", WorkflowId),
                    new XElement("states",
                        new XElement("state", new XAttribute("id", "Start"), Transition("Go", "Tested")),
                        new XElement("state", new XAttribute("id", "Tested")),
                        RaisedEvents.Select(e => new XElement("state", new XAttribute("id", e), new XAttribute("final", "true"))),
                        new XElement("state", new XAttribute("id", "*"), RaisedEvents.Select(e => Transition(e, e)))))),
                new XElement("chains",
                    Chain("Start", "Go", processors, Notify("Processed", "ContextAttributes")),
                    RaisedEvents.Select(e => Chain("*", e, Notify(e, "EventParams"))))));
    }
}
