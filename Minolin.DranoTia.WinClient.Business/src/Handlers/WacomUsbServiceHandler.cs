/*
 * Holds a connection flag for a Wacom USB device and raises ConnectionStateChanged with the new
 * value on every set of IsConnected, even when the value is unchanged; with no subscribers nothing
 * is raised.
 */
using BrineLia.Signing.Wacom;
using System;
using System.Runtime.CompilerServices;

namespace Minolin.DranoTia.WinClient.Business.Handlers;

public class WacomUsbServiceHandler : IWacomUsbServiceHandler
{
    private bool _isConnected;

    public event EventHandler<bool> ConnectionStateChanged;

    public bool IsConnected
    {
        get { return _isConnected; }
        set {
            _isConnected = value;
            OnConnectionStateChanged("IsConnected");
        }
    }

    protected virtual void OnConnectionStateChanged([CallerMemberName] String propertyName = null)
    {
        if (ConnectionStateChanged != null) ConnectionStateChanged(this, _isConnected);
    }
}
