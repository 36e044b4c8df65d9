/*
 * Declares the call that starts the SignalR service and the callbacks that receive each connection
 * state.
 */
namespace BrineLia.WinClient.Infrastructure.SignalR
{
  public interface ISignalRService
  {
    void StartServiceThread();
  }

  public interface ISignalRConnectionHandler
  {
    void Connecting();
    void Connected();
    void Reconnecting();
    void Disconnected();
  }
}
