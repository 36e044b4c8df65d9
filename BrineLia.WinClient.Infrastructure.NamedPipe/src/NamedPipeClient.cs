/*
 * Sends command strings over WCF to a service endpoint and returns the replies. The constructor
 * builds one channel proxy from the address, and each ProcessCommand call logs the command at
 * debug level and then makes a blocking remote call through that proxy.
 */
using System;
using System.ServiceModel;
using log4net;

namespace BrineLia.WinClient.Infrastructure.NamedPipe
{
    public class NamedPipeClient : INamedPipeClient
    {
        private readonly INamedPipeContract _channel;
        private readonly ILog _logger;

        public NamedPipeClient(string address)
        {

            var binding = BindingHelper.CreateBinding(address);

            var endpointAddress = new EndpointAddress(address);
            
            // The binding comes from the same helper and address the server uses, so both ends
            // build their transport settings the same way.
            _channel = ChannelFactory<INamedPipeContract>.CreateChannel(binding, endpointAddress);

            _logger = LogManager.GetLogger(GetType());
        }

        public string ProcessCommand(string command)
        {
            _logger.Debug($"NamedPipeClient -> ProcessCommand: \n{command}");

            return _channel.ProcessCommand(command);
        }
    }
}
