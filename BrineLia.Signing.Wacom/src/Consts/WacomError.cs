namespace BrineLia.Signing.Wacom.Consts
{
    /// <summary>
    /// Codes carried in WacomResult.ErrCode or Text when Result is Error. Compare them as exact
    /// strings.
    /// </summary>
    public static class WacomError
    {
        /// <summary>
        /// Unknown error
        /// </summary>
        public const string General = "err_general";

        /// <summary>
        /// This same as General but indicates that error originate in the ICA client
        /// </summary>
        public const string IcaClient = "err_ica_client";

        /// <summary>
        /// Pad is already connected
        /// </summary>
        public const string UsbConnect = "err_usb_connect";

        /// <summary>
        /// Device has been removed
        /// </summary>
        public const string DeviceRemoved = "err_device_removed";

        /// <summary>
        /// Unsupported tablet type
        /// </summary>
        public const string UnsupportedTablet = "err_unsupported_tablet";

        /// <summary>
        /// Device hasn't been configured
        /// </summary>
        public const string NotConfigured = "err_not_configured";
    }
}
