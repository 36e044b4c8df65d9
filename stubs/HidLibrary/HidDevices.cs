// Stand-in for the HidLibrary package (USB HID device access), which is not to be had here.
// It simulates one Wacom signature pad that is always present.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HidLibrary
{
    public delegate void InsertedEventHandler();

    public delegate void RemovedEventHandler();

    public static class HidDevices
    {
        private const int PadVendorId = 0x056A;
        private const int PadProductId = 0xA5;

        /// <summary>
        /// The simulated pad, when it matches the vendor and one of the products (or no product is given).
        /// </summary>
        public static IEnumerable<HidDevice> Enumerate(int vendorId, params int[] productIds)
        {
            if (vendorId == PadVendorId && (productIds.Length == 0 || productIds.Contains(PadProductId)))
            {
                yield return new HidDevice();
            }
        }
    }

    /// <summary>
    /// The simulated pad stays plugged in, so Inserted and Removed never fire.
    /// </summary>
    public class HidDevice : IDisposable
    {
        public event InsertedEventHandler Inserted;
        public event RemovedEventHandler Removed;

        public bool MonitorDeviceEvents { get; set; }

        public void Dispose()
        {
        }
    }
}
