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

            #region NamedPipeBinding
            var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
            {
                // Set Message size
                MaxBufferSize = int.MaxValue,
                MaxReceivedMessageSize = 2147483647,

                // Setting TimeSpans
                OpenTimeout = new TimeSpan(0, 60, 0),
                CloseTimeout = new TimeSpan(0, 60, 0),
                SendTimeout = new TimeSpan(0, 60, 0),
                ReceiveTimeout = new TimeSpan(0, 60, 0)
            };

            #endregion

            var endpointAddress = new EndpointAddress(address);
            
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
