/*
 * Hosts a given service instance at an address over WCF; the host is built and opened inside the
 * constructor, so the endpoint accepts calls as soon as the object exists.
 */
using System;
using System.ServiceModel;

namespace BrineLia.WinClient.Infrastructure.NamedPipe
{
    public class NamedPipeServer : INamedPipeServer
    {
        public NamedPipeServer(INamedPipeContract namedPipeService, string address)
        {
            // Passing an instance rather than a type requires the service class to run in
            // single-instance mode, which NamedPipeService declares.
            var host = new ServiceHost(namedPipeService);

            var binding = BindingHelper.CreateBinding(address);

            host.AddServiceEndpoint(typeof(INamedPipeContract), binding, address);

            host.Open();
        }

        public void Start()
        {
        }
    }
}
