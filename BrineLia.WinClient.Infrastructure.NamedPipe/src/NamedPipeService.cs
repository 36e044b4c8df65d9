/*
 * Server-side contract implementation that forwards each incoming command to the injected handler
 * and returns the handler's reply.
 */
using System.ServiceModel;

namespace BrineLia.WinClient.Infrastructure.NamedPipe
{
    /// <summary>
    /// Single mode makes one shared object serve every call, as a host given an instance requires.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class NamedPipeService : INamedPipeContract
    {

        private readonly IProcessCommandHandler _processCommandHandler;

        public NamedPipeService(IProcessCommandHandler processCommandHandler)
        {
            _processCommandHandler = processCommandHandler;
        }

        public string ProcessCommand(string command)
        {
            // Blocks the WCF call thread until the handler's task finishes; a faulted task
            // surfaces here as an AggregateException.
            return _processCommandHandler.ProcessCommand(command).Result;
        }


    }
}
