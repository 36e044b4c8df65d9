/*
 * Tests how the XML chain configuration builder turns workflow and chain declarations into
 * metadata looked up by workflow, event and state, and how the workflow managers run events
 * against stored entities. WorkflowBuilderTests parses one shared configuration and queries it.
 * WorkflowManagerTests builds a one-state workflow, has an Autofac container create
 * CountingProcessor for the transition factory, and drives the serial and the non-serial manager
 * over an in-memory entity store. CountingProcessor keeps static counters; the
 * WorkflowManagerTests constructor clears the run counts and peak for each test, so asserts read
 * them once the asynchronous events finish. The last two tests cover notification filtering by
 * tags and the timeout manager going on after a failing tick.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Autofac;
using BrineLia.Auth;
using BrineLia.Common.ExtendedResult;
using BrineLia.Storage;
using BrineLia.Workflow;
using BrineLia.Workflow.Builders;
using BrineLia.Workflow.NotificationService;
using BrineLia.Workflow.TimeoutManager;
using BrineLia.Workflow.TransitionFactory;
using BrineLia.Workflow.WfManagerExternalDataProvider;
using BrineLia.Workflow.WorkflowManager;
using Xunit;

namespace DranoTia.Tests.Core
{
    /// <summary>
    /// Returns a fresh Result and adds nothing to it; the configuration below names it in its
    /// chains by assembly-qualified type name.
    /// </summary>
    public class NoopProcessor : IProcessor
    {
        public System.Collections.Generic.Dictionary<string, string> Config { get; set; }
        public IResult Process(Context context) => new Result();
    }

    /// <summary>
    /// Counts its runs by event and the most runs at once; fails when its config or the event
    /// parameters hold Fail, and sleeps for the Sleep event parameter (milliseconds).
    /// </summary>
    public class CountingProcessor : IProcessor
    {
        /// <summary>
        /// Static, so every instance adds to one count per event id; tests read it through
        /// WorkflowManagerTests.Runs, which gives 0 for an event not yet seen.
        /// </summary>
        public static readonly ConcurrentDictionary<string, int> Runs = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Running is the number of Process calls in progress, and MostRunning is the highest value
        /// Running has reached; the one-entity test expects MostRunning to stay at 1.
        /// </summary>
        public static int Running, MostRunning;
        /// <summary>
        /// Holds the processor's param elements by key, so the Fail param on the Failure chain
        /// below makes every run of that chain fail.
        /// </summary>
        public Dictionary<string, string> Config { get; set; }

        public IResult Process(Context context)
        {
            // Increments before sleeping, so two overlapping calls push Running to 2 and
            // MostRunning keeps that value.
            MostRunning = Math.Max(MostRunning, Interlocked.Increment(ref Running));
            // The Sleep parameter is cast to int, so it must be a boxed int such as 1500; without
            // it each run still takes 1 ms, which leaves a window where another run could overlap.
            Thread.Sleep(context.EventParams.ContainsKey("Sleep") ? (int)context.EventParams["Sleep"] : 1);
            Interlocked.Decrement(ref Running);
            // Counts only after the sleep, so a run shows up in Runs once its body has finished.
            Runs.AddOrUpdate(context.EventId, 1, (eventId, count) => count + 1);
            var result = new Result();
            // Only the presence of the Fail key matters and its value is never read, so Fail=false
            // would fail too.
            if (Config.ContainsKey("Fail") || context.EventParams.ContainsKey("Fail")) result.AddViolation("Failed on purpose");
            return result;
        }
    }

    /// <summary>
    /// Adds nothing to AuthorizedWorkflowEvent; it lets a test build an event with originators,
    /// params and callback in one object initializer.
    /// </summary>
    public class SignedTestEvent : AuthorizedWorkflowEvent
    {
    }

    public class WorkflowBuilderTests
    {
        private const string Noop = "DranoTia.Tests.Core.NoopProcessor, DranoTia.Tests";

        private static readonly XDocument Document = XDocument.Parse($@"
<configuration>
  <workflows>
    <workflow id='Demo:Wf'>
      <defaultTransitionProcessors><processor class='{Noop}'><param key='Default' value='yes'/></processor></defaultTransitionProcessors>
      <states>
        <state id='Start'><transition event='Init'><state id='Waiting'/></transition></state>
        <state id='Waiting'>
          <transition event='Done'><state id='Finished'/></transition>
          <transition event='Failure'><state id='Waiting'/></transition>
        </state>
        <state id='Finished' final='true'/>
        <state id='*'><transition event='Failure'><state id='Failed'/></transition><transition event='Ping'><state id='@'/></transition></state>
      </states>
    </workflow>
  </workflows>
  <chains>
    <transitionChain workflowId='Demo:Wf' stateId='Start' eventId='Init' includeDefaultProcessors='false'>
      <processor class='{Noop}'><param key='Name' value='EventParams->Payload->EntityAttributes'/></processor>
    </transitionChain>
    <transitionChain workflowId='Demo:Wf' stateId='Waiting' eventId='Done'>
      <processor class='{Noop}'/>
    </transitionChain>
    <transitionChain workflowId='Demo:Wf' stateId='*' eventId='Failure'>
      <processor class='{Noop}'><param key='Name' value='SigningError'/></processor>
    </transitionChain>
  </chains>
</configuration>");

        [Fact]
        public void Reads_states_wildcard_state_and_chains()
        {
            var configuration = new XmlChainEngineMetadataConfigurationBuilder().Build(Document);

            // The arguments go in the order workflow id, event id, then state id.
            var init = configuration.GetMetadataForParams("Demo:Wf", "Init", "Start");
            Assert.Equal("Waiting", init.TransitionMetadata.DefaultEndState);
            // Params are (key, value) tuples. The Init chain sets
            // includeDefaultProcessors='false', so its single processor is the one it declares.
            Assert.Equal("EventParams->Payload->EntityAttributes", init.TransitionChain.Processors.Single().Params.Single(p => p.Item1 == "Name").Item2);

            // Defaults come first unless the chain opts out.
            var done = configuration.GetMetadataForParams("Demo:Wf", "Done", "Waiting");
            Assert.Equal("Finished", done.TransitionMetadata.DefaultEndState);
            // Takes the first param key of each processor: the default processor carries Default
            // and the chain's own processor has no params, so FirstOrDefault gives null for it.
            Assert.Equal(new[] { "Default", null }, done.TransitionChain.Processors.Select(p => p.Params.FirstOrDefault()?.Item1));

            // The wildcard state's transitions reach every concrete state, unless one is declared there.
            Assert.Equal("Failed", configuration.GetMetadataForParams("Demo:Wf", "Failure", "Start").TransitionMetadata.DefaultEndState);
            // Waiting's own Failure transition back to Waiting wins over the wildcard's Failed.
            Assert.Equal("Waiting", configuration.GetMetadataForParams("Demo:Wf", "Failure", "Waiting").TransitionMetadata.DefaultEndState);
            // Finished is final, yet it still takes the wildcard Ping transition, and '@' resolves
            // to Finished itself.
            Assert.Equal("Finished", configuration.GetMetadataForParams("Demo:Wf", "Ping", "Finished").TransitionMetadata.DefaultEndState);

            // A wildcard chain is expanded to every state.
            var failure = configuration.GetMetadataForParams("Demo:Wf", "Failure", "Finished");
            // Finished declares no Failure chain of its own, so a SigningError processor here can
            // only come from the expanded '*' chain.
            Assert.Contains(failure.TransitionChain.Processors, p => p.Params.Any(x => x.Item2 == "SigningError"));

            // Done is declared for Waiting alone and not under '*', so asking for it in Start
            // throws instead of returning metadata.
            Assert.ThrowsAny<System.Exception>(() => configuration.GetMetadataForParams("Demo:Wf", "Done", "Start"));
        }

        [Fact]
        public void Rejects_an_unknown_processor_class()
        {
            // The processor class is resolved when Build runs, not when the chain first runs, and
            // the error message carries the class name.
            var document = XDocument.Parse("<configuration><chains><transitionChain workflowId='W' stateId='S' eventId='E'><processor class='No.Such.Type, Nowhere'/></transitionChain></chains></configuration>");
            var exception = Assert.ThrowsAny<System.Exception>(() => new XmlChainEngineMetadataConfigurationBuilder().Build(document));
            Assert.Contains("No.Such.Type", exception.Message);
        }

        [Fact]
        public void Names_the_missing_workflow_of_a_wildcard_chain()
        {
            // The document declares no workflow at all, so this '*' chain has no states to expand
            // to; Build fails and the message names the workflow id.
            var document = XDocument.Parse("<configuration><chains><transitionChain workflowId='Other:Wf' stateId='*' eventId='Failure'/></chains></configuration>");
            var exception = Assert.ThrowsAny<Exception>(() => new XmlChainEngineMetadataConfigurationBuilder().Build(document));
            Assert.Contains("Other:Wf", exception.Message);
        }
    }

    /// <summary>
    /// Both workflow managers over one state S whose Tick stays in S; the Failure chain always fails.
    /// </summary>
    public class WorkflowManagerTests
    {
        private const string Counting = "DranoTia.Tests.Core.CountingProcessor, DranoTia.Tests";
        /// <summary>
        /// Each test instance gets its own store; Manager seeds it, and the tests read entities
        /// back from it.
        /// </summary>
        private readonly InMemoryObjectPersistenceService<WfEntity> _entities = new InMemoryObjectPersistenceService<WfEntity>();

        public WorkflowManagerTests()
        {
            CountingProcessor.Runs.Clear();
            CountingProcessor.MostRunning = 0;
        }

        /// <summary>
        /// Builds one state S with a Tick self-transition, plus a '*' Failure transition to '@'
        /// whose chain carries Fail, so every Failure run adds a violation. Seeds each entity id in
        /// state S of Engine:Wf. Returns WorkflowManagerSerial when serial is true and
        /// WorkflowManager otherwise, both given "Failure" as the event they raise after a failed
        /// transition, as the loop test shows.
        /// </summary>
        private IWorkflowManager Manager(bool serial, params string[] entityIds)
        {
            var configuration = new XmlChainEngineMetadataConfigurationBuilder().Build(XDocument.Parse($@"
<configuration>
  <workflows><workflow id='Engine:Wf'><states>
    <state id='S'><transition event='Tick'><state id='S'/></transition></state>
    <state id='*'><transition event='Failure'><state id='@'/></transition></state>
  </states></workflow></workflows>
  <chains>
    <transitionChain workflowId='Engine:Wf' stateId='S' eventId='Tick'><processor class='{Counting}'/></transitionChain>
    <transitionChain workflowId='Engine:Wf' stateId='*' eventId='Failure'><processor class='{Counting}'><param key='Fail' value='yes'/></processor></transitionChain>
  </chains>
</configuration>"));
            var builder = new ContainerBuilder();
            // The transition factory resolves processors from this container, so CountingProcessor
            // has to be registered in it.
            builder.RegisterType<CountingProcessor>().AsSelf();
            var factory = new AutoFacTransitionFactory(builder.Build());
            var external = new WfManagerExternalDataProvider(new Dictionary<string, object>());
            foreach (var entityId in entityIds)
                _entities.SaveObject(entityId, new WfEntity { EntityId = entityId, WorkflowId = "Engine:Wf", ActualState = "S" });
            return serial
                ? new WorkflowManagerSerial("engine", _entities, factory, configuration, external, null, "Failure")
                : (IWorkflowManager)new WorkflowManager("engine", _entities, factory, configuration, external, null, "Failure");
        }

        /// <summary>
        /// Gives 0 for an event that has not run yet instead of throwing.
        /// </summary>
        private static int Runs(string eventId) => CountingProcessor.Runs.TryGetValue(eventId, out var count) ? count : 0;

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Events_for_one_entity_queued_from_several_threads_all_run_one_at_a_time(bool serial)
        {
            var manager = Manager(serial, "one");
            var processed = 0;

            // 2000 Tick events for one entity are queued from up to 8 threads, and each callback
            // counts one completion.
            Parallel.For(0, 2000, new ParallelOptions { MaxDegreeOfParallelism = 8 },
                i => manager.HandleEvent(new WorkflowEventParams("one", "Tick"), null, result => Interlocked.Increment(ref processed)));

            // Waits up to 30 s for every callback. MostRunning of 1 then shows that the runs for
            // this entity never overlapped, in both managers.
            Assert.True(SpinWait.SpinUntil(() => processed == 2000, 30000), processed + " of 2000 events processed");
            Assert.Equal(2000, Runs("Tick"));
            // No Tick failed, so no Failure was raised.
            Assert.Equal(0, Runs("Failure"));
            Assert.Equal(1, CountingProcessor.MostRunning);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void A_failing_failure_event_is_raised_again_only_when_it_came_without_the_failed_result(bool serial)
        {
            var manager = Manager(serial, "loop");

            // Tick fails, its Failure fails; a bare Failure (as the pad raises) fails and is raised once more.
            manager.HandleEvent(new WorkflowEventParams("loop", "Tick", parameters: new Dictionary<string, object> { ["Fail"] = true }), null);
            manager.HandleEvent(new WorkflowEventParams("loop", "Failure"), null);

            // Waits for the three expected Failure runs: one after Tick, the bare one, and its
            // single repeat. It then sleeps 1 s more, so a fourth run, if one were raised, would
            // change the count.
            SpinWait.SpinUntil(() => Runs("Failure") >= 3, 10000);
            Thread.Sleep(1000);
            Assert.Equal(3, Runs("Failure"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void An_authorized_new_flow_does_not_replace_an_entity_whose_rules_refuse_it(bool serial)
        {
            var manager = Manager(serial, "guarded");
            // Holds the stored instance so the last assert can check that the same object is still
            // stored.
            var stored = _entities.LoadObject("guarded").Data;
            // Adds a rule naming owner, Tick and guarded to the stored entity's rules; the event
            // below comes from stranger instead.
            new AuthorizationProvider(stored.AuthorizationRules).AddAuthorizationRule("owner", "Tick", "guarded");
            IDataResult<IDictionary<string, object>> result = null;

            manager.HandleEvent(new SignedTestEvent
            {
                Originators = new List<WorkflowEventOriginator> { new WorkflowEventOriginator { Identity = "stranger" } },
                Params = new WorkflowEventParams("guarded", "Tick", true, "Engine:Wf", "S"),
                Callback = r => result = r
            });

            Assert.True(SpinWait.SpinUntil(() => result != null, 10000));
            Assert.Contains("Unauthorized access.", result.GetViolations());
            // Assert.Same compares references, so saving any new entity under guarded would make
            // it fail.
            Assert.Same(stored, _entities.LoadObject("guarded").Data);
        }

        [Fact]
        public void An_event_queued_while_a_synchronous_caller_holds_its_entity_runs_after_it()
        {
            var manager = Manager(true, "busy");
            // Queues a second Tick 300 ms into the synchronous Tick's 1500 ms sleep, while the
            // serial manager still holds the entity.
            var queued = Task.Delay(300).ContinueWith(t => manager.HandleEvent(new WorkflowEventParams("busy", "Tick"), null));

            Assert.False(manager.HandleEventSync(new WorkflowEvent { Params = new WorkflowEventParams("busy", "Tick", parameters: new Dictionary<string, object> { ["Sleep"] = 1500 }) }).HasViolations);

            // Queuing itself reports no violation; the queued Tick then runs once the synchronous
            // one is done, which brings Tick to 2.
            Assert.False(queued.Result.HasViolations);
            Assert.True(SpinWait.SpinUntil(() => Runs("Tick") == 2, 10000));
        }

        [Fact]
        public void Publishes_an_untagged_notification_to_filters_with_and_without_tags()
        {
            var service = new NotificationService(null, null);
            var received = new List<string>();
            // A filter listing tags does not receive the untagged notification, while the empty
            // tag array below does.
            service.Subscribe((notification, context) => received.Add("tagged"), new SubscribeFilter { Tags = new[] { "server" } });
            service.Subscribe((notification, context) => received.Add("any tag"), new SubscribeFilter { Tags = new string[0] });

            service.Publish(new Notification("Untagged"));

            Assert.Equal(new[] { "any tag" }, received);
        }

        [Fact]
        public void Timeouts_keep_firing_after_one_fails()
        {
            var store = new InMemoryObjectPersistenceService<TimeoutMetadata>();
            // The entry is stored under entity id and timeout id joined by an underscore, and it
            // is due a minute ago, so the manager's first tick picks it up.
            store.SaveObject("e_overdue", new TimeoutMetadata { EntityId = "e", TimeoutId = "overdue", EventId = "Late", EndTime = DateTime.Now.AddMinutes(-1) });
            var timeouts = new TimeoutManager(store);

            // The first tick takes the stored timeout and fails on the manager that is not set yet.
            Assert.True(SpinWait.SpinUntil(() => store.LoadObject("e_overdue").HasViolations, 10000));
            // Gives the failing tick time to end before WorkflowManager is set.
            Thread.Sleep(200);
            var manager = new RecordingWorkflowManager();
            timeouts.WorkflowManager = manager;
            // Registers an Expired timeout that is due now for entity e; it arriving at the
            // manager shows that the ticks went on after the failed one.
            timeouts.RegisterTimeout("Expired", DateTime.Now, "next", "e");

            Assert.Equal("Expired", manager.Next()?.Params.EventId);
        }
    }
}
