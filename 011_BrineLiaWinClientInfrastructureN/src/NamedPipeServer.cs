using System;
using System.ServiceModel;

namespace BrineLia.WinClient.Infrastructure.NamedPipe
{
    public class NamedPipeServer : INamedPipeServer
    {
        public NamedPipeServer(INamedPipeContract namedPipeService, string address)
        {
            var host = new ServiceHost(namedPipeService);

            #region NamedPipesBinding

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

            host.AddServiceEndpoint(typeof(INamedPipeContract), binding, address);

            host.Open();
        }

        public void Start()
        {
        }
    }
}
