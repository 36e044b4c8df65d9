/*
 * Holds an injected named pipe server, but its down step never calls it and returns an empty
 * result.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.WinClient.Infrastructure.NamedPipe;
using BrineLia.Workflow;

namespace BrineLia.WinClient.Processors.AppInit
{
    public class StartNamedPipeServerProcessor : DranoTiaConfigurableProcessor
    {
        private readonly INamedPipeServer _namedPipeServer;

        public StartNamedPipeServerProcessor(INamedPipeServer namedPipeServer)
        {
            _namedPipeServer = namedPipeServer;
        }

        /// <summary>
        /// No start call is made here, so this step leaves the pipe server as it was.
        /// </summary>
        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            return result;
        }
    }
}
