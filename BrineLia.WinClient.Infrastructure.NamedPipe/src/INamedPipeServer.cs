/*
 * Contract for a component that hosts the named-pipe service endpoint.
 */
namespace BrineLia.WinClient.Infrastructure.NamedPipe
{
    public interface INamedPipeServer
    {
        void Start();
    }
}
