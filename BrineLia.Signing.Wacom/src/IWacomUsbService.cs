using System;

namespace BrineLia.Signing.Wacom
{
    /// <summary>
    /// Runs the USB service off the main thread so pad-range changes cannot block it.
    /// </summary>
    public interface IWacomUsbService
    {
        /// <summary>
        /// Workaround: starts the USB service on a thread. If the
        /// service runs on the main thread WinTab calls will freeze when the signpad
        /// leaves the range of the service. Same as RestartUsbService but in thread.
        /// </summary>
        void StartServiceThread();
    }

    /// <summary>
    /// A interface for a class connecting to a usb service to support plug and play
    /// </summary>
    public interface IWacomUsbServiceHandler
    {
        /// <summary>
        /// Event for a state change for a service. Passes message about its current state.
        /// </summary>
        event EventHandler<bool> ConnectionStateChanged;

        /// <summary>
        /// Indicates whether the service is connected or not
        /// </summary>
        bool IsConnected { get; set; }
    }
}
