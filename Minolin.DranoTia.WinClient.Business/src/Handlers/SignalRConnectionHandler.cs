/*
 * Turns SignalR connection-state callbacks into localized tray notifications and debug log
 * entries. The constructor loads the four messages once, for the given culture or the current UI
 * culture, and each callback shows the matching message through the form. Two flags, both set at
 * construction and again by Connected, keep repeated Connecting and Disconnected callbacks from
 * flooding the tray while the server stays unreachable. Reconnecting and Connected always notify.
 */
using BrineLia.WinClient.Infrastructure.SignalR;
using BrineLia.WinClient.WinCore;
using log4net;
using System.Globalization;

namespace Minolin.DranoTia.WinClient.Business.Handlers;

/// <summary>
/// SignalR connection handler.
/// </summary>
public class SignalRConnectionHandler : ISignalRConnectionHandler
{
    #region Private fields
    private readonly IDranoTiaWinForm _dranoTiaWinForm;
    private readonly ILog _logger;
    private bool _connectingMessageShow;
    private bool _disconnectedMessageShow;
    private string _trayMessage;
    private string _serverIsConnected;
    private string _serverIsUnavailable;
    private string _tryingToConnectToServer;
    private string _tryingToReconnectToServer;
    #endregion

    #region Constructors

    /// <summary>
    ///     Constructor.
    /// </summary>
    public SignalRConnectionHandler(IDranoTiaWinForm dranoTiaWinForm, string culture = "")
    {
        _logger = LogManager.GetLogger(GetType());
        _dranoTiaWinForm = dranoTiaWinForm;
        _connectingMessageShow = true;
        _disconnectedMessageShow = true;

        // An empty or whitespace culture falls back to the two-letter code of the current UI
        // language; an unknown culture name makes CultureInfo throw, and a missing resource gives
        // a null message.
        if (string.IsNullOrWhiteSpace(culture)) culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        _serverIsConnected = Resources.Resources.ResourceManager.GetString("ServerIsConnected", new CultureInfo(culture));
        _serverIsUnavailable = Resources.Resources.ResourceManager.GetString("ServerIsUnavailable", new CultureInfo(culture));
        _tryingToConnectToServer = Resources.Resources.ResourceManager.GetString("TryingToConnectToServer", new CultureInfo(culture));
        _tryingToReconnectToServer = Resources.Resources.ResourceManager.GetString("TryingToReconnectToServer", new CultureInfo(culture));
    }

    #endregion

    #region DEFAULT METHODS
    /// <summary>
    ///     Connected
    /// </summary>
    public void Connected()
    {
        _trayMessage = _serverIsConnected;
        // Passes 3 as the second TrayNotify argument, where every other callback passes 1.
        _dranoTiaWinForm.TrayNotify(1000, 3, "", _trayMessage);
        _connectingMessageShow = true;
        // Setting both flags again allows one Connecting notice and one Disconnected notice for
        // the next outage.
        _disconnectedMessageShow = true;
        _logger.Debug(_trayMessage);
    }

    /// <summary>
    ///     Disconnected
    /// </summary>
    public void Disconnected()
    {
        // Trace from construction: Connecting shows its message and clears the connecting flag,
        // then Disconnected still sees the disconnected flag and shows its message. After that
        // both flags are false, so further Connecting or Disconnected calls stay silent until
        // Connected.
        if (_connectingMessageShow || _disconnectedMessageShow)
        {
            _trayMessage = _serverIsUnavailable;
            _dranoTiaWinForm.TrayNotify(1000, 1, "", _trayMessage);
            _disconnectedMessageShow = false;
            _logger.Debug(_trayMessage);
        }
    }

    /// <summary>
    ///     Reconnecting
    /// </summary>
    public void Reconnecting()
    {
        _trayMessage = _tryingToReconnectToServer;
        _dranoTiaWinForm.TrayNotify(1000, 1, "", _trayMessage);
        _logger.Debug(_trayMessage);
    }

    /// <summary>
    ///     Connecting
    /// </summary>
    public void Connecting()
    {
        if (_connectingMessageShow || _disconnectedMessageShow)
        {
            _trayMessage = _tryingToConnectToServer;
            _dranoTiaWinForm.TrayNotify(1000, 1, "", _trayMessage);
            _connectingMessageShow = false;
            _logger.Debug(_trayMessage);
        }
    }
    #endregion
}
