/*
 * WCF contract shared by the client proxy and the hosted service; the namespace and operation name
 * must be the same on both sides for calls to match.
 */
using System.ServiceModel;

namespace BrineLia.WinClient.Infrastructure.NamedPipe
{
    [ServiceContract(Namespace = "NamedPipeService")]
    public interface INamedPipeContract
    {

        [OperationContract(Name = "ProcessCommand")]
        string ProcessCommand(string command);
    }
}
