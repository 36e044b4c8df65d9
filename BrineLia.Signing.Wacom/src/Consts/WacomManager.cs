/*
 * String identifiers naming each pad manager backend, including a fake one for running without a
 * pad.
 */
namespace BrineLia.Signing.Wacom.Consts
{
    public static class WacomManager
    {
        public const string Wacom = "Wacom";
        public const string MsInk = "MsInk";
        public const string WinTab = "WinTab";
        public const string WinApp = "WinApp";
        public const string Fake = "Fake";
    }
}
