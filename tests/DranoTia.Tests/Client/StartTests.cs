/*
 * Starts the client with default settings, checks its pipe and the start workflow's log lines, and
 * expects Main to return within the 30 seconds that Exit waits.
 */
using Xunit;

namespace DranoTia.Tests.Client
{
    public class StartTests
    {
        [Fact]
        public void Client_runs_the_start_workflow_answers_on_its_pipe_and_exits()
        {
            var client = ClientHost.Start();

            // An unknown command is answered with an empty string.
            Assert.Equal("", client.Send("{\"CommandName\":\"Unknown\",\"CommandParams\":{}}"));
            var log = client.Log();
            Assert.Contains("Previous State: Start | Transition Event: Init | Actual State: Started", log);
            Assert.Contains("IxnezoWinClient:ApplicationStarting, EntityId:ApplicationStarting finished", log);

            Assert.True(client.Exit());
        }
    }
}
