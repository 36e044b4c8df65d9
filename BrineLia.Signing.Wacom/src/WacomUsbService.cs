/*
 * Polls once a second for the first HID device that has the Wacom vendor id and one of the listed
 * product ids. When one is found, polling stops, the service subscribes to the device's insert and
 * remove events, and it tells the handler that the pad is connected. On removal it reports the
 * disconnect, disposes the device and restarts polling, which picks up the next device instance.
 * The service thread only creates and starts the timer. The Elapsed and device callbacks run on
 * other threads and share _device and _timer.
 */
using System.Linq;
using System.Threading;
using System.Timers;
using BrineLia.Signing.Wacom.Resources;
using HidLibrary;
using log4net;

namespace BrineLia.Signing.Wacom
{
    public class WacomUsbService : IWacomUsbService
    {
        private const int VendorId = 0x56A;
        private readonly ILog _logger;
        private readonly Thread _serviceThread;
        private System.Timers.Timer _timer;
        private readonly IWacomUsbServiceHandler _wacomUsbServiceHandler;
        private HidDevice _device;
        private readonly int[] _products = new[] {0xA5, 0xA4, 0xA2};

        public WacomUsbService(IWacomUsbServiceHandler wacomUsbServiceHandler)
        {
            _logger = LogManager.GetLogger(GetType());
            _logger.Debug("Starting WacomUsbService service...");

            _wacomUsbServiceHandler = wacomUsbServiceHandler;

            // Runs as a background thread, so it does not keep the process alive.
            _serviceThread = new Thread(StartUsbService) { IsBackground = true };
            _serviceThread.SetApartmentState(ApartmentState.STA);
        }

        public void StartServiceThread()
        {
            // Only a thread that has never been started is started; once it has run (its state
            // then also carries Background), a further call leaves the running timer as it is.
            if ((_serviceThread.ThreadState & ThreadState.Unstarted) == 0)
            {
                return;
            }

            _serviceThread.Start();
            _logger.Debug("WacomUsbService service started.");
        }

        private void StartUsbService()
        {
            _timer = new System.Timers.Timer();
            _timer.Interval = 1000;
            _timer.Elapsed += TimerElapsed;
            _timer.Start();
        }

        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Each tick replaces _device; the value is null until a matching device is enumerated.
            _device = HidDevices.Enumerate(VendorId, _products).FirstOrDefault();

            if (_device != null)
            {
                _timer.Stop();

                _device.Inserted += DeviceConnected;
                _device.Removed += DeviceDisconnected;
                _device.MonitorDeviceEvents = true;

                _wacomUsbServiceHandler.IsConnected = true;
            }
        }

        private void DeviceConnected()
        {
            _wacomUsbServiceHandler.IsConnected = true;
            _logger.Debug("Wacom Signature Pad connected.");
        }

        private void DeviceDisconnected()
        {
            _wacomUsbServiceHandler.IsConnected = false;
            _device.Dispose();
            // Resuming polling is the only way a new device object gets its event handlers
            // attached.
            _timer.Start();

            _logger.Debug("Wacom Signature Pad disconnected.");
        }
    }
}
