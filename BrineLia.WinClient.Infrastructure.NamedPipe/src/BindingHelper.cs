using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace BrineLia.WinClient.Infrastructure.NamedPipe
{
    /// <summary>
    /// Chooses the binding from the address scheme: net.tcp:// gets NetTcpBinding (Mono has no
    /// named-pipe channels), any other address NetNamedPipeBinding. Reader quotas are raised so
    /// large documents pass.
    /// </summary>
    internal static class BindingHelper
    {
        public static Binding CreateBinding(string address)
        {
            Binding binding;
            if (new Uri(address).Scheme == Uri.UriSchemeNetTcp)
            {
                binding = new NetTcpBinding(SecurityMode.None)
                {
                    // Set Message size
                    MaxBufferSize = int.MaxValue,
                    MaxReceivedMessageSize = int.MaxValue,
                    ReaderQuotas = XmlDictionaryReaderQuotas.Max
                };
            }
            else
            {
                binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
                {
                    // Set Message size
                    MaxBufferSize = int.MaxValue,
                    MaxReceivedMessageSize = int.MaxValue,
                    ReaderQuotas = XmlDictionaryReaderQuotas.Max
                };
            }

            // Setting TimeSpans
            binding.OpenTimeout = new TimeSpan(0, 60, 0);
            binding.CloseTimeout = new TimeSpan(0, 60, 0);
            binding.SendTimeout = new TimeSpan(0, 60, 0);
            binding.ReceiveTimeout = new TimeSpan(0, 60, 0);

            return binding;
        }
    }
}
