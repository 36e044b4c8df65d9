using System.Linq;
using System.Xml.Linq;
using BrineLia.Common.ExtendedResult;
using BrineLia.Workflow;
using BrineLia.Workflow.Builders;
using Xunit;

namespace DranoTia.Tests.Core
{
    public class NoopProcessor : IProcessor
    {
        public System.Collections.Generic.Dictionary<string, string> Config { get; set; }
        public IResult Process(Context context) => new Result();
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

            var init = configuration.GetMetadataForParams("Demo:Wf", "Init", "Start");
            Assert.Equal("Waiting", init.TransitionMetadata.DefaultEndState);
            Assert.Equal("EventParams->Payload->EntityAttributes", init.TransitionChain.Processors.Single().Params.Single(p => p.Item1 == "Name").Item2);

            // Defaults come first unless the chain opts out.
            var done = configuration.GetMetadataForParams("Demo:Wf", "Done", "Waiting");
            Assert.Equal("Finished", done.TransitionMetadata.DefaultEndState);
            Assert.Equal(new[] { "Default", null }, done.TransitionChain.Processors.Select(p => p.Params.FirstOrDefault()?.Item1));

            // The wildcard state's transitions reach every concrete state, unless one is declared there.
            Assert.Equal("Failed", configuration.GetMetadataForParams("Demo:Wf", "Failure", "Start").TransitionMetadata.DefaultEndState);
            Assert.Equal("Waiting", configuration.GetMetadataForParams("Demo:Wf", "Failure", "Waiting").TransitionMetadata.DefaultEndState);
            Assert.Equal("Finished", configuration.GetMetadataForParams("Demo:Wf", "Ping", "Finished").TransitionMetadata.DefaultEndState);

            // A wildcard chain is expanded to every state.
            var failure = configuration.GetMetadataForParams("Demo:Wf", "Failure", "Finished");
            Assert.Contains(failure.TransitionChain.Processors, p => p.Params.Any(x => x.Item2 == "SigningError"));

            Assert.ThrowsAny<System.Exception>(() => configuration.GetMetadataForParams("Demo:Wf", "Done", "Start"));
        }

        [Fact]
        public void Rejects_an_unknown_processor_class()
        {
            var document = XDocument.Parse("<configuration><chains><transitionChain workflowId='W' stateId='S' eventId='E'><processor class='No.Such.Type, Nowhere'/></transitionChain></chains></configuration>");
            var exception = Assert.ThrowsAny<System.Exception>(() => new XmlChainEngineMetadataConfigurationBuilder().Build(document));
            Assert.Contains("No.Such.Type", exception.Message);
        }
    }
}
