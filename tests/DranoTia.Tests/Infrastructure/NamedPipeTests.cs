/*
 * Sends a command of about 400 000 characters from NamedPipeClient to NamedPipeServer over net.tcp
 * on a free loopback port, and checks that the echo handler's prefixed reply comes back whole.
 */
using System.Threading.Tasks;
using BrineLia.WinClient.Infrastructure.NamedPipe;
using Xunit;

namespace DranoTia.Tests.Infrastructure
{
    public class NamedPipeTests
    {
        private class EchoCommandHandler : IProcessCommandHandler
        {
            public Task<string> ProcessCommand(string command) => Task.FromResult("reply:" + command);
        }

        [Fact]
        public void CarriesALargeCommandAndReplyOverLoopbackTcp()
        {
            var address = $"net.tcp://127.0.0.1:{Loopback.FreePort()}/DranoTiaPipe";
            // Construction alone starts serving, so the server object is not kept.
            new NamedPipeServer(new NamedPipeService(new EchoCommandHandler()), address);

            var command = "{\"CommandName\":\"HandleEvent\",\"DocumentBase\":\"" + new string('A', 400000) + "\"}";
            // A refused message leaves the client waiting for its 60-min timeout, so the wait is bounded here.
            var reply = Task.Run(() => new NamedPipeClient(address).ProcessCommand(command));
            // Wait gives false after 30 s instead of blocking the test for the client's own
            // timeout.
            Assert.True(reply.Wait(30000));
            Assert.Equal("reply:" + command, reply.Result);
        }
    }
}
