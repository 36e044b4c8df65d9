/*
 * Keeps the client connected to the DranoTia hub and reports connection states to a handler.
 * StartServiceThread makes one blocking start attempt through the hub proxy and then starts a
 * timer. Each state change the proxy raises is recorded and forwarded to the handler, and on each
 * Connected state the local workflow manager is registered on the server. Every ten seconds the
 * timer retries the start if the last recorded state is Disconnected.
 */
using System;

using System.Timers;
using log4net;
using Microsoft.AspNet.SignalR.Client;

namespace BrineLia.WinClient.Infrastructure.SignalR
{
  public class SignalRService : ISignalRService
  {
    private readonly IDranoTiaServerHubProxy _dranoTiaServerHubProxy;
    private readonly ILog _logger;
    private readonly System.Threading.Thread _serviceThread;
    private readonly ISignalRConnectionHandler _signalRConnectionHandler;
    /// <summary>
    /// Holds the last state change seen. It stays null until the first change arrives, and until
    /// then the timer does not retry.
    /// </summary>
    private StateChange _stateChange;
    private Timer _timer;

    public SignalRService(ISignalRConnectionHandler signalRConnectionHandler, IDranoTiaServerHubProxy dranoTiaServerHubProxy)
    {
      _logger = LogManager.GetLogger(GetType());
      _logger.Debug("Starting SignalR service...");

      _signalRConnectionHandler = signalRConnectionHandler;
      _dranoTiaServerHubProxy = dranoTiaServerHubProxy;
      _dranoTiaServerHubProxy.ConnectionStateChanged += ConnectionStateChanged;
    }

    public void StartServiceThread()
    {
      StartSignalRService();
      _logger.Debug("SignalR service started.");
    }

    private void ConnectionStateChanged(object sender, StateChange e)
    {
      _stateChange = e;
      switch (e.NewState)
      {
        case ConnectionState.Connecting:
          _signalRConnectionHandler.Connecting();
          break;
        case ConnectionState.Connected:
          // Registration runs on every transition to Connected, including after a reconnect or a
          // timer restart, and before the handler is told.
          _dranoTiaServerHubProxy.RegisterWorkflowManagerOnDranoTiaServer();
          _signalRConnectionHandler.Connected();
          break;
        case ConnectionState.Reconnecting:
          _signalRConnectionHandler.Reconnecting();
          break;
        case ConnectionState.Disconnected:
          _signalRConnectionHandler.Disconnected();
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private void StartSignalRService()
    {
      _timer = new Timer();
      // The interval is in milliseconds, so 10000 gives a check every 10 seconds. The check
      // repeats because AutoReset defaults to true.
      _timer.Interval = 10000;
      _timer.Elapsed += TimerElapsed;
      _dranoTiaServerHubProxy.ConnectionStart();
      _timer.Start();
    }

    private void TimerElapsed(object sender, ElapsedEventArgs e)
    {
      // The result of ConnectionStart is ignored; a failed retry leaves the state Disconnected, so
      // the next tick tries again.
      if (_stateChange != null && _stateChange.NewState == ConnectionState.Disconnected)
      {
        _dranoTiaServerHubProxy.ConnectionStart();
      }
    }
  }
}
